/*
 * Packs a score, a character index and a hat id into one long and unpacks them again, beside
 * string keys for characters and the spawn offsets.
 */
using UnityEngine;

public class CharacterDefines
{
    public const string MONKEY_NAME = "CHAR/MONKEY";
    public const string STARTING_CHARACTER = "monkey";
    public const string CHARACTER_TEMPLATE_RANDOM = "magicOrb";
    public const string CHARACTER_TEMPLATE_RANDOM_PID = "randomBundle";
    public const string CHARACTER_TEMPLATE_EARTH = "earth";
    public const string CHARACTER_TEMPLATE_CUSTOM_0 = "custom0";
    public const string CHARACTER_TEMPLATE_CUSTOM_1 = "custom1";
    public const string CHARACTER_TEMPLATE_CUSTOM_2 = "custom2";
    public const string CHARACTER_TEMPLATE_CUSTOM_3 = "custom3";
    public const string DEAN = "dean";
    public const string MATT = "matt";
    public const string STARFISH_ID = "starfish";
    public const string STARFISH_SET = "starfishPromo";
	public const string STARFISH_NAME = "CHAR/COSMO";

    /// <summary>
    /// Each member matches a same-named offset below.
    /// </summary>
    public enum SpawnLocations
    {
        NODE,
        BELOW,
        LEFT,
        RIGHT
    }
    public static readonly Vector2 NODE = new Vector2(0.0f, -1.2f);              // Relative to each level's dotted line
    public static readonly Vector2 BELOW = new Vector2(0.0f, -6.0f);             // Fall from the sky
    public static readonly Vector2 LEFT = new Vector2(-11.0f, 3.0f);              // To the left on same ramp
    public static readonly Vector2 RIGHT = new Vector2(11.0f, 3.0f);              // To the right on same ramp

    /// <summary>
    /// Packed layout: bits 0-3 hold the hat, bits 4-11 the character index, and bits 12 and up the
    /// score.
    /// </summary>
    private const int CHARACTER_BITS = 8;
    private const int HAT_BITS = 4;

    /// <summary>
    /// Takes fields off the low end in the reverse order of EncodeScore; 409650 yields hat 2,
    /// character 3 and score 100.
    /// </summary>
    public static void DecodeScore(long rawScore, out int score, out int characterIndex, out HatDefines.HatId hat)
    {
        // Hat values of 9 and up are not hats and decode as NONE.
        long hatValue = rawScore & 0xF;
        if ((hatValue >= 9L)) {
            hat = HatDefines.HatId.NONE;
        }else{
            hat = (HatDefines.HatId)hatValue;
        }
        

        rawScore >>= HAT_BITS;
        characterIndex = (int)(rawScore & 0xFF /* &= ((1 << CHARACTER_BITS) - 1)*/);
        rawScore >>= CHARACTER_BITS;
        score = (int)rawScore;
    }

    /// <summary>
    /// Drops the low 12 bits, giving the same score as the other overload.
    /// </summary>
    public static int DecodeScore(long rawScore)
    {
        return (int)(rawScore >> (CHARACTER_BITS + HAT_BITS));
    }

    public static long EncodeScore(int score, int characterIndex, HatDefines.HatId hat)
    {
        // Indexes above 255 wrap, so 256 is stored as 0.
        characterIndex &= 0xFF /* ((1 << CHARACTER_BITS) - 1) */;
        int hatBits = ((int)hat) & 0xF /* ((1 << HAT_BITS) - 1)*/;
        // Score 100, character 3 and hat 2 give 409600 | 48 | 2 = 409650; widening to long before
        // the shift keeps large scores from overflowing int.
        return (((long)score << (CHARACTER_BITS + HAT_BITS))
                    | (characterIndex << HAT_BITS)
                    | hatBits);
    }
}
