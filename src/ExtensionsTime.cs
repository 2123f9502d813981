/*
 * Exposes Utils conversions between DateTime and JS millisecond counts as extension methods on
 * DateTime and long.
 */
using System;
using UnityEngine;

/**
 * Handy time extensions.
 */
static public class ExtensionsTime
{
    public static long ToJsMillis(this DateTime me)
    {
        return Utils.GetJSMillisFromDateTime(me);
    }

    public static DateTime JsMillisecondsToDateTime(this long me)
    {
        return Utils.GetDateTimeFromJSMillis(me);
    }
}
