/*
 * One alchemy formula button: SetInfo stores the formula ID and fills the name, description, count
 * and rarity stars of its graphic.
 */
using UnityEngine;


public class AS_AlchemyButtonClass : MonoBehaviour {
	
	private int FormulaID = 0;
	private AS_AlchemyClass AlchemyClass;
	
	void Awake() {
		// An object named AlchemyMain with an AS_AlchemyClass must exist when this button wakes.
		AlchemyClass = GameObject.Find("AlchemyMain").GetComponent<AS_AlchemyClass>();
	}
	
	public void SetInfo(int formulaID, string name, string dec, int count, int rare) {
		
		FormulaID = formulaID;
		
		Transform obj = this.transform.Find("ButtonGraphic");
		
		obj.Find("Name").GetComponent<TextMesh>().text = name;
		obj.Find("Des").GetComponent<TextMesh>().text = dec;
		obj.Find("Count").GetComponent<tk2dTextMesh>().text = count.ToString();
		
		// Star0 to Star3 show up to rare. A rare of 2 shows Star0 and Star1, and 4 or more shows
		// all four.
		for(int i=0 ; i<4 ; i++) {
			obj.Find("Star" + i).gameObject.SetActive( i < rare );
		}
		
	}
	
	public void SetCount(int count) {
		
	}
	
	public void ButtonClick() {
		
	}
	
}
