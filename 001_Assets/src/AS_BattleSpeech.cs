/*
 * Plain data for a battle speech bubble, animation and particle effect.
 */
using UnityEngine;

public class AS_BattleSpeech {
	public int id = 0;
	public int bubbleType = 0;
	public float timeWait = 2f;
	public string aniName = "";
	public string particleName = "";
	public Vector3 particleOffset = new Vector3(0f, 0f, 0f);
}
