// Stand-in for Spine (spine-unity, namespaces Spine and Spine.Unity), a skeleton-animation plug-in: a plain stand-in
// with the members the scripts call. Nothing is animated: a SkeletonAnimation keeps the animation name and loop flag
// it is given; the stand-in's skeleton data holds no animations, so a lookup by name finds none.
using UnityEngine;

namespace Spine
{
	public class Animation
	{
	}

	public class SkeletonData
	{
		public Animation FindAnimation(string animationName) { return null; }
	}
}

namespace Spine.Unity
{
	public class SkeletonDataAsset
	{
		readonly SkeletonData data = new SkeletonData();

		public SkeletonData GetSkeletonData(bool quiet) { return data; }
	}

	public class SkeletonAnimation : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset = new SkeletonDataAsset();
		public bool loop;
		public string AnimationName;
	}
}
