/// <summary>
/// Holds one shared lookup of 22 int arrays, filled once by the static constructor before first use
/// and read by index through slot. Some entries hold equal contents in separate arrays (2 and 21, 7
/// and 18). Because the field is public and static, a write is seen by every reader.
/// </summary>
public struct AS_AreaTarget
{
	public static int[][] slot;
	
	static AS_AreaTarget()
	{
		slot = new int[22][];
		slot[0] = new int[]{0};
		slot[1] = new int[]{0};
		slot[2] = new int[]{0,1,2,3,4,5,6,7,8};
		slot[3] = new int[]{4,3,7,5,1};
		slot[4] = new int[]{0,1,2};
		slot[5] = new int[]{3,4,5};
		slot[6] = new int[]{6,7,8};
		slot[7] = new int[]{6,3,0};
		slot[8] = new int[]{0,2,4,6,8};
		slot[9] = new int[]{0,2,3,5,6,8};
		slot[10] = new int[]{2,4,6};
		slot[11] = new int[]{0,4,8};
		slot[12] = new int[]{0,2,6,8};
		slot[13] = new int[]{1,3,5,7};
		slot[14] = new int[]{3,4,5,6,7,8};
		slot[15] = new int[]{0,1,2,3,4,5};
		slot[16] = new int[]{0,1,2,4,6,7,8};
		slot[17] = new int[]{0,2,3,4,5,6,8};
		slot[18] = new int[]{6,3,0};
		slot[19] = new int[]{7,4,1};
		slot[20] = new int[]{8,5,2};
		slot[21] = new int[]{0,1,2,3,4,5,6,7,8};
	}
	
}
