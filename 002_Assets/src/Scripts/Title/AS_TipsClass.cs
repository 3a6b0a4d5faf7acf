/*
 * Shows a loading tip made of a random localized hint text and, when showChar is set, a full-body
 * character picture faded in beside it. Awake caches the child objects and raises the shared
 * tipsWait flag. Start runs the text coroutine and either the picture coroutine or clears the
 * flags at once. The picture coroutine waits for the position, patch list and character tables,
 * then tries character ids in turn through the sibling texture loader, downloading patches when
 * the first load fails. It clears download and tipsWait only at its end, so other code can poll
 * them to know the tip is ready.
 */
using UnityEngine;
using System.Collections;
using TextureLoaderClass = AS_AssetsBundleLoaderClass;

public class AS_TipsClass : MonoBehaviour
{
	public bool LoopTip = false;
	
	public bool showChar = true;
	public bool download = true;
	
	private GameObject CharFull;
	private GameObject CharFullAnchor;
	private MeshRenderer MeshCharFull;
	private GameObject DesLayer;
	
	private Vector3 OrgPos = Vector3.zero;
	
	private void Awake()
	{
		// Set before Start so the flag holds from the first frame; it is lowered in Start when no
		// character is shown, otherwise at the end of LoadChar.
		AS_GlobalData.Instance.tipsWait = true;
		
		CharFull = transform.Find("CharFull").gameObject;
		CharFullAnchor = CharFull.transform.Find("CharFull").gameObject;
		MeshCharFull = CharFullAnchor.GetComponent<MeshRenderer>();
		MeshCharFull.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		// Stays hidden until LoadChar has assigned a texture.
		MeshCharFull.GetComponent<Renderer>().enabled = false;
		
		DesLayer = transform.Find("DesLayer").gameObject;
		
		OrgPos = CharFull.transform.localPosition;
	}
	
	private void Start()
	{
		StartCoroutine( LoadDes() );
		if(showChar)StartCoroutine( LoadChar() );
		else
		{
			download = false;
			AS_GlobalData.Instance.tipsWait = false;
		}
	}
	
	private IEnumerator LoadDes()
	{
		while(!AS_StringTable.Instance.loaded)
			yield return null;
		
		DesLayer.SetActive(true);
		
		TextMesh tm = DesLayer.transform.Find("Text").GetComponent<TextMesh>();
		
		int word = 18;
		
		// Runs once, or every five seconds while LoopTip stays true; the switch sets text size and
		// the per-line limit, e.g. 17 characters for vi.
		do
		{
			switch(AS_ProjectSetting.Instance.localization)
			{
			case AS_Localization.ch:
				tm.characterSize = 12;
				word = 18;
				break;
			case AS_Localization.vi:
				tm.characterSize = 13;
				tm.lineSpacing = 0.9f;
				word = 17;
				break;
			default:
				word = 16;
				break;
			}
			
			// Integer Random.Range excludes its upper bound, so the string id falls in 1300951 to
			// 1300966; the text is wrapped at word characters per line and at most 4 lines.
			tm.text = StringCommand.LimitMultiLine(ST.s(1300000 + Random.Range(951,967)), word, 4);
			yield return new WaitForSeconds(5.0f);
		}while(LoopTip);
	}
	
	private IEnumerator LoadChar()
	{
		yield return new WaitForSeconds(0.1f);
		
		while(AS_CharacterFullPosTable.Instance == null)
			yield return null;
		while(!AS_CharacterFullPosTable.Instance.loaded)
			yield return null;
		
		while(AS_PatchListClass.Instance == null)
			yield return null;
		while(!AS_PatchListClass.Instance.loadedLocal)
			yield return null;
		while(!AS_PatchListClass.Instance.loadedSource)
			yield return null;
		
		while(AS_CharacterTable.Instance == null)
			yield return null;
		while(!AS_CharacterTable.Instance.loaded)
			yield return null;
		
		//shadow only
		var charPosLIDs = new System.Collections.Generic.List<int>();
		// Only entries with ShadowEnable are candidates; if there are none, or the pick is 0, or
		// quest 1003 is not cleared, id 7 is used.
		foreach(var current in AS_CharacterFullPosTable.Instance.PosLTable)
		{
			if(current.Value.ShadowEnable == true)
				charPosLIDs.Add(current.Value.id);
		}
		int charID = 7;
		if(charPosLIDs.Count > 0)
			charID = charPosLIDs[Random.Range(0,charPosLIDs.Count)];
		
		if(charID == 0 || AS_GlobalData.Instance.CheckQuestClear(1003) == false)
			charID = 7;
		
		TextureLoaderClass Loader = gameObject.GetComponent<TextureLoaderClass>();
		
		Loader.Reset();
		Loader.CharFull(charID);
		while(!Loader.Loaded)
			yield return null;
		
		if(Loader.texture == null)
		{
			Loader.Reset();
			// The retry runs on devices, or in the editor only with the debug flag; it fetches the
			// chosen id plus 3, 7 and 11 with no loading bar and errors suppressed.
			if(AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor))
			{
				System.Collections.Generic.List<int> charIDList = new System.Collections.Generic.List<int>();
				charIDList.Add(charID);
				charIDList.Add(3);
				charIDList.Add(7);
				charIDList.Add(11);
				
				AS_GachaDownloadClass cl = gameObject.GetComponent<AS_GachaDownloadClass>();
				if(cl == null)cl = gameObject.AddComponent<AS_GachaDownloadClass>();
				
				cl.LoadingBar = false;
				cl.DisableErr = true;
				cl.DownloadPatch(charIDList,false);
				
				while(!cl.Loaded)
					yield return null;
				
				cl.DisableErr = false;
				
				yield return new WaitForSeconds(0.1f);
				
				Loader.Reset();
				Loader.CharFull(charID);
				while(!Loader.Loaded)
					yield return null;
			}
		}
		
		// Picks 3, 7 or 11 at random; this also leaves charPosLIDs non-empty, so the position
		// lookup below runs.
		if(Loader.texture == null)	//change to existing resource
		{
			charPosLIDs.Clear();
			charPosLIDs.Add(3);
			charPosLIDs.Add(7);
			charPosLIDs.Add(11);
			
			charID = charPosLIDs[Random.Range(0,charPosLIDs.Count)];
			Loader.Reset();
			Loader.CharFull(charID);
			while(!Loader.Loaded)
				yield return null;
		}
		
		if(Loader.texture != null)
		{
			MeshCharFull.material.mainTexture = Loader.texture;
			Loader.Reset();
			
			if(MeshCharFull.material.mainTexture != null)
			{
				MeshCharFull.GetComponent<Renderer>().enabled = true;
				
				UIEffectColor uiec = CharFullAnchor.GetComponent<UIEffectColor>();
				uiec.ColorStart.a = 0.0f;
				uiec.ColorEnd.a = 1.0f;
				uiec.LifeTime = 0.2f;
				uiec.ReStart();
				
				CharFull.transform.localScale = new Vector3(1.7f, 1.7f, 1);
				// Sizes the quad to the texture's pixel dimensions; a table entry for the
				// alias-resolved id then replaces the default 1.7 scale and the position.
				CharFullAnchor.transform.localScale = new Vector3(MeshCharFull.material.mainTexture.width, MeshCharFull.material.mainTexture.height, 1);
				
				if(charPosLIDs.Count > 0)
				{
					AS_CharPosDefine info;
					int tempCharID = AS_CharacterTable.Instance.ResolveCharFullPicAlias(charID);	//check TableAlias
					if(AS_CharacterFullPosTable.Instance.PosLTable.TryGetValue(tempCharID,out info))
					{
						CharFull.transform.localPosition = info.Pos;
						CharFull.transform.localScale = info.Scale;
					}
				}
			}
		}
		
		// Waits 0.4 s, longer than the 0.2 s fade, before lowering the flags.
		yield return new WaitForSeconds(0.4f);
		
		download = false;
		AS_GlobalData.Instance.tipsWait = false;
	}
}
