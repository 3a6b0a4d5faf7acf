/*
 * Animates one battle drop from spawn, through an idle float, to pickup and reward. StartDrop
 * shows the object and picks a sprite or animation, a scale and float values from the drop type.
 * It places the drop at the given world position, or at a fixed local spot for an overkill, and
 * tweens it along a two-point path. Update keeps the shadow under the drop and bobs the sprite on
 * a sine wave. StartGet does nothing until StartDrop has set isActive. It tweens the drop toward a
 * target chosen by type, and each of its tweens ends in GetComplete, which grants the reward,
 * clears the state and hides the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

using UnityEngine;

public class AS_BattleDrop : MonoBehaviour {
	/// <summary>
	/// Set by StartDrop and cleared by GetComplete. StartGet returns at once while it is false.
	/// </summary>
	public bool isActive = false;

	/// <summary>
	/// True from StartGet until GetComplete.
	/// </summary>
	public bool startGet = false;
	public GameObject particleEffect;
	public GameObject starEffect;

	AS_DropType dropType;
	int dropValue;

	public AS_BattleMainClass battleMain;
	public GameObject charObject;
	public GameObject dropObject;
	public GameObject shadowObject;

	/// <summary>
	/// Phase of the bobbing motion, wrapped into the range 0 to maxFloatTime.
	/// </summary>
	private float curFloatTime = 0;
	private float curMoveTime = 0;

	/// <summary>
	/// Local x/y scale given to dropObject. It is chosen per type in StartDrop.
	/// </summary>
	float startScale = 1.0f;
	/// <summary>
	/// Every branch of StartDrop overwrites this value. It sets the shadow's scale and is also
	/// added to the landing height.
	/// </summary>
	public float yOffset = 0.5f;

	/// <summary>
	/// Offset passed when SP_ADD_EFFECT is spawned on the character that receives a stone or heart.
	/// </summary>
	Vector3 getParticleOffset = new Vector3(0,2,1);

	/// <summary>
	/// Period in seconds of one bob. StartDrop resets it to 5, and the three battle stone types set
	/// it to 3.
	/// </summary>
	float maxFloatTime = 5.0f;
	/// <summary>
	/// Bob amplitude. StartDrop also adds it to the landing height.
	/// </summary>
	float maxFloatDist = 1.0f;
	float dropTime	= 1.3f;
	float getMoveTime = 0.5f;

	/// <summary>
	/// When set, the drop is placed and moved in local space, its shadow is hidden, and clay dolls
	/// take a different pickup target.
	/// </summary>
	bool isOverkill;
	/// <summary>
	/// Destination per drop type, indexed by the type's int value. The rows must stay in enum
	/// order. StartGet reads it only for types that none of its earlier branches handle, such as
	/// AS_DROP_SOUL and AS_DROP_EXP.
	/// </summary>
	static Vector3[] destPos = {	new Vector3(0.00f, 0.00f, 0.00f),		//  0  AS_DROP_INVALID
									new Vector3(6.707242f, 18.24773f, 0f),	//  1  AS_DROP_MONEY
									new Vector3(-5.14f, 1.5f, -7.95f),		//  2  AS_DROP_SOUL
									new Vector3(0.00f, 0.00f, 0.00f),		//  3  AS_DROP_SP_SOUL
									new Vector3(0.00f, 0.00f, 0.00f),		//  4  AS_DROP_HP_HEART
									new Vector3(0.00f, 0.00f, 0.00f),		//  5  AS_DROP_SKILL_STONE_TOWN
									new Vector3(0.00f, 0.00f, 0.00f),		//  6  AS_DROP_HP_HEART_TOWN
									new Vector3(3.25f, 1.5f, -7.95f),		//  7  AS_DROP_EXP
									new Vector3(0.00f, 0.00f, 0.00f),		//  8  AS_SP_DROP_ITEM
									new Vector3(-0.15f, 1.5f, -7.95f),		//  9  SP_AS_DROP_BEAST_SOUL
									new Vector3(0.00f, 0.00f, 0.00f),		//  10	AS_DROP_CLAY_DOLL_ORANGE
									new Vector3(0.00f, 0.00f, 0.00f),		//  11	AS_DROP_CLAY_DOLL_GREEN
									new Vector3(0.00f, 0.00f, 0.00f),		//  12	AS_DROP_CLAY_DOLL_YELLOW
									new Vector3(0.00f, 0.00f, 0.00f),		//  13	AS_DROP_CLAY_DOLL_BLUE
									new Vector3(0.00f, 0.00f, 0.00f),		//  14	AS_DROP_CLAY_DOLL_RED
									new Vector3(0.00f, 0.00f, 0.00f),		//  15	AS_DROP_POINT
									new Vector3(0.00f, 0.00f, 0.00f),		//  16	AS_DROP_EX_TICKET
								};


	/// <summary>
	/// Sprite name per drop type, in enum order. It is read only in StartDrop's default branch.
	/// </summary>
	static readonly string[] DropSpriteName = {	string.Empty,			//	0	AS_DROP_INVALID							
												"Drop_Coin",			//	1	AS_DROP_MONEY
												"Drop_Soul",			//	2	AS_DROP_SOUL
												"Drop_Skill",			//	3	AS_DROP_SP_SOUL
												"Drop_Heart",			//	4	AS_DROP_HP_HEART
												"Drop_Skill",			//	5	AS_DROP_SKILL_STONE_TOWN
												"Drop_Heart",			//	6	AS_DROP_HP_HEART_TOWN
												"Drop_Soul",			//	7	AS_DROP_EXP
												string.Empty,			//	8	AS_SP_DROP_ITEM
												"Drop_Soul",			//	9	SP_AS_DROP_BEAST_SOUL
												"ClayDoll_1",			//	10	AS_DROP_CLAY_DOLL_ORANGE
												"ClayDoll_2",			//	11	AS_DROP_CLAY_DOLL_GREEN
												"ClayDoll_3",			//	12	AS_DROP_CLAY_DOLL_YELLOW
												"ClayDoll_4",			//	13	AS_DROP_CLAY_DOLL_BLUE
												"ClayDoll_5",			//	14	AS_DROP_CLAY_DOLL_RED
												"Soul",					//	15	AS_DROP_POINT
												string.Empty			//	16	AS_DROP_EX_TICKET
										   };

	/// <summary>
	/// Starts hidden. StartDrop is the only place here that shows the drop.
	/// </summary>
	void Awake()
	{
		this.gameObject.SetActive(false);
	}

	void Start () {
	}
	
	void Update () {
		if (shadowObject!=null )
		{
			// Projects the shadow straight down onto y = 0, under the drop.
			shadowObject.transform.position	= new Vector3( this.gameObject.transform.position.x, 0, this.gameObject.transform.position.z);
		}
		
		this.curFloatTime	+= Time.deltaTime;
		if (curFloatTime > maxFloatTime) {
			// Subtracting, rather than resetting to zero, keeps the leftover time, so the sine
			// phase does not jump.
			curFloatTime -= maxFloatTime;
		}
		
		// With a 3-second period and an amplitude of 0.5, a curFloatTime of 0.75 gives sin(π/2) =
		// 1, so dy is 0.5. At 1.5 seconds dy is back to 0.
		float dy		= maxFloatDist * Mathf.Sin(	(Mathf.PI * 2.0f) * curFloatTime / maxFloatTime);
		// Only the child sprite bobs. The parent stays where the drop tween left it.
		dropObject.transform.localPosition	= new Vector3(0.0f, dy,0);
	}

	public void StartDrop(int _dropType, int _dropValue, Vector3 pos, bool _isOverkill)
	{
		isActive = true;
		startGet = false;

		isOverkill	= _isOverkill;
		if (shadowObject)
		{
			shadowObject.SetActive(!isOverkill);
		}
		this.gameObject.SetActive(true);

		// The int is cast without a check. Callers must pass a value that matches a row of the two
		// 17-row tables.
		dropType = (AS_DropType)(_dropType);
		dropValue = _dropValue;
		// Reset before the switch, so a period of 3 set by an earlier stone drop is not carried
		// into a later drop of another type.
		maxFloatTime = 5.0f;
		switch(dropType) {
			case AS_DropType.AS_DROP_MONEY:
				dropObject.GetComponent<tk2dSpriteAnimator>().Play("Coin");
				startScale = 0.03f;
				yOffset = 0.84f;
				maxFloatDist = 0.40f;
				break;
			case AS_DropType.AS_DROP_SOUL:
				dropObject.GetComponent<tk2dSpriteAnimator>().Play("SoulStone");
				startScale = 0.018f;
				yOffset = 0.6f;
				maxFloatDist = 0.5f;
				maxFloatTime = 3.0f;
				break;
			case AS_DropType.AS_DROP_SP_SOUL:
				dropObject.GetComponent<tk2dSpriteAnimator>().Play("SkillStone");
				startScale = 0.018f;
				yOffset = 0.6f;
				maxFloatDist = 0.5f;
				maxFloatTime = 3.0f;
				break;
			case AS_DropType.AS_DROP_HP_HEART:
				dropObject.GetComponent<tk2dSpriteAnimator>().Play("HealStone");
				startScale = 0.018f;
				yOffset = 0.6f;
				maxFloatDist = 0.5f;
				maxFloatTime = 3.0f;
				break;
			case AS_DropType.AS_DROP_SKILL_STONE_TOWN:
				dropObject.GetComponent<tk2dSpriteAnimator>().Play("SkillStone");
				startScale = 0.04f;
				yOffset = 1.2f;
				maxFloatDist = 0.3f;
				break;
			case AS_DropType.AS_DROP_HP_HEART_TOWN:
				dropObject.GetComponent<tk2dSpriteAnimator>().Play("HealStone");
				startScale = 0.04f;
				yOffset = 1.2f;
				maxFloatDist = 0.3f;
				break;
			// dropValue is the item index looked up in AS_ItemDataDefine. The overkill values are
			// far larger because the overkill drop sits in local units, such as -465 on x.
			case AS_DropType.AS_SP_DROP_ITEM:
			{
				dropObject.GetComponent<tk2dSpriteAnimator>().Stop();
				int idx		= _dropValue;
				var item	= AS_ItemDataDefine.GetInstance().Find(idx);
				(dropObject.GetComponent("MeshRenderer") as MeshRenderer).enabled = false;
				if (item != null) {	
					var slotIcon				= (dropObject.transform.Find("Icon") as Transform).GetComponent<MS_SlotIconClass>();
					(dropObject.transform.Find("Icon") as Transform).gameObject.SetActive(false);
					slotIcon.SetItemIcon(item.icon);
				}
				if (!isOverkill) {
					startScale = 0.035f;
					yOffset = 1.5f;
					maxFloatDist = 0.4f;
				}
				else {
					startScale = 1.58f;
					yOffset = 0.0f;
					maxFloatDist = 18.0f;
				}
			}
			break;
			case AS_DropType.AS_DROP_POINT:
			{
				dropObject.GetComponent<tk2dSpriteAnimator>().Stop();
				// Uses the fixed "point_stone" sprite from the item sprite collection that
				// battleMain returns.
				dropObject.GetComponent<tk2dSprite>().SetSprite(battleMain.GetItemSpriteCollection(), "point_stone");
				(dropObject.GetComponent("MeshRenderer") as MeshRenderer).enabled = true;
				(dropObject.transform.Find("Icon") as Transform).gameObject.SetActive(false);
				
				if (!isOverkill) {
					startScale = 0.035f;
					yOffset = 1.5f;
					maxFloatDist = 0.4f;
				}
				else {
					startScale = 1f;
					yOffset = 0.0f;
					maxFloatDist = 18.0f;
				}
			}
			break;
			case AS_DropType.AS_DROP_EX_TICKET:
			{
				dropObject.GetComponent<tk2dSpriteAnimator>().Stop();
				
				// dropValue is the ticket id. The texture arrives later through the LoadTicket
				// coroutine, so the icon stays hidden until loading finishes.
				var id		= _dropValue;
				
				(dropObject.GetComponent("MeshRenderer") as MeshRenderer).enabled = false;
				(dropObject.transform.Find("Icon") as Transform).gameObject.SetActive(true);
				StartCoroutine(this.LoadTicket((dropObject.transform.Find("Icon") as Transform).GetComponent<MeshRenderer>(), id));
				
				if (!isOverkill) {
					startScale = 0.035f;
					yOffset = 1.5f;
					maxFloatDist = 0.4f;
				}
				else {
					startScale = 1f;
					yOffset = 0.0f;
					maxFloatDist = 18.0f;
				}
			}
			break;
			default:
				dropObject.GetComponent<tk2dSpriteAnimator>().Stop();
				// The sprite name comes from DropSpriteName, indexed by the type.
				dropObject.GetComponent<tk2dSprite>().SetSprite(battleMain.GetItemSpriteCollection(), DropSpriteName[(int)dropType]);
				(dropObject.GetComponent("MeshRenderer") as MeshRenderer).enabled = true;
				(dropObject.transform.Find("Icon") as Transform).gameObject.SetActive(false);
				if (!isOverkill) {
					startScale = 0.03f;
					yOffset = 2.2f;
					maxFloatDist = 0.4f;
				}
				else {
					startScale = 1.3f;
					yOffset = 0.0f;
					maxFloatDist = 18.0f;
				}
				break;
		}	// end switch
		// The parent is reset to unit scale, so the per-type size lives only on dropObject.
		this.gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		dropObject.transform.localScale = new Vector3(startScale, startScale, 1.0f);
		if (shadowObject)
		{
			// The shadow size reuses yOffset. For a default non-overkill drop that is 2.2.
			shadowObject.transform.localScale = new Vector3(yOffset, yOffset, 1.0f);
		}

		if (isOverkill) {
			// The overkill start is a fixed local position, and pos is ignored.
			this.gameObject.transform.localPosition = new Vector3(-465.0f, -65.0f, 100.0f);
		}
		else {
			this.gameObject.transform.position = pos;
		}

		if (isOverkill) {
			var x = 0.0f;
			var y = -400.0f;
			var z = 100.0f;
			Vector3 dPos		= new Vector3(x, y, z);

			dropTime = 1.3f;
			Vector3[] path = new Vector3[2];
			// From (-465,-65,100) to (0,-400,100), the midpoint (-232.5,-232.5,100) is pushed by
			// (50,50) to (-182.5,-182.5,100). The CatmullRom curve bends through that point over
			// 1.3 seconds.
			path[0] = Vector3.Lerp(this.gameObject.transform.localPosition, dPos, 0.5f) + new Vector3(50, 50, 0);
			path[1] = dPos;
			this.gameObject.transform.DOLocalPath(path, dropTime, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.InOutSine);

			if(particleEffect != null)
			{
				particleEffect.GetComponent<ParticleSystem>().Play();
			}
			if(starEffect != null)
			{
				starEffect.GetComponent<ParticleSystem>().Play();
			}
		} else {
			var x = 0.0f;
			// Types 10 to 16 (clay dolls through ex tickets) land at pos.x. Other types shift 1 to
			// 6 units left or right. Random.Range(0,2) returns 0 or 1, so the side is a coin flip.
			if (((int)dropType >= (int)AS_DropType.AS_DROP_CLAY_DOLL_ORANGE) && ((int)dropType<=(int)AS_DropType.AS_DROP_EX_TICKET)) {
				x = 0.0f;
			}
			else {
				x = UnityEngine.Random.Range(1.0f, 6.0f);
				if ( UnityEngine.Random.Range(0,2)==0 ) {
					x	*= -1.0f;
				}
			}
			x	+= pos.x;
			// Landing height is yOffset + maxFloatDist. A coin lands at 0.84 + 0.40 = 1.24.
			var y = this.yOffset + maxFloatDist;
			var z = pos.z + UnityEngine.Random.Range(-0.8f, 0.8f);
			Vector3 dPos		= new Vector3(x, y, z);

			dropTime = 0.5f;
			Vector3[] path = new Vector3[2];
			// Raising the midpoint by 5 makes a hop. With a linear path, the drop travels two
			// straight segments in 0.5 seconds.
			path[0] = Vector3.Lerp(pos, dPos, 0.5f) + new Vector3(0, 5.0f, 0.0f);
			path[1] = dPos;
			this.gameObject.transform.DOPath(path, dropTime, PathType.Linear, PathMode.Full3D).SetEase(Ease.InOutSine);
		}
	}
	
	
	public void StartGet() {
		if ( !isActive ) {
			return;
		}
		
		startGet = true;
		curMoveTime = 0.0f;
		getMoveTime = 0.5f;
		
		// Gives each drop a random start delay of 0 to 0.3 seconds.
		float delay = UnityEngine.Random.Range(0.0f, 0.3f);

		if (dropType == AS_DropType.AS_DROP_SP_SOUL || dropType == AS_DropType.AS_DROP_SKILL_STONE_TOWN)
		{
			// Flies to the character that battleMain picks for SP, shrinking to 0.2 on the way. If
			// no character comes back, only the error is logged and no tween starts, so
			// GetComplete is not called for this drop.
			charObject			= battleMain.GetPlayerCharObjectToAddSP();
			if (charObject) {
				Sequence sSeq	= DOTween.Sequence();
				sSeq
					.Append(this.gameObject.transform.DOScale(new Vector3(0.2f, 0.2f, 1.0f), getMoveTime))
					.Insert(0, (this.gameObject.transform.DOMove(charObject.transform.position + AS_BattleDefine.CHAR_GET_DROP_OFFSET, getMoveTime, false) ))
					.SetEase(Ease.InOutSine)
					.SetDelay(delay)
					.OnComplete(GetComplete);
			}
			else {
				AS_Log.Error("StartGet: dropType:"+dropType+", cannot found valid char object");
			}
		}
		else if (dropType == AS_DropType.AS_DROP_HP_HEART || dropType == AS_DropType.AS_DROP_HP_HEART_TOWN)
		{
			// Same flight as the stone branch, aimed at the character that battleMain picks for
			// HP.
			charObject			= battleMain.GetPlayerCharObjectToAddHP();
			if (charObject) {
				Sequence hSeq	= DOTween.Sequence();
				hSeq
					.Append(this.gameObject.transform.DOScale(new Vector3(0.2f, 0.2f, 1.0f), getMoveTime))
					.Insert(0, (this.gameObject.transform.DOMove(charObject.transform.position + AS_BattleDefine.CHAR_GET_DROP_OFFSET, getMoveTime, false) ))
					.SetEase(Ease.InOutSine)
					.SetDelay(delay)
					.OnComplete(GetComplete);										
				
			}
			else {
				AS_Log.Error("StartGet: dropType:"+dropType+", cannot found valid char object");
			}
		}
		else if ( dropType >= AS_DropType.AS_DROP_CLAY_DOLL_ORANGE && dropType <= AS_DropType.AS_DROP_CLAY_DOLL_RED ) {
			Vector3 dropPos;
			dropPos	= new Vector3();
			
			// A non-overkill doll shrinks to 0.4 and moves to a fixed local point. An overkill
			// doll keeps its x, rises to y = 20 at z = 200, and does not shrink.
			if (!isOverkill) {
				dropPos.x = 2.687157f; 
				dropPos.y = 16.73056f;
				dropPos.z = 0.0f;	 
			}
			else {
				dropPos.x = this.gameObject.transform.localPosition.x;
				dropPos.y = 20f;
				dropPos.z = 200.0f;
			}
			
			Sequence clayDollSeq = DOTween.Sequence();
			if (!isOverkill) {
				clayDollSeq.Append(this.gameObject.transform.DOScale(new Vector3(0.4f, 0.4f, 1.0f), getMoveTime));				
			}
			clayDollSeq.Insert(0, (this.gameObject.transform.DOLocalMove(dropPos, getMoveTime, false) ))
				.SetEase(Ease.InOutSine)
				.SetDelay(delay)
				.OnComplete(GetComplete);						

		} else if (dropType == AS_DropType.AS_SP_DROP_ITEM) {
			Vector3 dropPos;
			dropPos	= new Vector3();
			// Rises to local y = 20, keeping x and z. The point and ticket branches below do the
			// same.
			dropPos.x = this.gameObject.transform.localPosition.x;
			dropPos.y = 20f;
			dropPos.z = this.gameObject.transform.localPosition.z;

			this.gameObject.transform.DOLocalMove(dropPos, getMoveTime, false)
				.SetEase(Ease.InOutSine)
				.SetDelay(delay)
				.OnComplete(GetComplete);						

		} else if (dropType == AS_DropType.AS_DROP_POINT) {
			Vector3 dropPos;
			dropPos	= new Vector3();
			dropPos.x = this.gameObject.transform.localPosition.x;
			dropPos.y = 20.0f;
			dropPos.z = this.gameObject.transform.localPosition.z;

			this.gameObject.transform.DOLocalMove(dropPos, getMoveTime, false)
				.SetEase(Ease.InOutSine)
				.SetDelay(delay)
				.OnComplete(GetComplete);						

		} else if (dropType == AS_DropType.AS_DROP_EX_TICKET) {
			Vector3 dropPos;
			dropPos	= new Vector3();
			dropPos.x = this.gameObject.transform.localPosition.x;
			dropPos.y = 20f;
			dropPos.z = this.gameObject.transform.localPosition.z;
			
			this.gameObject.transform.DOLocalMove(dropPos, getMoveTime, false)
				.SetEase(Ease.InOutSine)
				.SetDelay(delay)
				.OnComplete(GetComplete);						
		} else if (dropType == AS_DropType.AS_DROP_MONEY) {
			Vector3 dropPos;
			// Coins fly in world space to the coin position that battleMain returns.
			dropPos	= battleMain.GetCoinDummyPos();
			
			this.gameObject.transform.DOMove(dropPos, getMoveTime, false)
				.SetEase(Ease.InOutSine)
				.SetDelay(delay)
				.OnComplete(GetComplete);						
		}
		else {

			// Moves in world space.
			Vector3 dstPos	= destPos[(int)dropType];
			
			this.gameObject.transform.DOMove(dstPos, getMoveTime, false)
								.SetEase(Ease.InOutSine)
								.SetDelay(delay)
								.OnComplete(GetComplete);
		}
	} // end of StartGet
	
	/// <summary>
	/// Grants the reward for the type and then resets the drop. Each pickup tween in StartGet ends
	/// here.
	/// </summary>
	public void GetComplete() {
		switch(dropType)
		{
			case AS_DropType.AS_DROP_MONEY:
				battleMain.AddMoney(dropValue);
				battleMain.PlaySound("coindrop");
				break;
			case AS_DropType.AS_DROP_SOUL:
				battleMain.AddSoul(dropValue);
				break;
			case AS_DropType.AS_DROP_EXP:
				battleMain.AddExp(dropValue);
				break;
			case AS_DropType.AS_DROP_SP_SOUL:
				// Character rewards apply only when StartGet found a target. Battle stones add 1
				// and town stones add 2.
				if (charObject) {
					charObject.GetComponent<AS_BattleCharacterClass>().AddSP(1);
					charObject.GetComponent<AS_BattleCharacterClass>().SpawnParticleEffect(AS_BattleMainBaseClass.SP_ADD_EFFECT, getParticleOffset);
				}
				break;
			case AS_DropType.AS_DROP_SKILL_STONE_TOWN:
				if (charObject) {
					charObject.GetComponent<AS_BattleCharacterClass>().AddSP(2);
					charObject.GetComponent<AS_BattleCharacterClass>().SpawnParticleEffect(AS_BattleMainBaseClass.SP_ADD_EFFECT, getParticleOffset);
				}
				break;
			case AS_DropType.AS_DROP_HP_HEART:
				if (charObject) {
					charObject.GetComponent<AS_BattleCharacterClass>().AddRecover(1);
					charObject.GetComponent<AS_BattleCharacterClass>().SpawnParticleEffect(AS_BattleMainBaseClass.SP_ADD_EFFECT, getParticleOffset);
				}
				break;
			case AS_DropType.AS_DROP_HP_HEART_TOWN:
				if (charObject) {
					charObject.GetComponent<AS_BattleCharacterClass>().AddRecover(2);
					charObject.GetComponent<AS_BattleCharacterClass>().SpawnParticleEffect(AS_BattleMainBaseClass.SP_ADD_EFFECT, getParticleOffset);
				}
				break;
			case AS_DropType.AS_DROP_CLAY_DOLL_ORANGE:
			case AS_DropType.AS_DROP_CLAY_DOLL_GREEN:
			case AS_DropType.AS_DROP_CLAY_DOLL_YELLOW:
			case AS_DropType.AS_DROP_CLAY_DOLL_BLUE:
			case AS_DropType.AS_DROP_CLAY_DOLL_RED:
				// Turns the colour into an index from 1 to 5. BLUE (13) - ORANGE (10) + 1 gives 4.
				battleMain.AddEgg(1, (int)(dropType-AS_DropType.AS_DROP_CLAY_DOLL_ORANGE+1));
				battleMain.PlaySound("eggdrop");
				break;
			case AS_DropType.AS_SP_DROP_ITEM:
			// Items and points grant nothing here.
			case AS_DropType.AS_DROP_POINT:
				break;
			case AS_DropType.AS_DROP_EX_TICKET:
				battleMain.AddExTicketGet(1);
				break;
			default:
				break;
		} // end switch
		
		// Cleared so the next pickup looks up its target character again.
		charObject	= null;

		isActive = false;
		startGet = false;
		this.gameObject.SetActive(false);
	}
	
	private IEnumerator LoadTicket(MeshRenderer mesh, int id) {
		mesh.gameObject.SetActive(true);
		mesh.GetComponent<Renderer>().enabled = false;
		
		String url 	= "file://" + Application.persistentDataPath + "/Other/Ticket" + id + ".unity3d";
		
		while (!Caching.ready) {
			yield return null;		
		} // eof while
		
		WWW wwwTicket = new WWW(url);
		yield return wwwTicket;
		
		if(!string.IsNullOrEmpty(wwwTicket.error)) {
			AS_Log.Log("Error or time out : " + wwwTicket.error);
			// On an error the texture is cleared, so the check at the end keeps the renderer off.
			mesh.material.mainTexture = null;
		} // eof if
		else if(wwwTicket.assetBundle != null) {
			if(wwwTicket.assetBundle.mainAsset != null)
			{
				mesh.material.mainTexture = wwwTicket.assetBundle.mainAsset as Texture;
			}
			// Unload(false) frees the bundle but keeps the texture that was taken from it.
			wwwTicket.assetBundle.Unload(false);
		}			
		wwwTicket.Dispose();	
		wwwTicket = null;
		
		if (mesh.material.mainTexture != null) {
			mesh.GetComponent<Renderer>().enabled = true;
			// Scales the mesh to the texture's pixel size. A 256x128 texture gives a local scale
			// of (256,128,1), and under dropObject's startScale of 0.035 that shows as 8.96 by
			// 4.48.
			mesh.transform.localScale	= new Vector3(mesh.material.mainTexture.width, mesh.material.mainTexture.height, 1.0f);
		} else {
			mesh.GetComponent<Renderer>().enabled = false;
		} // eof if
	} // eof LoadTicket
	
} // eof class AS_BattleDrop
