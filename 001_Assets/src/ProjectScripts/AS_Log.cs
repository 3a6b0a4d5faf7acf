/*
 * Static logger that writes messages to the Unity console, filtered by level, and can also append
 * them to AS_Log.log under the persistent data path. The static constructor sets the level to
 * WARNING, or to DEBUG in the macOS and Windows editors. File writing stays off until writeFile is
 * set.
 */
using System;
using System.IO;
using UnityEngine;
public class AS_Log
{
    private static string logFilePath;
    public static AS_LogLevel logLevel;
    private static StreamWriter sw;
    public static bool writeFile;

    static AS_Log() {
        logFilePath = Application.persistentDataPath + "/AS_Log.log";
        logLevel = AS_LogLevel.WARNING;
        AS_Log.sw = null;
        AS_Log.writeFile = false;
        if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
            AS_Log.logLevel = AS_LogLevel.DEBUG;
        }
    }
    public static void Log(string msg) {
        // Levels are compared by numeric value: Log prints only at level 0, Warning at level 0 or
        // 1, and Error at every level.
        if((int)logLevel > 0) return;
        UnityEngine.Debug.Log(msg);
        WriteLogFile(msg);
    }

    public static void Warning(string msg) {
        if((int)logLevel > 1) return;
        UnityEngine.Debug.LogWarning(msg);
        WriteLogFile(msg);
    }

    public static void Error(string msg) {
        UnityEngine.Debug.LogError(msg);
        WriteLogFile(msg);
    }

    public static void WriteLogFile(string line) {
        if(!writeFile) return;
        // The writer is opened lazily in append mode on the first write and then kept open, with a
        // flush after each line.
        if(AS_Log.sw == null) AS_Log.sw = File.AppendText(AS_Log.logFilePath);
        try {
            AS_Log.sw.WriteLine(line);
            AS_Log.sw.Flush();
        }
        catch(System.Exception ex) {
            UnityEngine.Debug.LogError("WriteLogFile Exception:" + ex.ToString());
        }
    }
    public static void DeleteLogFile() {
        if(File.Exists(logFilePath)) {
            // The writer is closed and cleared before deleting, so the next WriteLogFile opens a
            // fresh file.
            if(AS_Log.sw != null) {
                AS_Log.sw.Close();
                AS_Log.sw = null;
            }
            try {
                File.Delete(logFilePath);
            }
            catch(System.Exception ex) {
                Error("DeleteLogFile Exception:" + ex.ToString());
            }
        }
    }
}
