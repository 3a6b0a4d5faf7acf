using UnityEngine;

// The texts of a prefab from the string table: the i-th of Texts shows string StartID + i, and the screen takes its
// other strings from StartID on. Loaded once the texts are in.
public class UITextMeshClass : MonoBehaviour
{
	public int StartID;
	public TextMesh[] Texts;
	public bool Loaded;

	void Start()
	{
		for (int i = 0; i < Texts.Length; i++) Texts[i].text = ST.s(StartID + i);
		Loaded = true;
	}

	public int GetStartID()
	{
		return StartID;
	}
}
