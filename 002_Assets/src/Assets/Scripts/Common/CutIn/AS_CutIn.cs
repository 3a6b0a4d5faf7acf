/*
 * Plays a character cut-in, where a face sprite slides in from the right and the skill-name sprite
 * appears once the slide ends. Init stores the parameters, hides both renderers and starts two
 * coroutines that load the sprites, either from a given sprite collection or from an asset-bundle
 * texture. ShowMove resets the face and starts WaitMoving, which waits for both loads and then
 * moves the face over moveTime seconds. ShortenTime and ChangeEndPos change the same curTime,
 * startPos and endPos state while the slide runs, so ShowMove must run first.
 */
using System.Collections;
using UnityEngine;
using Boomlagoon.JSON;

//---------------------------------------------------AS_CutIn---------------------------------------------------
public class AS_CutIn : MonoBehaviour 
{
	public GameObject face;
	public GameObject skillName;
	
	public float curTime;
	public float totalTime;
	public int charID;
	public AS_Element element1;
	public float faceOffsetX;
	
	public tk2dSpriteCollectionData faceSpriteCollection;
	public tk2dSpriteCollectionData skillSpriteCollection;
	
	/// <summary>
	/// The slide takes this many seconds, and curTime / moveTime is the interpolation fraction used
	/// by every position update.
	/// </summary>
	const float moveTime = 0.3f;
	Vector3 startPos;
	Vector3 endPos;
	
	bool faceLoaded = false;
	bool skillNameLoaded = false;
	
	//--------------------------------------------Constructor-------------------------------------------
    void Awake()
    {
		curTime = 0f;
    }

    void OnDestroy()
    {
		// Only the collection references are dropped here; the loaded textures are left as they
		// are.
		faceSpriteCollection = null;
		skillSpriteCollection = null;	
    }
	
	void Start () 
	{
	}
	
	//--------------------------------------------Init------------------------------------------------
	public void Init(int _charID, AS_Element _element1,
		tk2dSpriteCollectionData _faceSpriteCollection, tk2dSpriteCollectionData _skillSpriteCollection)
	{
		charID = _charID;
		element1 = _element1;
		faceSpriteCollection = _faceSpriteCollection;
		skillSpriteCollection = _skillSpriteCollection;

		face.GetComponent<Renderer>().enabled = false;
		skillName.GetComponent<Renderer>().enabled = false;

		faceLoaded = false;
		skillNameLoaded = false;
		StartCoroutine(LoadCharCutInFace(charID));
		StartCoroutine(LoadCharCutInSkillName(charID));
	}

	//--------------------------------------------ShowMove------------------------------------------------
	public void ShowMove()
	{
		face.GetComponent<Renderer>().enabled = true;
		skillName.GetComponent<Renderer>().enabled = false;

		float _totalTime = 2f;
		// A clip rect of (0,0,1,1) shows the whole face sprite.
		face.GetComponent<tk2dClippedSprite>().ClipRect = new Rect(0f,0f,1f,1f);
		totalTime = _totalTime;
		curTime = 0f;

		// The face starts off to the right at x 1100 and ends at x 0, with the same y and z.
		startPos = new Vector3(1100f,493f,-100f);
		endPos = new Vector3(0f,493f,-100f);

		face.transform.localPosition = startPos;

		StartCoroutine(WaitMoving());
	}

	//--------------------------------------------ShortenTime------------------------------------------------
	public void ShortenTime(float timeLeft)
	{
		// This only jumps forward when the remaining slide time is more than timeLeft. For
		// example, with curTime 0.1 and timeLeft 0.05, the remaining 0.2 is larger, so curTime
		// becomes 0.25 and x becomes Lerp(1100, 0, 0.833), which is about 183.
		if (moveTime-curTime > timeLeft)
		{
			curTime = moveTime - timeLeft;
			float xPos = Mathf.Lerp(startPos.x, endPos.x, curTime / moveTime);
			face.transform.localPosition = new Vector3(xPos,endPos.y,endPos.z);
		}
	}
	
	//--------------------------------------------IsLoaded------------------------------------------------
	public bool IsLoaded()
	{
		return (faceLoaded && skillNameLoaded);
	}

	//--------------------------------------------WaitMoving------------------------------------------------
	IEnumerator WaitMoving()
	{
		// The do-while always waits at least one frame, even if both sprites are already loaded,
		// and the face stays at startPos during the wait.
		do {
			yield return null;
		} while(!faceLoaded || !skillNameLoaded);
		
		do {
			yield return null;

			curTime += Time.deltaTime;
			// Mathf.Lerp clamps its fraction to 0..1, so when curTime passes 0.3 on the last frame
			// the face lands exactly on endPos.x. For example, at curTime 0.15 the face is at x
			// 550.
			float xPos = Mathf.Lerp(startPos.x, endPos.x, curTime / moveTime);
			face.transform.localPosition = new Vector3(xPos,endPos.y,endPos.z);
		}while(curTime < moveTime);
		
		// The skill name only becomes visible after the slide has finished.
		skillName.GetComponent<Renderer>().enabled = true;
	}
	
	//--------------------------------------------ChangeEndPos------------------------------------------------
	public void ChangeEndPos()
	{
		if(faceOffsetX != 0)
		{
			// For example, an offset of 50 and a sprite scale of 2 give an end x of -100. The
			// current position is recomputed at once so that a slide in progress continues toward
			// the new end. An offset of 0 keeps the end x of 0 that ShowMove set.
			endPos.x = -1*faceOffsetX * face.GetComponent<tk2dClippedSprite>().scale.x;
			float xPos = Mathf.Lerp(startPos.x, endPos.x, curTime / moveTime);
			face.transform.localPosition = new Vector3(xPos,endPos.y,endPos.z);
		}
	}		
	
	//----------------------LoadCharCutIn----------------------
	IEnumerator LoadCharCutInFace(int charID)
	{
		// The previous texture is cleared and unused assets are unloaded before the new face is
		// loaded.
		tk2dSpriteFromTexture spriteFromTexture = face.GetComponent<tk2dSpriteFromTexture>();
		if(spriteFromTexture != null)
		{
			spriteFromTexture.texture = null;
			Resources.UnloadUnusedAssets();
		}
		
		// When no collection is given, the face comes from an asset-bundle loader component, which
		// is added to the face object if it is missing.
		if(faceSpriteCollection == null)
		{	
			AS_AssetsBundleLoaderClass loader = face.GetComponent<AS_AssetsBundleLoaderClass>();
			if(loader == null)
			{
				face.AddComponent<AS_AssetsBundleLoaderClass>();
				loader = face.GetComponent<AS_AssetsBundleLoaderClass>();
			}
			
			loader.Reset();	
			loader.CharCutInFace(charID, false);
			// The coroutine yields one frame at a time until the loader reports Loaded.
			while(!loader.Loaded)
			{
				yield return null;
			}
			
			// The downloaded texture is copied into the sprite and rebuilt, and only then is the
			// loader reset.
			spriteFromTexture.texture = loader.texture;
			spriteFromTexture.ForceBuild();
			loader.Reset();
		}
		else
		{		
			tk2dClippedSprite SpriteObj = face.GetComponent<tk2dClippedSprite>();
			// With a collection, sprite id 0 of that collection is used for the face.
			SpriteObj.SetSprite(faceSpriteCollection, 0);
		}
		
		// This flag is set on both branches, and IsLoaded and WaitMoving both read it.
		faceLoaded = true;
	}

	//----------------------LoadCharCutInSkillName----------------------
	IEnumerator LoadCharCutInSkillName(int charID)
	{
		// This follows the same steps as the face loader, but for the skill-name object, and the
		// collection branch uses a tk2dSprite.
		tk2dSpriteFromTexture spriteFromTexture = skillName.GetComponent<tk2dSpriteFromTexture>();
		if(spriteFromTexture != null)
		{
			spriteFromTexture.texture = null;
			Resources.UnloadUnusedAssets();
		}
		
		if(skillSpriteCollection == null)
		{	
			AS_AssetsBundleLoaderClass loader = skillName.GetComponent<AS_AssetsBundleLoaderClass>();
			if(loader == null)
			{
				skillName.AddComponent<AS_AssetsBundleLoaderClass>();
				loader = skillName.GetComponent<AS_AssetsBundleLoaderClass>();
			}
			
			loader.Reset();	
			loader.CharCutInSkillName(charID, false);
			while(!loader.Loaded)
			{
				yield return null;
			}
			
			spriteFromTexture.texture = loader.texture;
			spriteFromTexture.ForceBuild();
			loader.Reset();
		}
		else
		{		
			tk2dSprite SpriteObj = skillName.GetComponent<tk2dSprite>();
			SpriteObj.SetSprite(skillSpriteCollection, 0);
		}
		
		skillNameLoaded = true;
	}
}
