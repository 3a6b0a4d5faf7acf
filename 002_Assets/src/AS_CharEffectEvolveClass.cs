/*
 * Plays a character evolution sequence on a UI layer: up to five material icons are laid out in a
 * rune pattern, a magic effect plays, a background light flares while the old portrait fades out,
 * and the new portrait fades in. At the end input is re-enabled and a close button appears. A
 * single static instance is set in Awake and cleared in OnDestroy. ShowEvolveEff builds the layer
 * from a prefab when needed and starts the coroutine. Closing runs the stored callback, restores
 * the top and main button bars and destroys the layer. Portrait textures come from Resources
 * first, with asset bundle loaders polled each frame as the fallback.
 */
using UnityEngine;
using System.Collections;
using TextureLoaderClass = AS_AssetsBundleLoaderClass;

public class AS_CharEffectEvolveClass : MonoBehaviour {
	public GameObject CharEffectEvolveLayer;
	GameObject Magic2;
	/// <summary>
	/// Ball5Anchor are the Icon5/Stuff slots; each Ball5Obj is moved onto its anchor every frame
	/// during the ball phase of coEvolveEff.
	/// </summary>
	GameObject[] Ball5Anchor 	= new GameObject[5];
	GameObject[] Ball5Obj 		= new GameObject[5];
	GameObject Ball5;
	GameObject CharFull;
	GameObject CharFullNew;
	GameObject BGEffect;
	GameObject BGLight;
	tk2dSprite SpriteBGLight;
	GameObject StuffIcon5;
	UIFadeInOut StuffFadeInOut;
	GameObject CloseButton;
	
	public float Step1BlackScreen = 0.25f;
	
	/// <summary>
	/// Replaced on every EvolveEff run and invoked once, from CloseButtonClick.
	/// </summary>
	event System.Action ReturnCallBack;
	
	bool isSkipClick = false;
	public bool isDebug = false;
	/// <summary>
	/// RunePos[n-1] holds the layout for n icons, so row i has i+1 positions.
	/// </summary>
	Vector3[][] RunePos = new Vector3[5][];
	tk2dSpriteCollectionData CollectionData;
	
	void Awake()
	{
		instance = this;
		// Each Find is dereferenced straight away, so a missing child in the prefab throws here.
		Ball5 = CharEffectEvolveLayer.transform.Find ("Ball5").gameObject;
		for(int i=0; i<5; i++){
			Ball5Anchor[i] = CharEffectEvolveLayer.transform.Find("Icon5/Stuff"+i).gameObject;
			Ball5Anchor[i].SetActive(false);
			Ball5Obj[i] = CharEffectEvolveLayer.transform.Find("Ball5/BallObj"+i).gameObject;
		}
		CharFull = CharEffectEvolveLayer.transform.Find ("CharFull").gameObject;
		CharFullNew = CharEffectEvolveLayer.transform.Find ("CharFullEff").gameObject;
		BGEffect = CharEffectEvolveLayer.transform.Find ("bg_firefly").gameObject;
		BGLight = CharEffectEvolveLayer.transform.Find ("Light").gameObject;
		SpriteBGLight = BGLight.GetComponent<tk2dSprite>();
		StuffIcon5 = CharEffectEvolveLayer.transform.Find ("Icon5").gameObject;
		StuffFadeInOut = StuffIcon5.GetComponent<UIFadeInOut>();
		CloseButton = CharEffectEvolveLayer.transform.Find ("CloseButton").gameObject;
		
		for(int i=0;i<5;i++){
			RunePos[i] = new Vector3[i+1];
		}
		// TempX and TempY are the five RunePos rows flattened in order, 1+2+3+4+5 = 15 entries;
		// for example the 3-icon row starts at index 3 and reads (0,300), (300,-150), (-300,-150).
		float[] TempX = new float[]{
			0f,
			-250f, 250f,
			0f, 300f, -300f,
			0f, 350f, 0f, -350f,
			0f, 330f, 200f, -200f, -330f};
		float[] TempY = new float[]{
			350f,
			0f, 0f,
			300f, -150f, -150f,
			350f, 0f, -350f, 0,
			350f, 100f, -270f, -270f, 100f};
		int index = 0;
		for(int i=0;i<5;i++){
			for(int j=0; j<i+1; j++){
				// Set works on the array element itself because indexing a Vector3 array yields a
				// variable, not a copy.
				RunePos[i][j].Set(TempX[index], TempY[index], 0);
				index++;
			}
		}
	}
	
	void Start()
	{
		StartCoroutine(LoadCollectionData());
	}
	
	IEnumerator LoadCollectionData()
	{
		// Loads the localized text sprite collection and polls it each frame until it reports
		// Loaded.
		AS_AssetsBundleCollectionDataClass Loader = AS_AssetsBundleCollectionDataClass.Load(CharEffectEvolveLayer, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		while(!Loader.Loaded)
			yield return null;
		
		CollectionData = Loader.Data;
		// The loader is reset only after its Data has been copied out.
		Loader.Reset();
		// If no collection loaded, the close button keeps whatever sprite the prefab had.
		if(CollectionData != null){
			AS_EditorSetSprite.SetSprite(CloseButton, "ButtonGraphic/Sprite", CollectionData, "YES");
		}
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	#region STATIC
	public static AS_CharEffectEvolveClass instance;
	/// <summary>
	/// The instantiated root is parented under the main UI camera's middle anchor, given the
	/// prefab's own local position, and left inactive.
	/// </summary>
	public static void CreateUI(){
		if(instance == null){
			GameObject tempPrefab = Resources.Load("UIPrefabs/CharEffectEvolveLayer", typeof(GameObject)) as GameObject;
			GameObject prefab = (GameObject)Instantiate(tempPrefab);
			prefab.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			prefab.transform.localPosition = tempPrefab.transform.localPosition;
			prefab.SetActive(false);
		}
	}
	
	/// <summary>
	/// Only the layer object is destroyed, and the static reference is cleared at once rather than
	/// waiting for OnDestroy.
	/// </summary>
	public static void DestroyUI(){
		if(instance != null){
			Destroy(instance.CharEffectEvolveLayer);
			instance = null;
		}
	}
	#endregion
	
	public void SkipButtonDown() {
		isSkipClick = true;
	}
	
	public void SkipButtonUp() {
		isSkipClick = false;
	}
	
	/// <summary>
	/// The callback runs before the layer is hidden and destroyed. Resources.UnloadUnusedAssets
	/// then frees textures that no longer have a reference after the layer is gone.
	/// </summary>
	void CloseButtonClick()
	{
		if(ReturnCallBack != null)
			ReturnCallBack();		
		
		CharEffectEvolveLayer.SetActive(false);
		
		if(AS_TopBarClass.instance != null){
			AS_TopBarClass.instance.Show();
		}
		
		if(AS_MainButtonBarClass.instance!=null){
			AS_MainButtonBarClass.instance.gameObject.SetActive(true);
		}
		
		DestroyUI();
		
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// If instance is still null after CreateUI, nothing plays and the callback is never invoked.
	/// </summary>
	public static void ShowEvolveEff(int charId, int[] stuffId, int newCharId, System.Action callBack){
		if(instance == null){
			CreateUI();
		}
		if(instance != null){
			instance.EvolveEff(charId, stuffId, newCharId, callBack);
		}
	}
	
	public void EvolveEff(int charId, int[] stuffId, int newCharId, System.Action callBack){
		CharEffectEvolveLayer.SetActive(true);
		StartCoroutine(coEvolveEff(charId, stuffId, newCharId, callBack));
	}
	
	
	/// <summary>
	/// UI input stays disabled from the start of this coroutine until its last step. The top and
	/// main bars hidden here are restored only by CloseButtonClick.
	/// </summary>
	IEnumerator coEvolveEff(int charId, int[] stuffId, int newCharId, System.Action callBack){
		
		if(AS_TopBarClass.instance != null){
			AS_TopBarClass.instance.gameObject.SetActive(false);
		}
		if(AS_MainButtonBarClass.instance != null){
			AS_MainButtonBarClass.instance.gameObject.SetActive(false);
		}
		
		if(tk2dUIManager.Instance != null){
			tk2dUIManager.Instance.InputEnabled = false;
		}
		
		CloseButton.SetActive(false);
		
		ReturnCallBack = callBack;
		
		// Parented under the layer, so it is destroyed together with it.
		Magic2 = (GameObject)Instantiate(Resources.Load("Prefabs/Magic2Prefab"));
		Magic2.transform.parent = CharEffectEvolveLayer.transform;
		Animation ani = Magic2.transform.Find("Gacha_Effect01_Prefab").GetComponent<Animation>();
		// Kept hidden until Play has been called, then activated one frame later.
		ani.gameObject.SetActive(false);
		
		//Show Stuff
		int stuffCount = 0;
		// Slots past the end of stuffId or with an id of zero or less are hidden through
		// LoadStuffIcon(i, 0). A null stuffId throws here.
		for(int i=0; i<5; i++){
			if(i < stuffId.Length && stuffId[i] > 0){
				stuffCount++;
				StartCoroutine(LoadStuffIcon(i, stuffId[i]));
			}
			else{
				StartCoroutine(LoadStuffIcon(i, 0));
			}
		}
		
		int slot = 0;
		for (int i=0; i<5; i++){
			if(i < stuffId.Length && stuffId[i] > 0){
				// Visible slots take the positions of row stuffCount-1 in order. For example,
				// stuffId {0,12,0,7} gives stuffCount 2, so slot 1 gets (-250,0) and slot 3 gets
				// (250,0). With no valid ids this line never runs, so row -1 is never read.
				StuffIcon5.transform.Find("Stuff"+i).localPosition = RunePos[stuffCount-1][slot++];
			}
		}

		//Show Charface
		yield return StartCoroutine(LoadCharFull(charId, newCharId));
		
		//Show Magic2
		ani.Play ("Gacha_E_Magic");
		yield return null;
		ani.gameObject.SetActive(true);
		
		UIFadeInOut Magic2FadeInOut = Magic2.GetComponent<UIFadeInOut>();
		Magic2FadeInOut.ScaleEffect(0.01f, 1.1f, 1f, false);
		
		//Show Stuff5
		StuffIcon5.SetActive(true);
		
		yield return new WaitForSeconds(1f);
		
		//Show Ball5
		Ball5.SetActive(true);
		
		// The sound component is reused if present and added only once.
		AS_AssetsBundleSoundClass sound = this.gameObject.GetComponent<AS_AssetsBundleSoundClass>();
		if(sound == null){
			sound = this.gameObject.AddComponent<AS_AssetsBundleSoundClass>();
		}
		sound.Reset();
		sound.Load("light");
		AudioClip soundClip = sound.voiceClip;
		if(soundClip != null){
			GetComponent<AudioSource>().PlayOneShot(soundClip, AS_GlobalData.Instance.sfxVolume);
		}
		// Moves each ball one unit along z from its anchor.
		Vector3 offset = new Vector3(0f,0f,-1f);
		
		for(int i=0; i<5; i++){
			Ball5Obj[i].transform.position = Ball5Anchor[i].transform.position + offset;
			if(i < stuffId.Length && stuffId[i] > 0){
				Ball5Obj[i].SetActive(true);
			}
		}
		// Keeps the balls on their anchors and mirrors each anchor's active state. The loop ends
		// only when something else has shrunk Icon5's x scale to zero or below.
		do {
			yield return null;
			
			for(int i=0; i<5; i++){
				Ball5Obj[i].transform.position = Ball5Anchor[i].transform.position + offset;
				if(i < stuffId.Length && stuffId[i] > 0){
					Ball5Obj[i].SetActive( (bool)Ball5Anchor[i].activeSelf );
				}
			}
			
			if(StuffIcon5.transform.localScale.x <= 0)
				break;
		
		} while(true);
		
		//Show BGEffect
		yield return new WaitForSeconds(0.1f);
		BGEffect.SetActive(true);
		
		//Show CharFull
		MeshRenderer MeshCharFull = CharFull.transform.Find("CharFull").GetComponent<MeshRenderer>();
		MeshRenderer MeshCharFullEff = CharFullNew.transform.Find("CharFullEff").GetComponent<MeshRenderer>();
		
		// The old portrait darkens from white to black over 0.5 s.
		UIEffectColor Eff = MeshCharFull.GetComponent<UIEffectColor>();
		Eff.ColorStart = new Color(1, 1, 1, 1);
		Eff.ColorEnd = new Color(0, 0, 0, 1);
		Eff.LifeTime = 0.5f;
		Eff.ReStart();
		
		// Only the alpha channels of the light's start and end colours change, so it fades in with
		// its existing tint.
		Eff = BGLight.GetComponent<UIEffectColor>();
		Eff.ColorStart.a = 0f;
		Eff.ColorEnd.a = 1f;
		Eff.LifeTime = 0.5f;
		Eff.ReStart();
		

		//Chartface Fade out
		do{
			Vector3 v = BGLight.transform.localScale;
			v.x += Time.deltaTime *10;
			v.y = v.x;
			BGLight.transform.localScale = v;
			yield return null;
		}while(BGLight.transform.localScale.x < 4f);

		yield return new WaitForSeconds(0.5f);
		
		// The darkened old portrait then fades from black to transparent.
		Eff = MeshCharFull.GetComponent<UIEffectColor>();
		Eff.ColorStart = new Color(0, 0, 0, 1);
		Eff.ColorEnd = new Color(0, 0, 0, 0);
		Eff.LifeTime = 0.5f;
		Eff.ReStart();
		
		CharFullNew.GetComponent<UIFadeInOut>().ScaleEffect(0.9f, 1.05f, 4f, false);
		//Chartface Effect In
		Eff = MeshCharFullEff.GetComponent<UIEffectColor>();
		Eff.ColorStart = new Color(0, 0, 0, 0);
		Eff.ColorEnd = new Color(1, 1, 1, 1);
		Eff.LifeTime = 0.5f;
		Eff.ReStart();
		
		// Waits until the new portrait's fade reports IsEnd.
		do{
			yield return null;
		}while(!Eff.IsEnd());

		yield return new WaitForSeconds(0.5f);
		
		Eff = BGLight.GetComponent<UIEffectColor>();
		Eff.ColorStart.a = 1f;
		Eff.ColorEnd.a = 0.7f;
		Eff.LifeTime = 0.5f;
		Eff.ReStart();
		
		// Shrinks at 10 units per second, clamped at 1. The clamp is what makes the exit
		// condition, scale greater than 1, become false.
		do{
			Vector3 v = BGLight.transform.localScale;
			v.x -= Time.deltaTime *10;
			if(v.x < 1)
				v.x =1;
			v.y = v.x;
			BGLight.transform.localScale = v;
			yield return null;
		}while(BGLight.transform.localScale.x > 1);
		
		
		sound = this.gameObject.GetComponent<AS_AssetsBundleSoundClass>();
		if(sound == null){
			sound = this.gameObject.AddComponent<AS_AssetsBundleSoundClass>();
		}
		sound.Reset();
		sound.Load("Evolve");
		soundClip = sound.voiceClip;
		if(soundClip != null){
			GetComponent<AudioSource>().PlayOneShot(soundClip, AS_GlobalData.Instance.sfxVolume);
		}
		// Short pause after the evolve sound, before input and the close button come back.
		yield return new WaitForSeconds(0.3f);
		
		
		if(tk2dUIManager.Instance != null){
			tk2dUIManager.Instance.InputEnabled = true;
		}
		
		CloseButton.SetActive(true);
	}
	
	/// <summary>
	/// Loads both portraits. For an id of 7 the Resources path is CharFull/Mon_0007_n. If that
	/// yields no texture, an asset bundle loader on this object is polled each frame. Each quad is
	/// scaled to the texture's pixel size and raised by half its height. The parent's y is chosen
	/// by texture height: 256 or less gives -190, exactly 512 gives -290, and anything else gives
	/// -390.
	/// </summary>
	IEnumerator LoadCharFull(int charID, int newCharId){
		MeshRenderer MeshCharFull = CharFull.transform.Find("CharFull").GetComponent<MeshRenderer>();
		
		MeshCharFull.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		MeshCharFull.material.mainTexture = (Texture)Resources.Load("CharFull/Mon_" + string.Format("{0:D4}", charID) + "_n", typeof(Texture));
		
		// Falls back to the bundle loader, which is reset before and after use so both portraits
		// can share it.
		if(MeshCharFull.material.mainTexture == null){
			TextureLoaderClass load = this.gameObject.GetComponent<TextureLoaderClass>();
			if(load == null){
				load = this.gameObject.AddComponent<TextureLoaderClass>();
			}
			load.Reset();
			load.CharFull(charID, false);
			while(!load.Loaded){
				yield return null;
			}
			MeshCharFull.material.mainTexture = load.texture;
			load.Reset();
		}

		if(MeshCharFull.material.mainTexture != null){
			CharFull.SetActive(true);
			MeshCharFull.GetComponent<Renderer>().enabled = true;
			CharFull.transform.localPosition = new Vector3(0, -390, 100);
			MeshCharFull.transform.localPosition = new Vector3(0, ((float)MeshCharFull.material.mainTexture.height)*0.5f, 0);
			MeshCharFull.transform.localScale = new Vector3(MeshCharFull.material.mainTexture.width, MeshCharFull.material.mainTexture.height, 1);
		}
		else{
			// Without a texture the renderer is switched off, and the later height-based
			// positioning is skipped.
			MeshCharFull.GetComponent<Renderer>().enabled = false;
		}
		MeshCharFull.GetComponent<Renderer>().material.color = new Color(1,1,1,1);
			
		if(MeshCharFull.material.mainTexture != null){
			if((float)MeshCharFull.material.mainTexture.height <= 256){
				CharFull.transform.localPosition = new Vector3(0, -190, 100);
			}
			else if((float)MeshCharFull.material.mainTexture.height == 512){
				CharFull.transform.localPosition = new Vector3(0, -290, 100);
			}
			else{
				CharFull.transform.localPosition = new Vector3(0, -390, 100);
			}
		}
		// The old portrait fades in from transparent over 0.75 s while coEvolveEff waits on this
		// coroutine.
		UIEffectColor Eff = MeshCharFull.GetComponent<UIEffectColor>();
		Eff.ColorStart = new Color(1, 1, 1, 0);
		Eff.ColorEnd = new Color(1, 1, 1, 1);
		Eff.LifeTime = 0.75f;
		Eff.ReStart();
		
		MeshRenderer MeshCharFullEff = CharFullNew.transform.Find("CharFullEff").GetComponent<MeshRenderer>();
		MeshCharFullEff.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		MeshCharFullEff.material.mainTexture = (Texture)Resources.Load("CharFull/Mon_" + string.Format("{0:D4}", newCharId) + "_n", typeof(Texture));

		if(MeshCharFullEff.material.mainTexture == null){
			TextureLoaderClass load = this.gameObject.GetComponent<TextureLoaderClass>();
			if(load == null){
				load = this.gameObject.AddComponent<TextureLoaderClass>();
			}
			load.Reset();
			load.CharFull(newCharId, false);
			while(!load.Loaded){
				yield return null;
			}
			MeshCharFullEff.material.mainTexture = load.texture;
			load.Reset();
		}
		
		if(MeshCharFullEff.material.mainTexture != null){
			CharFullNew.SetActive(true);
			MeshCharFullEff.GetComponent<Renderer>().enabled = true;
			// The new portrait sits at z 95, while the old one is at z 100.
			CharFullNew.transform.localPosition = new Vector3(0, -390, 95);
			MeshCharFullEff.transform.localPosition = new Vector3(0, ((float)MeshCharFullEff.material.mainTexture.height)*0.5f, 0);
			MeshCharFullEff.transform.localScale = new Vector3(MeshCharFullEff.material.mainTexture.width, MeshCharFullEff.material.mainTexture.height, 1);
		}
		else{
			MeshCharFullEff.GetComponent<Renderer>().enabled = false;
		}
		// Starts fully transparent black so it stays invisible until coEvolveEff fades it in.
		MeshCharFullEff.GetComponent<Renderer>().material.color = new Color(0,0,0,0);
		
		CharFullNew.transform.localScale = new Vector3(1f, 1f, 1f);
		if(MeshCharFullEff.material.mainTexture != null){
			if((float)MeshCharFullEff.material.mainTexture.height <= 256){
				CharFullNew.transform.localPosition = new Vector3(0, -190, 95);
			}
			else if((float)MeshCharFullEff.material.mainTexture.height == 512){
				CharFullNew.transform.localPosition = new Vector3(0, -290, 95);
			}
			else{
				CharFullNew.transform.localPosition = new Vector3(0, -390, 95);
			}
		}
	}
	
	/// <summary>
	/// An id of 0 hides the slot and ends at once. Otherwise the element sprite is set from the
	/// character table, and the icon texture is polled from the asset bundle manager.
	/// </summary>
	IEnumerator LoadStuffIcon(int index, int charID){
		Transform tf = StuffIcon5.transform.Find("Stuff"+index);

		if(charID == 0){
			tf.gameObject.SetActive(false);
			yield break;
		}
		
		tf.gameObject.SetActive(true);
		
		MeshRenderer mr = tf.Find("Icon/Char").GetComponent<MeshRenderer>();
		mr.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
		
		AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine(charID);
		tf.Find("Icon/Element").GetComponent<tk2dSprite>().SetSprite( AS_Define.ParseElement(def.element1, def.spCard) );
		
		AssetsBundleObj ab = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID, false);
		while(!ab.Loaded){yield return null;}		
		
		mr.material.mainTexture = ab.texture;
		
		mr.transform.localScale = new Vector3(192f, 192f, 1f);
		// The icon is drawn at 192 by 192 units and rendered only if the bundle returned a
		// texture.
		mr.GetComponent<Renderer>().enabled = (bool)(ab.texture != null);
	}
}
