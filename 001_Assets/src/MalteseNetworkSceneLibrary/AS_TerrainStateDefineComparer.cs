/*
 * Orders AS_TerrainStateDefine objects by ascending ID and returns 0 for equal IDs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Boomlagoon.JSON;

public class AS_TerrainStateDefineComparer : IComparer<AS_TerrainStateDefine> 
{
    public int Compare( AS_TerrainStateDefine x, AS_TerrainStateDefine y )
    {    
        return x.ID.CompareTo(y.ID);
    }
}
