/*
 * Orders skill definitions by ascending ID, e.g. for sorting lists of them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_SkillDefineComparer : IComparer<AS_SkillDefine>
{

    public int Compare(AS_SkillDefine x, AS_SkillDefine y)
    {
        return x.ID.CompareTo(y.ID);
    }

}
