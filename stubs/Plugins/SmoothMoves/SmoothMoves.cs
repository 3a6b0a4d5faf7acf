// Stand-in for SmoothMoves (namespace SmoothMoves), a bone-animation plug-in: a plain stand-in with the members the
// scripts call. Nothing is animated; a BoneAnimation keeps the user-trigger delegates registered on it. The scripts
// play no SmoothMoves clip, so no trigger is ever raised.
using UnityEngine;

namespace SmoothMoves
{
	public delegate void UserTriggerDelegate(UserTriggerEvent triggerEvent);

	/// <summary>What a user trigger of a clip passes to its delegates.</summary>
	public class UserTriggerEvent
	{
		public string tag = "";
		public Transform spriteTransform;
	}

	public class BoneAnimation : MonoBehaviour
	{
		internal UserTriggerDelegate userTriggers;

		public void RegisterUserTriggerDelegate(UserTriggerDelegate userTriggerDelegate) { userTriggers += userTriggerDelegate; }
	}
}
