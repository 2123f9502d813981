/*
 * String and StringBuilder helpers, centred on writing TimeSpan timers into a reused
 * StringBuilder. FormatTimer and FormatTimerEvents each clear the builder, pick the TimerComponent
 * values lying between minComponent and maxComponent by enum order, and append them from largest
 * to smallest. Digits go through AppendPositiveInt, which builds them one char at a time with
 * AppendIntRecursive rather than converting the int to a string. The remaining members wrap String
 * checks, case handling and a String.Format guarded by try/catch.
 */
using System;
using System.Text;
using UnityEngine;

/**
 * Extensions to StringBuilder
 * 
 * Maintain GC Alloc free Time String generation.
 */
 
static public class ExtensionsStringBuilder
{

    // stuff that's unchanged from String class

    public static bool NotNullOrEmpty(this string me)
    {
        return !System.String.IsNullOrEmpty(me);
    }



    public static bool IsNullOrEmpty(this string me)
    {
        return System.String.IsNullOrEmpty(me);
    }

    
    /// <summary>
    /// Only the prefix is walked, so an empty prefix always matches, and a prefix longer than me
    /// fails once i reaches me.Length.
    /// </summary>
    public static bool ComparePrefix(this string me, string prefix)
    {
        for (int i = 0; i < prefix.Length; ++i)
        {
            if (i >= me.Length || me[i] != prefix[i])
            {
                return false;
            }
        }
        return true;
    }

    // GC FREE STUFF

    public static string Reverse(this string text)
    {
        // The result is built by appending chars from last to first; an empty string yields
        // String.Empty.
        char[] cArray = text.ToCharArray();
        string reverse = String.Empty;
        for (int i = cArray.Length - 1; i > -1; i--)
        {
            reverse += cArray[i];
        }
        return reverse;
    }


    public static void Clear(this StringBuilder me)
    {
        // Setting Length to zero empties the builder while keeping its allocated capacity for
        // reuse.
        me.Length = 0;
    }


    public static void AppendPositiveInt(this StringBuilder me, int num)
    {
        // Zero and negative numbers both print a single '0', since AppendIntRecursive writes
        // nothing for 0.
        if (num > 0)
        {
            AppendIntRecursive(me, num);
        }
        else
        {
            me.Append('0');
        }
    }


    private static void AppendIntRecursive(StringBuilder str, int num)
    {
        if (num == 0)
        {
            return;
        }

        // The higher digits are handled first so they are appended before the last digit; e.g. 305
        // recurses to 30, then 3, then 0, and appends '3', '0', '5'.
        int rec = num / 10;
        AppendIntRecursive(str, rec);
        str.Append((char)('0' + (num - (rec * 10))));
    }


    /// <summary>
    /// Ordered smallest to largest; the formatters compare these values with &lt; and &lt;=, so the
    /// declaration order decides which components fall inside a min–max range.
    /// </summary>
    public enum TimerComponent
    {
        SPLITS,
        SECONDS,
        MINS,
        HOURS,
        DAYS
    }


    // Produce a string represenation of TimeSpan using / populating only provided TimerComponents.
    public static void FormatTimerEvents(this StringBuilder str, TimeSpan span, TimerComponent minComponent, TimerComponent maxComponent)
    {
        str.Clear();
        // These are TimeSpan components, not totals, so hours run 0–23 and minutes 0–59; a
        // negative span gives negative parts, which print as "00".
        int days = span.Days;
        int minutes = span.Minutes;
        int hours = span.Hours;
        int seconds = span.Seconds;

        // divide milliseconds by 10 to get two digits.
        int floatSeconds = span.Milliseconds / 10;

        // use booleans to make logic more readable.
        bool showDays = TimerComponent.DAYS <= maxComponent && !(TimerComponent.DAYS < minComponent);

        bool showHours = TimerComponent.HOURS <= maxComponent && !(TimerComponent.HOURS < minComponent);

        bool showMins = TimerComponent.MINS <= maxComponent && !(TimerComponent.MINS < minComponent);

        bool showSeconds = TimerComponent.SECONDS <= maxComponent && !(TimerComponent.SECONDS < minComponent);
        bool finalSecs = TimerComponent.SPLITS <= maxComponent && !(TimerComponent.SPLITS < minComponent);


        // Days appear only when above zero and take no padding; e.g. 2 days 5h 7m 9s with
        // SECONDS..DAYS gives "2d 05h 07m ", each unit keeping a trailing space.
        if (showDays && days > 0)
        {
            str.AppendPositiveInt(days);
            str.Append('d');
            str.Append(' ');
        }

        if (showHours)
        {
            if (hours < 10)
            {
                str.Append('0');
            }
            str.AppendPositiveInt(hours);
            str.Append('h');
            str.Append(' ');
        }

        if (showMins)
        {
            if (minutes < 10)
            {
                str.Append('0');
            }
            str.AppendPositiveInt(minutes);
            str.Append('m');
            str.Append(' ');
        }

        // Seconds are dropped whenever days are above zero, even if SECONDS is in range.
        if (showSeconds && days <= 0)
        {
            if (seconds < 10)
            {
                str.Append('0');
            }
            str.AppendPositiveInt(seconds);
            str.Append('s');
            str.Append(' ');
        }

        if (finalSecs && minComponent <= TimerComponent.SPLITS)
        {
            if (floatSeconds < 10)
            {
                str.Append('0');
            }
            str.AppendPositiveInt(floatSeconds);
        }
    }


    // Produce a string represenation of TimeSpan using / populating only provided TimerComponents.
    public static void FormatTimer(this StringBuilder str, TimeSpan span, TimerComponent minComponent, TimerComponent maxComponent)
    {
        str.Clear();
        int days = span.Days;
        int minutes = span.Minutes;
        int hours = span.Hours;
        int seconds = span.Seconds;

        // divide milliseconds by 10 to get two digits.
        int floatSeconds = span.Milliseconds / 10;

        // use booleans to make logic more readable.
        bool showDays = TimerComponent.DAYS <= maxComponent && !(TimerComponent.DAYS < minComponent);

        bool showHours = TimerComponent.HOURS <= maxComponent && !(TimerComponent.HOURS < minComponent);

        bool showMins = TimerComponent.MINS <= maxComponent && !(TimerComponent.MINS < minComponent);

        bool showSeconds = TimerComponent.SECONDS <= maxComponent && !(TimerComponent.SECONDS < minComponent);
        bool finalSecs = TimerComponent.SPLITS <= maxComponent && !(TimerComponent.SPLITS < minComponent);


        // Days print even when zero and unpadded, and each separator is written only when the next
        // smaller unit is shown; e.g. 1:02:03.456 with SPLITS..HOURS gives "01:02:03.45".
        if (showDays)
        {
            str.AppendPositiveInt(days);
            if (showHours)
            {
                str.Append(':');
            }
        }
        if (showHours)
        {
            if (hours < 10)
            {
                str.Append('0');
            }
            str.AppendPositiveInt(hours);
            if (showMins)
            {
                str.Append(':');
            }
        }

        if (showMins)
        {
            if (minutes < 10)
            {
                str.Append('0');
            }
            str.AppendPositiveInt(minutes);
            if (showSeconds)
            {
                str.Append(':');
            }
        }

        if (showSeconds)
        {
            if (seconds < 10)
            {
                str.Append('0');
            }
            str.AppendPositiveInt(seconds);
            if (finalSecs)
            {
                str.Append('.');
            }
        }

        if (finalSecs)
        {
            if (floatSeconds < 10)
            {
                str.Append('0');
            }
            str.AppendPositiveInt(floatSeconds);
        }
    }


    public static string ToTitleCase(this string me)
    {
        if (me.NotNullOrEmpty())
        {
            var info = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Lowercasing first lets TextInfo.ToTitleCase recase words written in all capitals,
            // which it otherwise leaves as they are; casing follows the current thread culture.
            return info.TextInfo.ToTitleCase(me.ToLower());
        }
        return String.Empty;
    }


    public static bool CompareCaseInsensitive(this string me, string other)
    {
        // Passing true ignores case under the current culture; two nulls compare as equal.
        return String.Compare(me, other, true) == 0;
    }


    // Can be used to safeformat strings on strings from external non-authoritative sources.
    public static string SafeFormat(this string format, params object[] args)
    {
        String safeString = format;

        if (format.NotNull())
        {
            try
            {
                // If formatting throws, for example on a bad placeholder or too few args, the
                // error is logged and the raw format string is returned; when format.NotNull() is
                // false the result is String.Empty.
                safeString = String.Format(format, args);
            }
            catch (Exception e)
            {
                Debug.LogError("String SafeFormat Error: " + e);
            }
        }
        else
        {
            safeString = String.Empty;
        }

        return safeString;
    }
}
