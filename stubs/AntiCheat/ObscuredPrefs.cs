// Stand-in for the Anti-Cheat Toolkit's ObscuredPrefs: byte arrays kept in PlayerPrefs as Base64.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        /// <summary>The stored bytes; an empty array when none are stored.</summary>
        public static byte[] GetByteArray(string key)
        {
            return Convert.FromBase64String(PlayerPrefs.GetString(key, string.Empty));
        }

        public static void SetByteArray(string key, byte[] value)
        {
            PlayerPrefs.SetString(key, Convert.ToBase64String(value));
        }
    }
}
