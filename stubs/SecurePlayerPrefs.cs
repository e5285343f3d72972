// Stand-in for the SecurePlayerPrefs script: keeps an int in PlayerPrefs beside a keyed hash of
// it, so that only the same password reads it back; anything else under the key reads as 0.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class SecurePlayerPrefs
{
    public static int GetInt(string key, string password)
    {
        var parts = PlayerPrefs.GetString(key).Split(':');
        return parts.Length == 2 && parts[1] == Sign(key, parts[0], password) ? int.Parse(parts[0]) : 0;
    }

    public static void SetInt(string key, int value, string password)
    {
        PlayerPrefs.SetString(key, value + ":" + Sign(key, value.ToString(), password));
    }

    static string Sign(string key, string value, string password)
    {
        return Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(password), Encoding.UTF8.GetBytes(key + ":" + value)));
    }
}
