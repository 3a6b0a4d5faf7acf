// Stand-in for 2D Toolkit's tk2dTextMesh, a text renderer: nothing is drawn; it holds its text, colors, scale and
// spacing. The engine console's `screen` command prints the public `text` of every active tk2dTextMesh.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	string value = "";

	public string text { get { return value; } set { this.value = value ?? ""; } }
	public Color color { get; set; } = Color.white;
	public Color color2 { get; set; } = Color.white;
	public Vector3 scale { get; set; } = Vector3.one;
	public float Spacing { get; set; }

	/// <summary>Builds the mesh from the text set (nothing to build here).</summary>
	public void Commit() { }
}
