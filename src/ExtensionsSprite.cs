using UnityEngine;


public static class ExtensionsSprite
{
    //---------------------------------------
    // Color extension methods
    //---------------------------------------
    
    public static void SetSpecialAlpha(this SpriteRenderer sprite, float a)
    {
        // Color is a struct, so it is copied, changed and assigned back; RGB stay as they were.
        Color c = sprite.color;
        c.a = a;
        sprite.color = c;
    }
    
    
  

    /// <summary>
    /// Brightness is carried in the blue channel and ramp (below) in red; the other channels are
    /// kept.
    /// </summary>
    public static void SetSpecialBrightness(this SpriteRenderer sprite, float brightness)
    {
        Color c = sprite.color;
        c.b = brightness; // we know b is unused in existing images so no need to lerp
        sprite.color = c;
    }


    public static void SetSpecialRamp(this SpriteRenderer sprite, float ramp)
    {
        Color c = sprite.color;
        c.r = ramp; // we know r is unused in existing images so no need to lerp
        sprite.color = c;
    }
}
