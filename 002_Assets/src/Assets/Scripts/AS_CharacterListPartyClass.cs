/*
 * Lets the player pick the character for one slot of a party. Mode lists every owned character
 * through the base PopUp and records the slot's current occupant as MemberSelect. It marks that
 * party's members and leaves only the slot's own member selectable among them. CreateUI and
 * DestroyUI keep one shared instance.
 */
using UnityEngine;

public class AS_CharacterListPartyClass : AS_CharacterListBaseClass {
	
	public static AS_CharacterListPartyClass instance;

	void Start () 
	{
		StartCoroutine( LoadBaseCollectionData());
	}
	
	//=====================================================
	public static void CreateUI()
	{
		if( instance == null)
		{
			GameObject baseobj = CreateUIBase();
			instance = baseobj.AddComponent<AS_CharacterListPartyClass>();
			
			instance.CharacterListLayer = baseobj.transform.parent.gameObject;
			
			instance.CreateSort();
			
			instance.InitAwake();
		}
	}
	
	//=====================================================
	public static void DestroyUI()
	{
		if( instance != null)
			instance.DestroyUIBase();
		
		instance = null;
	}
	
	void OnDestroy () 
	{
		OnDestroyBase();

		instance = null;
	}
	
	public void Mode( int party, int slot, System.Action selectCallback)
	{		
		MultiSelect = false;
		
		charActiveList = AS_GlobalData.Instance.charData;
		
		PopUp( selectCallback);

		MemberSelect = AS_GlobalData.Instance.partyData[party].charUID[slot];

		for( int i = 0; i < charActiveList.Count; i++)
		{
			bool bSub = false;

			for( int j = 0; j < AS_Define.MAX_PARTY_SLOT; j++)
			{
				// A zero UID is an empty slot and is skipped, so it matches no character. Members
				// of the party's other slots stay visible but cannot be selected.
				if( (AS_GlobalData.Instance.partyData[party].charUID[j] != 0) && 
				    ( charActiveList[i].UID == AS_GlobalData.Instance.partyData[party].charUID[j]) )
				{
					charButtonList[i].CanSelectEnable( j == slot);
					charButtonList[i].PartyNSelMarkEnable(true,(j == slot), true);
					bSub = true;
					break;
				}
			}

			if( bSub == false)
			{
				AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine( charActiveList[i].ID);
				if( def.cost == 999)					// Super Enemy can't select at party
					charButtonList[i].CanSelectEnable(false);
			}
		}

		UpdateCharListByFilter();
		UpdateCharListPos();
	}
}
