/*
 * Typed payload records for drama actions, where each subclass pairs a DramaActType with one value
 * of a single kind. MS_DramaSection keeps them in a list of the base type, so reading a payload
 * needs a cast to the matching subclass.
 */
using UnityEngine;
using System.Collections.Generic;

public class MS_DramaActBase
{
  public DramaActType type;
  public MS_DramaActBase(){}
  public MS_DramaActBase( DramaActType t ){ type = t; }
};

public class MS_DramaActStr : MS_DramaActBase
{
  public string str;
  
  public MS_DramaActStr(){}
  /// <summary>
  /// Subclass constructors assign type themselves, and the parameterless ones leave it at the
  /// enum's default value.
  /// </summary>
  public MS_DramaActStr( DramaActType t , string s ){ type = t; str = s; }
};

public class MS_DramaActBool : MS_DramaActBase
{
  public bool b;
  
  public MS_DramaActBool(){}
  public MS_DramaActBool( DramaActType t , bool _b ){ type = t; b = _b; }
};

public class MS_DramaActVec2 : MS_DramaActBase
{
  public Vector2 v;
  
  public MS_DramaActVec2(){}
  public MS_DramaActVec2( DramaActType t , Vector2 v2 ){ type = t; v = v2; }
};

public class MS_DramaActVec3 : MS_DramaActBase
{
  public Vector3 v;
  
  public MS_DramaActVec3(){}
  public MS_DramaActVec3( DramaActType t , Vector3 v3 ){ type = t; v = v3; }
};

public class MS_DramaActInt : MS_DramaActBase
{
  public int v;
  
  public MS_DramaActInt(){}
  public MS_DramaActInt( DramaActType t , int i ){ type = t; v = i; }
};

public class MS_DramaActFloat : MS_DramaActBase
{
  public float v;
  
  public MS_DramaActFloat(){}
  public MS_DramaActFloat( DramaActType t , float i ){ type = t; v = i; }
};

public class MS_DramaSection
{
  /// <summary>
  /// The constructor does not create this list, so it stays null until assigned.
  /// </summary>
  public List<MS_DramaActBase> table;
  public MS_DramaSection(){}
};
