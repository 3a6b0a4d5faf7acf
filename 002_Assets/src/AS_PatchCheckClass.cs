using UnityEngine;

/// <summary>
/// AS patch check class.
/// </summary>

public class AS_PatchCheckClass {
}
