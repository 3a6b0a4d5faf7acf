/*
 * Computes an exploration power value as (10 + rare) times (level + 50).
 */
using UnityEngine;

public class MS_ExplorePowerClass : MonoBehaviour
{
    public static int Power(int level, int rare)
    {
        return (10 + rare) * (level + 50);
    }
}
