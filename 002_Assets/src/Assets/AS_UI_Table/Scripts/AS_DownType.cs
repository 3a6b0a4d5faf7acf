// How a character falls (AS_CharacterDefine.downType): 0 dead, otherwise down (icon_Dead / icon_Down)
public static class AS_DownType
{
	public const int eDead = 0;
}
