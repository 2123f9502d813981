/*
 * Loads stickers and other UI art from Resources by enum name and caches the results in two static
 * dictionaries. A failed load caches null, and a null entry is loaded again on the next request.
 * The string overload maps a name from data onto the sticker enum and falls back to the default
 * sticker. Plain textures are wrapped in a sprite the first time they are loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sticker sprites and other UI art loaded from Resources by name, each loaded once.
/// </summary>
public static class UIResourceTextures
{
    public enum KongSprites
    {
        stickerMonkeyFriendly,
        stickerMonkeyCurious,
        stickerMonkeyHurt,
        stickerMonkeyCelebration,
        stickerMonkeyOops,
        stickerPandaCry,
        stickerShareTheMeal
    }

    public enum Texture
    {
        japaneseSubtitle,
        chineseSSubtitle,
        chineseTSubtitle,
        googlePlayLoginHelp
    }

    const KongSprites DEFAULT_STICKER = KongSprites.stickerMonkeyFriendly;

    static readonly Dictionary<KongSprites, Sprite> s_kongSprites = new Dictionary<KongSprites, Sprite>();
    static readonly Dictionary<Texture, Sprite> s_textureSprites = new Dictionary<Texture, Sprite>();

    public static Sprite GetKongSprite(KongSprites sticker)
    {
        Sprite sprite;
        // A cached null, left by a failed load, counts as missing, so that sticker is loaded
        // again.
        if (!s_kongSprites.TryGetValue(sticker, out sprite) || sprite == null)
        {
            // The enum member's name is the Resources path, so renaming a member changes which
            // asset loads.
            sprite = Resources.Load<Sprite>(sticker.ToString());
            s_kongSprites[sticker] = sprite;
        }
        return sprite;
    }

    /// <summary>
    /// A sticker named by data (news); an unknown name gets the default sticker.
    /// </summary>
    public static Sprite GetKongSprite(string stickerName)
    {
        KongSprites sticker;
        // The name must parse as a KongSprites member. The parse is case-sensitive, so
        // "StickerPandaCry" gets the default sticker.
        if (stickerName.IsNullOrEmpty() || !Enum.TryParse(stickerName, out sticker))
        {
            sticker = DEFAULT_STICKER;
        }
        return GetKongSprite(sticker);
    }

    public static Sprite GetResourceSprite(Texture texture)
    {
        Sprite sprite;
        if (!s_textureSprites.TryGetValue(texture, out sprite) || sprite == null)
        {
            Texture2D tex = Resources.Load<Texture2D>(texture.ToString());
            // The sprite covers the whole texture with its pivot at the centre. A missing texture
            // caches null.
            sprite = tex != null ? Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : null;
            s_textureSprites[texture] = sprite;
        }
        return sprite;
    }
}
