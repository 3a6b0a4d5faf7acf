using UnityEngine;

public enum NUMBER_TYPE { HIT, HIT_BIG, HP, TOTAL }

// A number (damage, level) shown on its object's text mesh.
public class NumberClass : MonoBehaviour
{
	public void SetNumber(int number)
	{
		GetComponent<tk2dTextMesh>().text = number.ToString();
	}
}
