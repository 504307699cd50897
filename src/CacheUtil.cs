/*
 * Stores and checks a per-directory flag in PlayerPrefs, keyed by the directory string.
 */
using UnityEngine;

public class CacheUtil
{
    //是否获取授权
    public static bool HasLicense(string dir)
    {
        return PlayerPrefs.GetInt(dir, 0) != 0;
    }

    public static void SetLicense(string dir)
    {
        PlayerPrefs.SetInt(dir, 1);
    }
}
