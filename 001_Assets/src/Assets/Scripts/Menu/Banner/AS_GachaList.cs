/*
 * Keeps the server's gacha entries in one component that survives scene loads. Instance finds or
 * creates that component, Awake removes any duplicate and creates infoList, Reset empties the list
 * before each reload, and Find looks entries up by type, falling back to a shared empty entry.
 */
using UnityEngine;
using System.Collections.Generic;

// ガチャ情報 //
public class AS_GachaInfo {

	// == サーバから読み込んだ情報 ==
	public int type;		//	ガチャ種別
	public int ID;			//	DLや最新ガチャなどのID
	public string name;		//	ガチャ名
	public string info;		//	ガチャ説明テキスト
	public string buttonIcon;	//	ボタンIcon
	public string buttonInfo;	//	ボタン情報テキスト
	public string startTime;		//stringで開始日時
	public string endTime;		//stringで終了日時
	public AS_BannerDefine bannerCommand;		//	バナーボタンの処理類
	public List<string>	bannerList = new List<string>();	//	バナー素材のリスト
	public bool useTicket = false;
	public bool useFriendPoint = false;
	public int exTicketID = 0;
	public int exTicketCount = 0;
	public bool exTicketCheck = false;
	public int friendPointCount = 0;
	public bool is9Plus1 = false;
	public List<int> ultraCharList = new List<int>();
	public int selectableGiftGachaNeed = 0;
	public List<int> selectableGiftCharList = new List<int>();
	public int selectableGiftMax = 0;
	public int selectableGiftGachaCount = 0;
	public int selectableGiftGet = 0;
	public int selectableGiftReceived = 0;
}

// ガチャ情報を記憶するリスト //
public class AS_GachaList : MonoBehaviour {

	// ====== シングルトン対策 ================
	private static AS_GachaList instance;
	public static AS_GachaList Instance {
		get {
			if (instance == null) {
				// The scene is searched only when no instance is cached, and a new GameObject is
				// made only if that search finds none.
				instance = (AS_GachaList)FindObjectOfType(typeof(AS_GachaList));
				if (instance == null) {
					GameObject manager = new GameObject();
					manager.name = "GachaList";
					instance = (AS_GachaList)manager.AddComponent(typeof(AS_GachaList));
				}
			}
			return instance;
		}
	}
	
	void Awake() {
		// A later copy, such as one in a newly loaded scene, destroys its own GameObject and
		// leaves the existing instance in place.
		if ((instance != null) && (instance != this)) {
			Destroy(gameObject);	
			return;
		}
		DontDestroyOnLoad(gameObject);
		instance = this;
		Init();
	}
	
	public List<AS_GachaInfo> infoList;

	void Start() {
		// Start runs once before the first frame update, so any entries added between Awake and
		// then are cleared.
		Reset();
	}

	void Init () {
		infoList = new List<AS_GachaInfo>();
	}

	public void Reset() {
		infoList.Clear();
	}

	private AS_GachaInfo dummyInfo = new AS_GachaInfo();

	// gachaType をもつ情報を検索する 見つからない場合は空の情報を返す //
	public AS_GachaInfo Find(int gachaType) {
		// Returns the first entry whose type matches, so with types [1,3,3] Find(3) gives the
		// first type-3 entry.
		foreach (AS_GachaInfo itr in infoList) {
			if (gachaType == itr.type) {
				return itr;
			}
		}

		// Every miss returns the same dummy object, so a caller that writes to it changes what
		// later misses return.
		return dummyInfo;
	}
	
}
