/*
 * Unloads unused assets and forces a garbage collection when the object starts and when it is
 * destroyed.
 */
using UnityEngine;

public class AS_EmptyClass : MonoBehaviour
{
	void Awake()
	{
	}
	void Start()
	{
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	void OnDestroy()
	{
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
}
