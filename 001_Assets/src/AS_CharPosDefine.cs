/*
 * Plain data holder for a character's position, shadow, background and scale vectors.
 */
using Boomlagoon.JSON;
using UnityEngine;

public class AS_CharPosDefine
{
	public int id;
	public Vector3 Pos;
	public Vector3 PosShd;
	public Vector3 PosBG;
	public Vector3 Scale;
	public Vector3 ScaleShd;
	public bool ShadowEnable;
}
