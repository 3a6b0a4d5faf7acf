/*
 * Keeps a list of body-effect records alongside a small array of effect file names. Lookup returns
 * the first record whose mode matches, and export turns every record into JSON through the table
 * singleton.
 */
using System.Collections.Generic;

using Boomlagoon.JSON;
// 資料列表
public class AS_BattleBodyEffectList 
{
	// 要讀取的本體特效實際檔
    public string[] effectFile = { "Effect01Prefab" , "" , ""};
	// 填入當前檔名
	// i:檔案的編號
	// file:讀取的檔檔名
	public void SetEffectFile(int i,string file){
		// The index must be 0, 1 or 2, because the array always starts with three entries.
		effectFile[i] = file;
	}
	// 取出當前使用的檔名
	// i:檔案的編號
	public string GetEffectFile(int i){
		return effectFile[i];
	}
	
	
	public int id = 0;
    public List<AS_BattleBodyEffect> dataList;
	// 建構子
	public AS_BattleBodyEffectList()
	{
        dataList = new List<AS_BattleBodyEffect>();
	}	
	// 清除資料
	public void Reset()
	{
		dataList.Clear();
	}
	
	// 取得資料
	public AS_BattleBodyEffect GetData(int modeID)
	{
		if(dataList.Count == 0)
			return null;
		
		// find data
		foreach(AS_BattleBodyEffect data in dataList){
			// If several records share a mode, the earliest in the list is returned, and null
			// comes back when none match.
			if(data.mode == modeID)
				return data;			
		}
		
		return null;
	}
	// 輸出
    public JSONArray BuildJSONObject()
    {
        JSONArray jsonBuilder = new JSONArray();

        foreach (AS_BattleBodyEffect data in dataList)
        {        
            // Each record's serialization is done by the table's builder, so the array keeps the
            // list order.
            JSONObject bData = AS_BattleBodyEffectTable.Instance.BuildBodyEffectJSONObject(data);
            jsonBuilder.Add(bData);
        }
     
        return jsonBuilder;
    }
}
