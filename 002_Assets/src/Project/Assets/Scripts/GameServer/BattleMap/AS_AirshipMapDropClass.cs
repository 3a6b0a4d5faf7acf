/*
 * Animates one drop on the battle map. StartDrop resets the state, picks the drop's look from its
 * type and randomizes the arc. Update then moves it through three steps: a parabolic hop from the
 * start point, a short bob in place, and a DOTween move to the target. When the tween ends, the
 * caller's callback runs and the object deactivates itself, so StartDrop can reuse it.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class AS_AirshipMapDropClass : MonoBehaviour
{
	private static readonly string[] DropSpriteName = { "", "Drop_Coin", "Drop_Soul", "Drop_Skill", "Drop_Heart", "Drop_Skill", "Drop_Heart", "Drop_Soul", "", "Drop_Soul" , "ClayDoll_1", "ClayDoll_2", "ClayDoll_3", "ClayDoll_4", "ClayDoll_5", "Soul", "", };
	public bool isActive;
	public GameObject battleMain;
	public GameObject dropObject;

	/// <summary>
	/// Bob period in seconds; StartDrop resets it to 5.
	/// </summary>
	private float maxFloatTime = 5f;
	/// <summary>
	/// Seconds per unit of arc time, randomized by StartDrop.
	/// </summary>
	private float dropTime = 1f;
	/// <summary>
	/// Arc time at which the hop ends, randomized by StartDrop around 2.
	/// </summary>
	private float fomulaTime = 2f;

	private Vector3 orgPos = new Vector3();
	private Vector3 targetPos = new Vector3();
	private float curFloatTime;
	private float curMoveTime;
	private float xDist;
	private float yDist;
	private int dropValue;

	/// <summary>
	/// 0 is the hop, 1 is the bob and 2 is the tween move, during which Update does nothing.
	/// </summary>
	private int step;
	private System.Action callback;

	void Update()
	{
		if (!isActive)
			return;

		if (step == 0)
		{
			// Arc time grows by 1/dropTime per second, so the hop lasts fomulaTime*dropTime
			// seconds: 2.0 * 0.3 gives 0.6 s.
			curMoveTime += Time.deltaTime / dropTime;
			
			if (curMoveTime > fomulaTime)
			{
				curMoveTime = fomulaTime;
				step = 1;
			}

			// y = -t² + 2t peaks at 1 when t = 1 (xDist sideways, yDist up) and returns to 0 at t
			// = 2. With fomulaTime 2.2, y = -4.84 + 4.4 = -0.44, so the drop lands slightly below
			// its start.
			float _y = -1f * curMoveTime * curMoveTime +2.0f * curMoveTime;

			transform.position = orgPos + new Vector3(curMoveTime * xDist, _y * yDist, 0);
		}
		else if (step == 1)
		{
			curFloatTime += Time.deltaTime;
			
			// After half a second the tween starts; the bob code below still runs for this one
			// frame.
			if (curFloatTime >= 0.5f)
			{
				step = 2;
				transform.gameObject.transform.DOMove(targetPos, 0.75f).OnComplete(() => CompleteCallback());
			}
			
			if (curFloatTime > maxFloatTime)
				curFloatTime -= maxFloatTime;

			// Offsets only the child. At curFloatTime 0.5 with a period of 5, this gives sin(0.2π)
			// ≈ 0.59.
			float _y = Mathf.Sin((2 * Mathf.PI) * curFloatTime / maxFloatTime);
			
			dropObject.transform.localPosition = new Vector3(0, _y, 0);
		}
		else if (step == 2)
		{
		}
	}

	/// <summary>
	/// The callback runs before deactivation; the disabled object gets no further Update calls
	/// until StartDrop activates it again.
	/// </summary>
	void CompleteCallback()
	{
		if (callback != null)
			callback();

		this.gameObject.SetActive(false);
	}

	public void StartDrop(int _dropType, int _dropValue, Vector3 pos, Vector3 target, System.Action cb)
	{
		gameObject.SetActive(true);
		isActive = true;
		step = 0;
		callback = cb;
		
		curMoveTime = 0;
		curFloatTime = 0;
		// The target keeps this shifted z, so the tween moves the drop only in x and y.
		pos.z -= 5f;
		transform.position = orgPos = pos;
		targetPos = new Vector3(target.x, target.y, pos.z);

		dropValue = _dropValue;
		maxFloatTime = 5f;
		
		// Set Icon
		dropObject.GetComponent<MeshRenderer>().enabled = true;
		// Every child variant is hidden first, so the case below that needs one turns exactly that
		// one on.
		dropObject.transform.Find("Icon").gameObject.SetActive(false);
		dropObject.transform.Find("Box").gameObject.SetActive(false);
		dropObject.transform.Find("Egg").gameObject.SetActive(false);

		switch (_dropType)
		{
		case 1: 
			dropObject.GetComponent<tk2dSpriteAnimator>().Play("Coin");
			break;
		case 2: 
			dropObject.GetComponent<tk2dSpriteAnimator>().Play("SoulStone");
			break;
		case 3: 
		case 5: 
			dropObject.GetComponent<tk2dSpriteAnimator>().Play("SkillStone");
			break;
		case 4: 
		case 6: 
			dropObject.GetComponent<tk2dSpriteAnimator>().Play("HealStone");
			break;
		// Type 8 hides the animated sprite and shows the Box child instead.
		case 8: 
			{
				dropObject.GetComponent<tk2dSpriteAnimator>().Stop();
				dropObject.GetComponent<MeshRenderer>().enabled = false;
				dropObject.transform.Find("Box").gameObject.SetActive(true);
				break;
			}
		case 15:
			dropObject.GetComponent<tk2dSpriteAnimator>().Stop();
			dropObject.GetComponent<tk2dSprite>().SetSprite("point_stone");
			dropObject.GetComponent<MeshRenderer>().enabled = true;
			dropObject.transform.Find("Icon").gameObject.SetActive(false);
			break;
		// Type 16 uses the drop value as the ticket id and loads its texture into the Icon child.
		case 16:
			dropObject.GetComponent<tk2dSpriteAnimator>().Stop();
			{
				int id = _dropValue;
				dropObject.GetComponent<MeshRenderer>().enabled = false;
				dropObject.transform.Find ("Icon").gameObject.SetActive (true);
				
				StartCoroutine (LoadTicket (dropObject.transform.Find ("Icon").GetComponent<MeshRenderer> (), id));
			}
			break;
		// Every type not listed, such as 7 or 9 to 14, shows the Egg child.
		default:
			dropObject.GetComponent<tk2dSpriteAnimator>().Stop();
			dropObject.GetComponent<MeshRenderer>().enabled = false;
			dropObject.transform.Find("Egg").gameObject.SetActive(true);
			break;
		}

		// Random timing and distances give each drop its own arc: x from -100 to 100 and height
		// from 40 to 120.
		dropTime = UnityEngine.Random.Range(0.15f,0.4f);
		fomulaTime = UnityEngine.Random.Range(1.9f,2.2f);

		xDist = UnityEngine.Random.Range (-100.0f, 100.0f);
		yDist = UnityEngine.Random.Range (40.0f, 120.0f);
	}

	IEnumerator LoadTicket(MeshRenderer mesh, int id)
	{
		mesh.gameObject.SetActive (true);

		// The renderer stays off while the texture loads, so no stale texture shows.
		mesh.GetComponent<Renderer>().enabled = false;

		string url = "file://" + Application.persistentDataPath + "/Other/Ticket" + id + ".unity3d";

		// Waits until Unity's cache system is ready before starting the load.
		while(!Caching.ready)
		{
			yield return null;
		}
		
		WWW wwwTicket = new WWW(url);
		
		yield return wwwTicket;
		
		// On a load error the texture is cleared, and the last line keeps the renderer off.
		if(!string.IsNullOrEmpty(wwwTicket.error))
		{
			AS_Log.Log("Error or time out : " + wwwTicket.error);
			mesh.material.mainTexture = null;
		}
		else if(wwwTicket.assetBundle != null)
		{
			if (wwwTicket.assetBundle.mainAsset != null) {
				mesh.material.mainTexture = (Texture2D)wwwTicket.assetBundle.mainAsset;
			}
			
			// Unload(false) frees the bundle but keeps the texture already assigned.
			wwwTicket.assetBundle.Unload(false);
		}
		
		wwwTicket.Dispose ();
		wwwTicket = null;

		// Renderer.material gives this renderer its own material copy; the icon shows only if a
		// texture was set.
		mesh.GetComponent<Renderer>().enabled = mesh.material.mainTexture != null;
	}
}
