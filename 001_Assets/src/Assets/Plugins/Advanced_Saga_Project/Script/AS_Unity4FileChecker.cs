/*
 * Tests whether a file or byte buffer contains the text "5.x.x" near its start, returning false
 * when it does.
 */
using UnityEngine;
using System.IO;
using System;

public class AS_Unity4FileCheckerClass {

	public static bool CheckFile(string url) {
		if (File.Exists(url) == false)
			return true;
		try {
			using (FileStream fileStream = File.OpenRead(url)) {
			if ((fileStream != null) && (fileStream.CanRead == true)) {
				byte[] bytes = new byte[41];
				int count = fileStream.Read(bytes, 0, 40);
				
				if (count > 0) {
					string str = "";
					for (int i = 0; i < count; i++) {
						if (bytes[i] != 0)
							str = str + (char)bytes[i];
					}
					
					if (str.IndexOf("5.x.x") != -1)
						return false;
				}
				else 
					return false;
			}
			}
		}
		catch(Exception){
			// ignore
		}
		return true;
	}

	public static bool CheckFileData(byte[] bytes) {

		string str = "";
		// Zero bytes are dropped before matching; bytes must hold at least 41 entries or the
		// indexing throws.
		for (int i = 0; i < 41; i++) {
			if (bytes[i] != 0)
				str = str + (char)bytes[i];
		}
		
		if (str.IndexOf("5.x.x") != -1)
			return false;

		return true;
	}
}
