// Engine types that the plug-in stand-ins (stubs/Plugins) need and the engine stand-in does not have yet; to be merged
// into the engine's own files (and this file removed) when the engine gets them.
//   WWWForm: Facebook's FB.API takes one (only the type is needed by the plug-ins).
namespace UnityEngine
{
	public class WWWForm { }
}
