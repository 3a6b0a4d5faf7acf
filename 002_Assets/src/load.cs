using UnityEngine;

// The poster maker's loaded banner: the element (火, 水, 風, 光, 闇) its texts are coloured for.
public class load : MonoBehaviour
{
	/// <summary>
	/// mouseclick2banner matches 火, 水, 木, 光 and 暗; any other value takes its default colours.
	/// </summary>
	public string ele = "";
}
