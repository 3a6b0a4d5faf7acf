/*
 * Hands out icon textures for four groups (character, quest, item, ticket), each kept in three
 * int-keyed dictionaries of AssetsBundleObj. A caller asks for an icon and gets an object back at
 * once; its texture and Loaded are filled in later by coroutines that load an asset bundle from
 * persistentDataPath. Each group may have at most MAX_COUNT requests loading at once, and the rest
 * wait in a queue. Each finished load, success or failure, starts the next queued entry of that
 * group. When a bundle yields no texture, a per-id Resources asset is tried, then a fixed default.
 */
using UnityEngine;
using System.Collections; 
using System.Collections.Generic; 

public class AS_AssetsBundleManageClass : MonoBehaviour 
{
	/// <summary>
	/// Singleton handle, set in Awake and cleared in OnDestroy, so it is null before Awake and
	/// after this component is destroyed.
	/// </summary>
	public static AS_AssetsBundleManageClass instance;
	
	/// <summary>
	/// Per-group limit on concurrent loads. Unity serializes this public field, so a scene or
	/// prefab value replaces 5.
	/// </summary>
	public int MAX_COUNT = 5;
	//캐릭터 아이콘
	private Dictionary<int,AssetsBundleObj> IconList 		= new Dictionary<int, AssetsBundleObj>();
	private Dictionary<int,AssetsBundleObj> IconLoadList 	= new Dictionary<int, AssetsBundleObj>();
	private Dictionary<int,AssetsBundleObj> IconWaitList 	= new Dictionary<int, AssetsBundleObj>();
	//퀘스트 아이콘
	private Dictionary<int,AssetsBundleObj> QuestIconList 		= new Dictionary<int, AssetsBundleObj>();
	private Dictionary<int,AssetsBundleObj> QuestIconLoadList 	= new Dictionary<int, AssetsBundleObj>();
	private Dictionary<int,AssetsBundleObj> QuestIconWaitList 	= new Dictionary<int, AssetsBundleObj>();
	
	//아이템 아이콘
	private Dictionary<int,AssetsBundleObj> ItemIconList 		= new Dictionary<int, AssetsBundleObj>();
	private Dictionary<int,AssetsBundleObj> ItemIconLoadList 	= new Dictionary<int, AssetsBundleObj>();
	private Dictionary<int,AssetsBundleObj> ItemIconWaitList 	= new Dictionary<int, AssetsBundleObj>();
	
	//티켓 아이콘
	private Dictionary<int,AssetsBundleObj> TicketIconList = new Dictionary<int, AssetsBundleObj>();
	private Dictionary<int,AssetsBundleObj> TicketIconLoadList = new Dictionary<int, AssetsBundleObj>();
	private Dictionary<int,AssetsBundleObj> TicketIconWaitList = new Dictionary<int, AssetsBundleObj>();
	
	/// <summary>
	/// Setting instance in Awake makes it available to other scripts' Start methods in the same
	/// scene load.
	/// </summary>
	void Awake ()
	{
		instance = this;
	}
	
	void Start ()
	{
		// True in a development build, when any debug switch in AS_GlobalData is on, or when a
		// debug server path or notice is set.
		bool flag = Debug.isDebugBuild || 
			AS_GlobalData.Instance.isDebugSkill || 
			AS_GlobalData.Instance.isDebugDamageNotFinalize || 
			AS_GlobalData.Instance.debugServerPath != string.Empty || 
			AS_GlobalData.Instance.debugNotice != string.Empty;
		
		if( AS_ProjectSetting.Instance.server== AS_ServerType.LOCAL ) 
		{	//Local 버전으로 테스트시에도 에러를 체크하자.
			flag = true;
		}
		
		// With IconLoadFromCache off, every Load*Res method below skips the cache and uses a plain
		// WWW on the file URL.
		if( flag )
		{	//외부 배포 버전에서는 CACHE를 강제 옵션을 끄자.
			AS_GlobalData.Instance.IconLoadFromCache = false;
		}
	}
	
	/// <summary>
	/// Unity stops this object's coroutines when it is destroyed, so requests still attached to
	/// entries are disposed here by hand.
	/// </summary>
	void OnDestroy()
	{
		instance = null;
		
		foreach( KeyValuePair<int,AssetsBundleObj> pair in IconLoadList )
		{
			if( pair.Value.www != null )
				pair.Value.www.Dispose();
		}
		foreach( KeyValuePair<int,AssetsBundleObj> pair in QuestIconLoadList )
		{
			if( pair.Value.www != null )
				pair.Value.www.Dispose();
		}
		
		foreach( KeyValuePair<int,AssetsBundleObj> pair in ItemIconLoadList )
		{
			if( pair.Value.www != null )
				pair.Value.www.Dispose();
		}
		
		foreach( KeyValuePair<int,AssetsBundleObj> pair in TicketIconList )
		{
			if( pair.Value.www != null )
				pair.Value.www.Dispose();
		}
		
		// Clear runs after the loops because the loops read dictionaries that Clear empties.
		Clear();
	}

	/// <summary>
	/// Empties the known and queued sets but leaves the LoadList dictionaries alone, so in-flight
	/// coroutines can still find and remove their ids when they finish.
	/// </summary>
	public void Clear()
	{
		IconList.Clear();
		QuestIconList.Clear();
		ItemIconList.Clear();
		TicketIconList.Clear();
		
		IconWaitList.Clear();
		QuestIconWaitList.Clear();
		ItemIconWaitList.Clear();
		TicketIconWaitList.Clear();
	}

	/// <summary>
	/// Returns the shared entry for the character's icon at once; check Loaded or texture later.
	/// With force, the request skips the MAX_COUNT queue, and an entry that finished without a
	/// texture is loaded again.
	/// </summary>
	public AssetsBundleObj LoadIconResolvingAlias(int charId, bool force = false)
	{
		AssetsBundleObj res;
		// All lookups use the resolved id, so two character ids with the same alias share one
		// entry and one load.
		int id = AS_CharacterTable.Instance.ResolveCharIconAlias(charId);
		if (IconList.TryGetValue(id,out res)) 
		{
			// A forced retry happens only if no texture exists and no load is running. Removing
			// from the WaitList first stops LoadNextIcon from starting the same id a second time.
			if (force && res.texture == null && !IconLoadList.ContainsKey(id)) {
				IconWaitList.Remove( id );
				IconLoadList.Add( id, res );
				LoadIconRes(id,res);
			}
			return res;
		}
			
		// Reached after Clear has emptied IconList while this id was still loading, so the running
		// request is reused.
		if (IconLoadList.TryGetValue(id,out res))
		{
			return res;
		}
			
		if (IconWaitList.TryGetValue(id,out res))
		{
			return res;
		}
		
		res = new AssetsBundleObj();				
		IconList.Add( id, res );
		
		// Example: with MAX_COUNT 5 and five loads running, a sixth unforced id is parked in
		// IconWaitList and returned with a null texture.
		if( !force && IconLoadList.Count >= MAX_COUNT )
		{	//로딩 대기 리스트에 집어 넣자.
			IconWaitList.Add( id, res );
			return res;
		}

		IconLoadList.Add( id, res );
		LoadIconRes(id,res);
		return res;
	}
	
	private void LoadIconRes( int id, AssetsBundleObj res )
	{
		// D4 pads the id to four digits, so id 7 gives ".../CharBox/Box_Mon_0007.unity3d".
		string url = "file://" + Application.persistentDataPath + string.Format("/CharBox/Box_Mon_{0:D4}.unity3d",id);
		if ( AS_GlobalData.Instance.IconLoadFromCache )
		{
			if( AS_GlobalData.Instance.LoadFromCache && !Caching.ready )
			{
				StartCoroutine(coWaitCaching(id, res, url));
				return;
			} else {
				// Version 1 is passed, so a bundle already cached under this URL at version 1 is
				// reused rather than read again.
				res.www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);				
			}	
		} else {
			res.www = new WWW (url);
		}		
		
		StartCoroutine(coWaitLoadIcon(id,res));
	}
	
	/// <summary>
	/// Polls once per frame until the cache is ready, then creates the request and hands off to the
	/// same completion coroutine as the direct path.
	/// </summary>
	IEnumerator coWaitCaching(int id, AssetsBundleObj res, string url )
	{
		while( !Caching.ready )
			yield return null;
		
		res.www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);
		StartCoroutine(coWaitLoadIcon(id,res));
	}
	
	IEnumerator coWaitLoadIcon( int id, AssetsBundleObj res )
	{ 
		// Suspends until the WWW request is done, successfully or not.
		yield return res.www;
		
		// A cleared request still frees its slot and advances the queue, so the queue does not
		// stall.
		if( res.www == null ) //테스트 용이지만 뎅터 수정으로 일단 살리자.. ㅡㅡ;;
		{
			IconLoadList.Remove(id);
	        LoadNextIcon();
			yield break;
		}
		
		// On error the bundle is not touched; the texture stays null and the Resources fallbacks
		// below take over.
		if (!string.IsNullOrEmpty(res.www.error)) 
		{
			AS_Log.Log("Error or time out : " + res.www.error);
			res.texture = null;
		} else {
			if( res.www.assetBundle != null ) 
			{
				if( res.www.assetBundle.mainAsset != null )
				{
					res.texture = (Texture)res.www.assetBundle.mainAsset;	
				}
				// Unload(false) drops the bundle's data but keeps the already loaded main asset,
				// so res.texture stays usable.
				res.www.assetBundle.Unload(false); //Load한 메인 에셋헙에서 로딩된 AssetBundle을 해제해줌. 
			}
		}
		
		res.www.Dispose();
		res.www = null;
		// No yield follows, so the fallback textures below are assigned in the same frame in which
		// Loaded becomes true.
		res.Loaded = true;
		
		IconLoadList.Remove(id);
		
		// Re-adds the entry only if Clear removed it while it loaded, and only while fewer than
		// MAX_COUNT ids are known.
		if( IconList.Count < MAX_COUNT && !IconList.ContainsKey(id) )
			IconList.Add( id, res );
		
		if ( res.texture == null )
		{
			// Fallback path without extension or persistentDataPath, e.g. id 7 gives
			// "CharBox/Box_Mon_0007". The direct cast throws if the asset found is not a Texture.
			Object asset = Resources.Load("CharBox/Box_Mon_" + string.Format("{0:D4}", id));
			if ( asset != null ) 
			{
				res.texture = (Texture)asset;
			}
		}
		
		if ( res.texture == null )
		{
			// Last resort: one shared default texture; if that is missing too, the texture stays
			// null.
			Object asset1 = Resources.Load("CharBox/Box_0000");
			if ( asset1 != null ) 
			{
				res.texture = (Texture)asset1;
			}
		}
		
        LoadNextIcon();
	}
	
	/// <summary>
	/// Starts at most one queued load, matching the one slot just freed.
	/// </summary>
	private void LoadNextIcon()
    {
		if( IconWaitList.Count == 0 )
			return;
		
		foreach( KeyValuePair<int,AssetsBundleObj> pair in IconWaitList )
		{
			IconLoadList.Add( pair.Key, pair.Value );
			IconWaitList.Remove( pair.Key );
			LoadIconRes(pair.Key,pair.Value);			
			// The break must follow Remove: changing a Dictionary while enumerating it makes the
			// next MoveNext throw. Which entry comes first depends on enumeration order, which is
			// not guaranteed to be the oldest request.
			break;
		}
    } 
	
	/// <summary>
	/// Same flow as the character method, without alias resolution, for quest icons.
	/// </summary>
	public AssetsBundleObj LoadQuestIcon(int id, bool force = false)
	{
		AssetsBundleObj res;
		if (QuestIconList.TryGetValue(id,out res)) 
		{
			if (force && res.texture == null && !QuestIconLoadList.ContainsKey(id)) {
				QuestIconWaitList.Remove( id );
				QuestIconLoadList.Add( id, res );
				// This call binds by signature to the private two-argument overload that starts
				// the load; it is not recursion.
				LoadQuestIcon(id,res);
			}
			return res;
		}
			
		if (QuestIconLoadList.TryGetValue(id,out res))
		{
			return res;
		}
			
		if (QuestIconWaitList.TryGetValue(id,out res))
		{
			return res;
		}
		
		res = new AssetsBundleObj();				
		QuestIconList.Add( id, res );
		
		if( !force && QuestIconLoadList.Count >= MAX_COUNT )
		{	//로딩 대기 리스트에 집어 넣자.
			QuestIconWaitList.Add( id, res );
			return res;
		}

		QuestIconLoadList.Add( id, res );
		LoadQuestIcon(id,res);
		return res;
	}
	
	private void LoadQuestIcon( int id, AssetsBundleObj res )
	{
		// No padding here: id 7 gives ".../QuestIcon/QuestIcon_7.unity3d".
		string url = "file://" + Application.persistentDataPath + "/QuestIcon/QuestIcon_" + id + ".unity3d";
		if ( AS_GlobalData.Instance.IconLoadFromCache )
		{
			if( AS_GlobalData.Instance.LoadFromCache && !Caching.ready )
			{
				StartCoroutine(coWaitCachingQuest(id, res, url));
				return;
			} else {
				res.www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);				
			}	
		} else {
			res.www = new WWW (url);
		}
		
		StartCoroutine(coWaitLoadQuestIcon(id,res));
	}
	
	IEnumerator coWaitCachingQuest(int id, AssetsBundleObj res, string url )
	{
		while( !Caching.ready )
			yield return null;
		
		res.www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);
		StartCoroutine(coWaitLoadQuestIcon(id,res));
	}
	
	/// <summary>
	/// Same completion steps as the character version, on the quest dictionaries.
	/// </summary>
	IEnumerator coWaitLoadQuestIcon( int id, AssetsBundleObj res )
	{ 
		yield return res.www;
		
		if( res.www == null ) //테스트 용이지만 뎅터 수정으로 일단 살리자.. ㅡㅡ;;
		{
			QuestIconLoadList.Remove(id);
	        LoadNextQuestIcon();
			yield break;
		}
		
		if (!string.IsNullOrEmpty(res.www.error)) 
		{
			AS_Log.Log("Error or time out : " + res.www.error);
			res.texture = null;
		} else {
			if( res.www.assetBundle != null ) 
			{
				if( res.www.assetBundle.mainAsset != null )
				{
					res.texture = (Texture)res.www.assetBundle.mainAsset;	
				}
				res.www.assetBundle.Unload(false); //Load한 메인 에셋헙에서 로딩된 AssetBundle을 해제해줌. 
			}
		}
		
		res.www.Dispose();
		res.www = null;
		res.Loaded = true;
		
		QuestIconLoadList.Remove(id);
		
		if( QuestIconList.Count < MAX_COUNT && !QuestIconList.ContainsKey(id) )
			QuestIconList.Add( id, res );
		
		if ( res.texture == null )
		{
			// Fallbacks are "QuestIcon/QuestIcon_<id>", then "QuestIcon/QuestIcon_0".
			Object asset = Resources.Load("QuestIcon/QuestIcon_" + id );
			if ( asset != null ) 
			{
				res.texture = (Texture)asset;
			}
		}
		
		if ( res.texture == null )
		{
			Object asset1 = Resources.Load("QuestIcon/QuestIcon_0");
			if ( asset1 != null ) 
			{
				res.texture = (Texture)asset1;
			}
		}
		
        LoadNextQuestIcon();
	}
	
	/// <summary>
	/// Moves one queued quest id into loading; the break after Remove keeps the enumerator valid.
	/// </summary>
	private void LoadNextQuestIcon()
    {
		if( QuestIconWaitList.Count == 0 )
			return;
		
		foreach( KeyValuePair<int,AssetsBundleObj> pair in QuestIconWaitList )
		{
			QuestIconLoadList.Add( pair.Key, pair.Value );
			QuestIconWaitList.Remove( pair.Key );
			LoadQuestIcon(pair.Key,pair.Value);			
			break;
		}
    } 
	
	/// <summary>
	/// Same flow for item icons, keyed by the raw id.
	/// </summary>
	public AssetsBundleObj LoadItemIcon(int id, bool force = false)
	{
		AssetsBundleObj res;
		if (ItemIconList.TryGetValue(id,out res)) 
		{			
			if (force && res.texture == null && !ItemIconLoadList.ContainsKey(id)) {
				ItemIconWaitList.Remove( id );
				ItemIconLoadList.Add( id, res );
				// Binds to the private two-argument LoadItemIcon overload that starts the load.
				LoadItemIcon(id,res);
			}

			return res;
		}
			
		if (ItemIconLoadList.TryGetValue(id,out res))
		{
			return res;
		}
			
		if (ItemIconWaitList.TryGetValue(id,out res))
		{
			return res;
		}
		
		res = new AssetsBundleObj();				
		ItemIconList.Add( id, res );
		
		if( !force && ItemIconLoadList.Count >= MAX_COUNT )
		{	//로딩 대기 리스트에 집어 넣자.
			ItemIconWaitList.Add( id, res );
			return res;
		}

		ItemIconLoadList.Add( id, res );
		LoadItemIcon(id,res);
		return res;
	}
	
	private void LoadItemIcon( int id, AssetsBundleObj res )
	{
		// Padded like character icons: id 7 gives ".../Other/Icon0007.unity3d".
		string url = "file://" + Application.persistentDataPath + string.Format("/Other/Icon{0:D4}.unity3d",id);
		if ( AS_GlobalData.Instance.IconLoadFromCache )
		{
			if( AS_GlobalData.Instance.LoadFromCache && !Caching.ready )
			{
				StartCoroutine(coWaitCachingItem(id, res, url));
				return;
			} else {
				res.www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);				
			}	
		} else {
			res.www = new WWW (url);
		}		
		
		StartCoroutine(coWaitLoadItemIcon(id,res));
	}
	
	IEnumerator coWaitCachingItem(int id, AssetsBundleObj res, string url )
	{
		while( !Caching.ready )
			yield return null;
		
		res.www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);
		StartCoroutine(coWaitLoadItemIcon(id,res));
	}
	
	/// <summary>
	/// Same completion steps as the character version, on the item dictionaries.
	/// </summary>
	IEnumerator coWaitLoadItemIcon( int id, AssetsBundleObj res )
	{ 
		yield return res.www; 
		
		if( res.www == null ) //테스트 용이지만 뎅터 수정으로 일단 살리자.. ㅡㅡ;;
		{
			ItemIconLoadList.Remove(id);
	        LoadNextItemIcon();
			yield break;
		}
		
		if (!string.IsNullOrEmpty(res.www.error)) 
		{
			AS_Log.Log("Error or time out : " + res.www.error);
			res.texture = null;
		} else {
			if( res.www.assetBundle != null ) 
			{
				if( res.www.assetBundle.mainAsset != null )
				{
					res.texture = (Texture)res.www.assetBundle.mainAsset;	
				}
				res.www.assetBundle.Unload(false); //Load한 메인 에셋헙에서 로딩된 AssetBundle을 해제해줌. 
			}
		}
		
		res.www.Dispose();
		res.www = null;
		res.Loaded = true;
		
		ItemIconLoadList.Remove(id);
		
		if( ItemIconList.Count < MAX_COUNT && !ItemIconList.ContainsKey(id) )
			ItemIconList.Add( id, res );
		
		if ( res.texture == null )
		{
			// Fallbacks are "Other/Icon<id padded to four digits>", then "Other/Icon0001".
			Object asset = Resources.Load("Other/Icon" + string.Format("{0:D4}",id));
			if ( asset != null ) 
			{
				res.texture = (Texture)asset;
			}
		}
		
		if ( res.texture == null )
		{
			Object asset1 = Resources.Load("Other/Icon0001");
			if ( asset1 != null ) 
			{
				res.texture = (Texture)asset1;
			}
		}
		
        LoadNextItemIcon();
	}
	
	/// <summary>
	/// Moves one queued item id into loading; the break after Remove keeps the enumerator valid.
	/// </summary>
	private void LoadNextItemIcon()
    {
		if( ItemIconWaitList.Count == 0 )
			return;
		
		foreach( KeyValuePair<int,AssetsBundleObj> pair in ItemIconWaitList )
		{
			ItemIconLoadList.Add( pair.Key, pair.Value );
			ItemIconWaitList.Remove( pair.Key );
			LoadItemIcon(pair.Key,pair.Value);			
			break;
		}
    } 
	
	/// <summary>
	/// Same flow for ticket icons, keyed by the raw id.
	/// </summary>
	public AssetsBundleObj LoadTicketIcon(int id, bool force = false)
	{
		AssetsBundleObj res;
		if (TicketIconList.TryGetValue(id,out res)) 
		{
			if (force && res.texture == null && !TicketIconLoadList.ContainsKey(id)) {
				TicketIconWaitList.Remove( id );
				TicketIconLoadList.Add( id, res );
				// Binds to the private two-argument LoadTicketIcon overload that starts the load.
				LoadTicketIcon(id,res);
			}
			
			return res;
		}
		
		if (TicketIconLoadList.TryGetValue(id,out res))
		{
			return res;
		}
			
		if (TicketIconWaitList.TryGetValue(id,out res))
		{
			return res;
		}
		
		res = new AssetsBundleObj();				
		TicketIconList.Add( id, res );
		
		if( !force && TicketIconLoadList.Count >= MAX_COUNT )
		{	//로딩 대기 리스트에 집어 넣자.
			TicketIconWaitList.Add( id, res );
			return res;
		}

		TicketIconLoadList.Add( id, res );
		LoadTicketIcon(id,res);
		return res;
	}
	
	private void LoadTicketIcon( int id, AssetsBundleObj res )
	{
		// Unpadded: id 7 gives ".../Other/Ticket7.unity3d".
		string url = "file://" + Application.persistentDataPath + "/Other/Ticket" + id + ".unity3d";
		if ( AS_GlobalData.Instance.IconLoadFromCache )
		{
			if( AS_GlobalData.Instance.LoadFromCache && !Caching.ready )
			{
				StartCoroutine(coWaitCachingTicket(id, res, url));
				return;
			} else {
				res.www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);				
			}	
		} else {
			res.www = new WWW (url);
		}		
		StartCoroutine(coWaitLoadTicketIcon(id,res));
	}
	
	IEnumerator coWaitCachingTicket(int id, AssetsBundleObj res, string url )
	{
		while( !Caching.ready )
			yield return null;
		
		res.www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url,1) : new WWW(url);
		StartCoroutine(coWaitLoadTicketIcon(id,res));
	}
	
	/// <summary>
	/// Same completion steps as the character version, on the ticket dictionaries.
	/// </summary>
	IEnumerator coWaitLoadTicketIcon( int id, AssetsBundleObj res )
	{ 
		yield return res.www;
		
		if( res.www == null ) //테스트 용이지만 뎅터 수정으로 일단 살리자.. ㅡㅡ;;
		{
			TicketIconLoadList.Remove(id);
	        LoadNextTicketIcon();
			yield break;
		}
		
		if (!string.IsNullOrEmpty(res.www.error)) 
		{
			AS_Log.Log("Error or time out : " + res.www.error);
			res.texture = null;
		} else {
			if( res.www.assetBundle != null ) 
			{
				if( res.www.assetBundle.mainAsset != null )
				{
					res.texture = (Texture)res.www.assetBundle.mainAsset;	
				}
				res.www.assetBundle.Unload(false); //Load한 메인 에셋헙에서 로딩된 AssetBundle을 해제해줌. 
			}
		}
		
		res.www.Dispose();
		res.www = null;
		res.Loaded = true;
		
		TicketIconLoadList.Remove(id);
		
		if( TicketIconList.Count < MAX_COUNT && !TicketIconList.ContainsKey(id) )
			TicketIconList.Add( id, res );
		
		if ( res.texture == null )
		{
			// Fallbacks are "Other/Ticket<id>", then "Other/Ticket1002".
			Object asset = Resources.Load("Other/Ticket" + id);
			if ( asset != null ) 
			{
				res.texture = (Texture)asset;
			}
		}
		
		if ( res.texture == null )
		{
			Object asset1 = Resources.Load("Other/Ticket1002");
			if ( asset1 != null ) 
			{
				res.texture = (Texture)asset1;
			}
		}
		
        LoadNextTicketIcon();
	}
	
	/// <summary>
	/// Moves one queued ticket id into loading; the break after Remove keeps the enumerator valid.
	/// </summary>
	private void LoadNextTicketIcon()
    {
		if( TicketIconWaitList.Count == 0 )
			return;
		
		foreach( KeyValuePair<int,AssetsBundleObj> pair in TicketIconWaitList )
		{
			TicketIconLoadList.Add( pair.Key, pair.Value );
			TicketIconWaitList.Remove( pair.Key );
			LoadTicketIcon(pair.Key,pair.Value);			
			break;
		}
    } 
}
