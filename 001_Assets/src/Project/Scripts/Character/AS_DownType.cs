// What a character does when its HP runs out (AS_CharacterDefine.downType): 0 it dies, otherwise it is down.
public static class AS_DownType
{
	public const int eDead = 0;
}
