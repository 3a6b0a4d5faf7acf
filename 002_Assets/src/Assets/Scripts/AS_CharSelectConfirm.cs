/*
 * Controls a confirm bar for character selection that slides between two Y positions and runs a
 * callback when confirmed. Awake finds child objects by fixed names, and Start loads localized
 * sprite collections for the labels. Show gives the plain confirm layout, and ShowSell gives the
 * sell layout with money and exchange points. SetSelect records the selected count, and
 * ButtonClick calls the callback only when that count is non-zero. A rate-up banner shows one
 * element icon, or, when every element is boosted, cycles the icons in Update every 0.6 s.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_CharSelectConfirm : MonoBehaviour {

	public GameObject CharSelectConfirmLayer;

	private UIFadeInOut ConfirmFadeInOut;
	private TextMesh TextMeshMsg;
	/// <summary>
	/// Set by the latest Show or ShowSell; each call replaces the previous callback.
	/// </summary>
	private System.Action ReturnCallBack;

	private GameObject Text2;
	private tk2dTextMesh TextMeshSelect;
	private GameObject OkButton;

	private GameObject SellLayer;
	private tk2dTextMesh TextMeshMoney;
	private tk2dTextMesh TextMeshExchangePoint;

	private GameObject ExpLayer;
	private tk2dTextMesh TextMeshExp;

	private GameObject rateUpInfoLayer;
	private tk2dSprite rateUpElementIconLeft;
	private tk2dSprite rateUpElementIconRight;
	/// <summary>
	/// State for cycling element icons. ShowRateUpInfoForAll shows index 0 first, and Update's
	/// later steps wrap back to 1, not 0.
	/// </summary>
	private bool isElemIconAnimating = false;
	private const float elemIconDisplayPeriod = 0.6f;
	private float elemIconTimeShown = 0f;
	private int elemIconAnimIdx = 1;

	/// <summary>
	/// The selected count from SetSelect; zero blocks ButtonClick.
	/// </summary>
	private int Count = 0;

	/// <summary>
	/// Slide endpoints, 0 hidden and 170 shown by default; SetPosition changes them and Show reads
	/// them.
	/// </summary>
	private float hidePosY = 0;
	private float showPosY = 170;

	tk2dSpriteCollectionData CollectionData = null;

	// Use this for initialization
	void Awake () {
		// The fade component sits on the confirm layer's parent.
		ConfirmFadeInOut = CharSelectConfirmLayer.transform.parent.GetComponent<UIFadeInOut>();

		Text2 = CharSelectConfirmLayer.transform.Find("Text2").gameObject;
		TextMeshSelect = CharSelectConfirmLayer.transform.Find("Count").GetComponent<tk2dTextMesh>();
		OkButton = CharSelectConfirmLayer.transform.Find("OkButton").gameObject;

		SellLayer = CharSelectConfirmLayer.transform.Find("Sell").gameObject;
		TextMeshMoney = SellLayer.transform.Find("Money").GetComponent<tk2dTextMesh>();
		TextMeshExchangePoint = SellLayer.transform.Find("ExchangePoint").GetComponent<tk2dTextMesh>();
		// Exchange elements are hidden when gift exchange is off; this is checked only once, in
		// Awake.
		SellLayer.transform.Find("ExchangeBG").gameObject.SetActive (AS_GlobalData.Instance.giftExchangeEnabled);
		SellLayer.transform.Find("ExchangePoint").gameObject.SetActive (AS_GlobalData.Instance.giftExchangeEnabled);
		SellLayer.transform.Find("ExchangeIcon").gameObject.SetActive (AS_GlobalData.Instance.giftExchangeEnabled);
		
		ExpLayer = CharSelectConfirmLayer.transform.Find("Exp").gameObject;
		TextMeshExp = ExpLayer.transform.Find("Exp").GetComponent<tk2dTextMesh>();

		rateUpInfoLayer = transform.Find("RateUpInfo").gameObject;
		rateUpElementIconLeft = rateUpInfoLayer.transform.Find("ElementIcon_L").GetComponent<tk2dSprite>();
		rateUpElementIconRight = rateUpInfoLayer.transform.Find("ElementIcon_R").GetComponent<tk2dSprite>();
		TextMesh _rateUpInfoText = rateUpInfoLayer.transform.Find("Info").GetComponent<TextMesh>();
		_rateUpInfoText.text = ST.sys(350);
		// The banner stays hidden until ShowUpgradeRateUpInfo is called.
		HideRateUpInfo();
	}
	
	// Use this for initialization
	void Start () {
		StartCoroutine (LoadCollectionData());
	}
	IEnumerator LoadCollectionData()
	{
		// Loads the localized selection sprites; if the data is null the labels keep their current
		// sprites.
		AS_AssetsBundleCollectionDataClass loader = AS_AssetsBundleCollectionDataClass.Load (this.gameObject, AS_Define.GetLocalizationPath() + "/UI/CharSelectTextSpriteCollection");

		while (loader.Loaded == false)
			yield return null;

		CollectionData = loader.Data;
		loader.Reset ();
	
		if (CollectionData != null) {
			AS_EditorSetSprite.SetSprite(SellLayer, "SellButton/ButtonGraphic/Text", CollectionData, "bu_Sell");
			AS_EditorSetSprite.SetSprite(SellLayer, "Text", CollectionData, "bu_Total");

			Text2.GetComponent<tk2dSprite>().SetSprite(CollectionData, "bu_Amount2");
			AS_EditorSetSprite.SetSprite(this.gameObject, "CountBox/Text", CollectionData, "Box_Space");
		}

		// The common collection supplies the YES label on the OK button.
		loader = AS_AssetsBundleCollectionDataClass.Load (this.gameObject, AS_Define.GetLocalizationPath() + "/UI/CommonTextSpriteCollection", true);
		
		while (loader.Loaded == false)
			yield return null;
		if (loader.Data != null) {
			AS_EditorSetSprite.SetSprite(CharSelectConfirmLayer, "OkButton/ButtonGraphic/Text", loader.Data, "YES");
		}
		loader.Reset ();
	}


	// Update is called once per frame
	void Update () {
		if (isElemIconAnimating == true) {
			elemIconTimeShown += Time.deltaTime;
			if (elemIconTimeShown >= elemIconDisplayPeriod) {
				elemIconTimeShown = 0f;
				// Advances the index and wraps to 1 at the end of ElementSpriteName; with 6 names,
				// 5 goes to 1.
				elemIconAnimIdx = (elemIconAnimIdx + 1) < AS_Define.ElementSpriteName.Length ? (elemIconAnimIdx + 1) : 1;
				ShowRateUpInfoForSingleElement(elemIconAnimIdx);
			}
		}
	}
	public void SetPosition(float hidePositionY, float showPositionY)
	{
		hidePosY = hidePositionY;
		showPosY = showPositionY;
	}
	public void Show(System.Action CallBack)
	{
		ReturnCallBack = CallBack;
		CharSelectConfirmLayer.SetActive(true);
		// Slides in from hidePosY to showPosY.
		ConfirmFadeInOut.MoveEffectV(hidePosY, showPosY, 2500);
		Text2.SetActive(true);
		OkButton.SetActive(true);
		SellLayer.SetActive(false);
		ExpLayer.SetActive(false);
	}
	public void ShowSell(System.Action CallBack)
	{
		ReturnCallBack = CallBack;
		CharSelectConfirmLayer.SetActive(true);
		ConfirmFadeInOut.MoveEffectV(hidePosY, showPosY, 2500);
		Text2.SetActive(true);
		// The sell layout hides OkButton; SellLayer carries its own sell button.
		OkButton.SetActive(false);
		SellLayer.SetActive(true);
		ExpLayer.SetActive(false);
	}
	public void ShowUpgradeRateUpInfo()
	{
		// Clears the banner first, so any state other than AllElement or SingleElement leaves it
		// hidden.
		HideRateUpInfo();

		if (AS_GlobalData.Instance.charUpgradeBonus == AS_GlobalData.CharUpgradeBonusState.AllElement)
			ShowRateUpInfoForAll();
		else if (AS_GlobalData.Instance.charUpgradeBonus == AS_GlobalData.CharUpgradeBonusState.SingleElement)
			ShowRateUpInfoForSingleElement(AS_GlobalData.Instance.rateUpElement);
	}
	public void HideRateUpInfo()
	{
		isElemIconAnimating = false;
		rateUpInfoLayer.SetActive(false);
	}
	void ShowRateUpInfoForAll()
	{
		isElemIconAnimating = true;
		elemIconTimeShown = 0f;
		elemIconAnimIdx = 0;
		ShowRateUpInfoForSingleElement(elemIconAnimIdx);
	}
	void ShowRateUpInfoForSingleElement(int rateUpElement)
	{
		rateUpInfoLayer.SetActive(true);
		rateUpElementIconLeft.gameObject.SetActive(true);
		rateUpElementIconRight.gameObject.SetActive(true);
		// rateUpElement indexes ElementSpriteName directly, so it must be within that array's
		// range.
		rateUpElementIconLeft.SetSprite(AS_Define.ElementSpriteName[rateUpElement]);
		rateUpElementIconRight.SetSprite(AS_Define.ElementSpriteName[rateUpElement]);
	}
	public void Hide()
	{
		// Slides out only if the layer is active; the layer itself stays active, unlike with
		// HideImmid.
		if (CharSelectConfirmLayer.activeSelf)
			ConfirmFadeInOut.MoveEffectV(showPosY, hidePosY, 2500);
	}
	public void HideImmid()
	{
		CharSelectConfirmLayer.SetActive(false);
	}
	public void SetSelect(int select, int max)
	{
		TextMeshSelect.text = select + " / " + max;
		Count = select;
	}
	public void SetExp(int exp)
	{
		// Setting experience also makes the experience layer visible.
		ExpLayer.SetActive(true);
		TextMeshExp.text = exp.ToString();
	}
	public void SetMoney(int Money)
	{
		TextMeshMoney.text = Money.ToString();
	}
	public void SetExchangePoint(int Point)
	{
		TextMeshExchangePoint.text = Point.ToString();
	}
	public void ButtonClick()
	{
		// Zero selected does nothing, even when a callback is set.
		if (Count == 0)
			return;
		
		if (ReturnCallBack != null)
			ReturnCallBack();
	}
}
