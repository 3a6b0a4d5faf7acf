/*
 * Scrolls a TextMesh line leftward. After each pass it wraps back to the right edge and, if more
 * than one message is stored, shows a random one.
 */
using UnityEngine;
using System.Collections.Generic;

public class AS_Marquee: MonoBehaviour {
	public static AS_Marquee instance;
	
	const float RightPos = 290;
	const float LeftPos = -800;
	
	float EndPos = LeftPos;
	
	Vector3 pos;
	float Speed = 140;
	TextMesh TextMeshMsg;
	
	List<string> marqeeList = new List<string>();
	
	void Awake()
	{
		instance = this;
		pos = transform.localPosition;
		TextMeshMsg = gameObject.GetComponent<TextMesh>();

	}
	
	void Start() {
		// Entries are separated by "||" with empty pieces dropped; if none remain, string 1200001
		// is shown instead.
		string [] marqueeString = AS_GlobalData.Instance.marqueeTexts.Split(new string[]{"||"}, System.StringSplitOptions.RemoveEmptyEntries);
		if(marqueeString.Length > 0)
		{
			foreach( string mstring in marqueeString ) {
				AddMessage( mstring );
			}	
		}
		else
		{
			AddMessage( ST.s(1200001) );
		}
		
		if( marqeeList.Count > 0 )
		{
			SetMessage( marqeeList[0] );
		}
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	void Update()
	{
		pos.x-=Speed*Time.deltaTime;
		if( pos.x < EndPos )  {
			pos.x = RightPos;
			if( marqeeList.Count > 1 )
			    SetMessage(marqeeList[Random.Range(0, marqeeList.Count)]);
		}
		transform.localPosition = pos;
	}
	
	public void SetMessage(string msg) 
	{
		TextMeshMsg.text = msg;
		
		string text=msg;
		int limitCount = StringCommand.GetLimit(text);
		// The distance between the "<color" and "/color" markers is subtracted, since rich-text
		// markup takes no width on screen.
		int space = Mathf.Abs(msg.IndexOf("/color")-msg.IndexOf("<color"));
		limitCount-=space;
		limitCount +=5;
		if(limitCount < 50)  limitCount = 50; 		
		// Longer text scrolls farther left before wrapping. For example, a limit of 40 with no
		// color tags gives 40+5=45, which is raised to the minimum of 50, so EndPos = -800 - 50*21
		// = -1850.
		EndPos = LeftPos - limitCount*21;
	}

	public void AddMessage(string msg)
	{
		marqeeList.Add(msg);
	}
}
