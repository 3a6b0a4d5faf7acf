using System.Collections.Generic;

// 一個連攜技元素
public class AS_ChainSkillFactor
{
	// 連攜技序號
	public int id = 0;
	// 三個技能的傷害加成
	public List<float> damageUp = new List<float>();
}
