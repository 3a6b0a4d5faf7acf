/*
 * Shows a pop-up grid of the characters listed for one airship skill. CreateUI clones the layer
 * prefab under the main UI anchor and leaves it inactive. Callers then use the static instance,
 * which is set in Awake and cleared in OnDestroy. Show plays the scale-in effect and starts
 * coShow, which waits for that effect to end, clones DummyObject once per character ID and starts
 * WaitLoadIcon for each icon. The close button destroys the whole layer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_AirshipSkillCaptainListClass : MonoBehaviour
{
	public tk2dUIScrollableArea ScrollableArea;

	public GameObject DummyObject;

	public static AS_AirshipSkillCaptainListClass instance;

	private void Awake()
	{
		AS_AirshipSkillCaptainListClass.instance = this;
	}

	private void Start()
	{
		base.StartCoroutine(this.LoadCollectionData());
	}

	private IEnumerator LoadCollectionData()
	{
		// Polls the bundle loader once a frame until it reports Loaded, takes its data, then
		// resets it; if no collection came back, the close button keeps its prefab sprite.
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load(base.gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		while (!loader.Loaded)
		{
			yield return null;
		}
		tk2dSpriteCollectionData CollectionData = loader.Data;
		loader.Reset();
		if (CollectionData != null)
		{
			AS_EditorSetSprite.SetSprite(base.gameObject, "CloseButton/ButtonGraphic/Text", CollectionData, "YES");
		}
		yield break;
	}

	private void OnDestroy()
	{
		AS_AirshipSkillCaptainListClass.instance = null;
	}

	public static void CreateUI()
	{
		// Only one layer may exist at a time; when instance is already set, nothing new is
		// created.
		if (AS_AirshipSkillCaptainListClass.instance == null)
		{
			GameObject gameObject = Resources.Load("UIPrefabs/AirshipSkillCaptainListLayer", typeof(GameObject)) as GameObject;
			GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject) as GameObject;
			gameObject2.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			gameObject2.transform.localPosition = gameObject.transform.localPosition;
			// Left inactive, so Start and its sprite load run only once Show activates the object.
			gameObject2.SetActive(false);
		}
	}

	public static void DestroyUI()
	{
		if (AS_AirshipSkillCaptainListClass.instance != null)
		{
			UnityEngine.Object.Destroy(AS_AirshipSkillCaptainListClass.instance.gameObject);
			AS_AirshipSkillCaptainListClass.instance = null;
		}
	}

	public void Show(int skillID)
	{
		base.gameObject.SetActive(true);
		base.gameObject.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		AS_AirShipSkillDefine data = AS_AirShipSkillTable.Instance().Find(skillID);
		base.StartCoroutine(this.coShow(data));
	}

	private IEnumerator coShow(AS_AirShipSkillDefine skillData)
	{
		UIFadeInOut fade = base.gameObject.GetComponent<UIFadeInOut>();
		// Cells are built only after the scale effect has finished.
		while (!fade.IsScaleEnd())
		{
			yield return null;
		}
		int count = 0;
		using (List<int>.Enumerator enumerator = skillData.charList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				int charID = enumerator.Current;
				AS_CharacterDefine charDefine = AS_CharacterTable.Instance.GetCharDefine(charID);
				GameObject go = UnityEngine.Object.Instantiate(this.DummyObject) as GameObject;
				go.transform.parent = this.DummyObject.transform.parent;
				go.transform.localScale = this.DummyObject.transform.localScale;
				// Five cells per row, 0.17 apart: the eighth character (count 7) lands in column
				// 2, row 1, at offset (0.34, -0.17).
				go.transform.localPosition = this.DummyObject.transform.localPosition + new Vector3(0.17f * (float)(count % 5), -0.17f * (float)(count / 5), 0f);
				go.SetActive(true);
				go.transform.Find("Icon").GetComponent<AS_EvolveInfoButtonClass>().charID = charDefine.ID;
				tk2dSprite elementSprite = go.transform.Find("Icon/ButtonGraphic/Element").GetComponent<tk2dSprite>();
				elementSprite.SetSprite(AS_Define.ParseElement(charDefine.element1, charDefine.spCard));
				MeshRenderer icon = go.transform.Find("Icon/ButtonGraphic/Icon").GetComponent<MeshRenderer>();
				base.StartCoroutine(this.WaitLoadIcon(icon, charDefine.ID));
				// Characters that the global data does not find are drawn gray, and found ones are
				// drawn white.
				if (AS_GlobalData.Instance.FindCharByID(charDefine.ID) == null)
				{
					elementSprite.color = Color.gray;
					icon.GetComponent<Renderer>().material.color = Color.gray;
				}
				else
				{
					elementSprite.color = Color.white;
					icon.GetComponent<Renderer>().material.color = Color.white;
				}
				count++;
			}
		}
		// Height is 0.17 per row, with rows counted as count/5+1, plus 0.05: 7 characters give
		// 0.34+0.05 = 0.39, and no characters give 0.1.
		this.ScrollableArea.ContentLength = ((count <= 0) ? 0.05f : Mathf.Abs(-0.17f * (float)(count / 5 + 1))) + 0.05f;
		yield break;
	}

	private IEnumerator WaitLoadIcon(MeshRenderer mesh, int charID)
	{
		// The shader is set before the load starts, so the icon material is already set up when
		// the texture arrives.
		mesh.GetComponent<Renderer>().material.shader = Shader.Find("Unlit Texture Alpha Blended");
		AssetsBundleObj abObj = AS_AssetsBundleManageClass.instance.LoadIconResolvingAlias(charID, false);
		while (!abObj.Loaded)
		{
			yield return null;
		}
		mesh.material.mainTexture = abObj.texture;
		// The icon stays hidden if the bundle returned no texture.
		mesh.GetComponent<Renderer>().enabled = (abObj.texture != null);
		yield break;
	}

	public void CloseButton()
	{
		AS_AirshipSkillCaptainListClass.DestroyUI();
	}
}
