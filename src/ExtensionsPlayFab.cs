/*
 * Typed TryGetValue overloads for PlayFab JsonObject; each returns false and a default (false,
 * empty string or 0) when the key is missing.
 */
using System;
using UnityEngine;
using PlayFab.Json;

/** 
 * Extensions for PlayFab classes
 */
 
 
static public class ExtensionsPlayFab
{
    // Json Object

    public static bool TryGetValue(this JsonObject me, string key, out bool val)
    {
        object outVal;
        // The bool and string overloads also require the stored value to already have that exact
        // type, otherwise they return false.
        if (me.TryGetValue(key, out outVal) && (outVal is bool))
        {
            val = (bool)outVal;
            return true;
        }
        val = false;
        return false;
    }
    
    
    public static bool TryGetValue(this JsonObject me, string key, out string val)
    {
        object outVal;
        if (me.TryGetValue(key, out outVal) && (outVal is string))
        {
            val = (string)outVal;
            return true;
        }
        val = string.Empty;
        return false;
    }
    
    
    public static bool TryGetValue(this JsonObject me, string key, out int val)
    {
        object outVal;
        if (me.TryGetValue(key, out outVal))
        {
            // Here any stored value goes through Convert, so a double 2.5 becomes 2 (round half to
            // even), and a value Convert cannot handle throws rather than returning false.
            val = Convert.ToInt32(outVal);
            return true;
        }
        val = 0;
        return false;
    }
    
    
    public static bool TryGetValue(this JsonObject me, string key, out float val)
    {
        object outVal;
        if (me.TryGetValue(key, out outVal))
        {
            val = Convert.ToSingle(outVal);
            return true;
        }
        val = 0.0f;
        return false;
    }
}
