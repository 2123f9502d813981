/*
 * Thin extension wrappers that let a GameObject or CanvasGroup start and control LeanTween tweens
 * on itself. Each wrapper passes its arguments straight to the matching LeanTween call and returns
 * the LTDescr, so callers can chain further settings such as easing or callbacks onto it. Pause,
 * resume and cancel act on the tweens LeanTween holds for that object. BounceOffset is a plain
 * static helper that maps a 0–1 progress value to a height for a jump-and-settle motion.
 */
using UnityEngine;

/// <summary>
/// Extensions for LeanTween. Usage i.e. gameObject.LTMoveLocal(Vector3.zero, 0.5f) or bubbleImage.rectTransform.LTMoveLocal(Vector3.zero, 0.5f);
/// </summary>
public static class LeanTweenExtensions
{
    public static void LTPause(this GameObject obj)
    {
        // Pauses every tween LeanTween is running on this object; LTResume continues them from
        // where they stopped.
        LeanTween.pause(obj);
    }


    public static void LTResume(this GameObject obj)
    {
        LeanTween.resume(obj);
    }


    public static void LTCancel(this GameObject obj, bool callOnComplete = false)
    {
        // By default, cancelled tweens skip their completion callbacks; pass true to have them run
        // on cancel.
        LeanTween.cancel(obj, callOnComplete);
    }



    //---------------
    // MOVES
    //---------------

    public static LTDescr LTMoveLocal(this GameObject target, Vector3 targetPos, float duration)
    {
        // Local moves tween the transform's localPosition, relative to the parent; the per-axis
        // versions change only that axis.
        return LeanTween.moveLocal(target, targetPos, duration);
    }
    
    public static LTDescr LTMoveLocalX(this GameObject target, float targetPos, float duration)
    {
        return LeanTween.moveLocalX(target, targetPos, duration);
    }
    
    public static LTDescr LTMoveLocalY(this GameObject target, float targetPos, float duration)
    {
        return LeanTween.moveLocalY(target, targetPos, duration);
    }
    
    public static LTDescr LTMoveLocalZ(this GameObject target, float targetPos, float duration)
    {
        return LeanTween.moveLocalZ(target, targetPos, duration);
    }



    //---------------
    // Global MOVES
    //---------------

    public static LTDescr LTMove(this GameObject target, Vector3 targetPos, float duration)
    {
        // These tween the world-space position instead, so targetPos is given in world coordinates
        // rather than relative to the parent.
        return LeanTween.move(target, targetPos, duration);
    }
    
    public static LTDescr LTMoveX(this GameObject target, float targetPos, float duration)
    {
        return LeanTween.moveX(target, targetPos, duration);
    }
    
    public static LTDescr LTMoveY(this GameObject target, float targetPos, float duration)
    {
        return LeanTween.moveY(target, targetPos, duration);
    }
    
    public static LTDescr LTMoveZ(this GameObject target, float targetPos, float duration)
    {
        return LeanTween.moveZ(target, targetPos, duration);
    }



    //---------------
    // SCALES
    //---------------

    public static LTDescr LTScale(this GameObject target, Vector3 targetScale, float duration)
    {
        // Scales tween localScale toward the given value over duration seconds.
        return LeanTween.scale(target, targetScale, duration);
    }
    
    public static LTDescr LTScaleX(this GameObject target, float targetScale, float duration)
    {
        return LeanTween.scaleX(target, targetScale, duration);
    }
    
    public static LTDescr LTScaleY(this GameObject target, float targetScale, float duration)
    {
        return LeanTween.scaleY(target, targetScale, duration);
    }
    
    public static LTDescr LTScaleZ(this GameObject target, float targetScale, float duration)
    {
        return LeanTween.scaleZ(target, targetScale, duration);
    }



    //---------------
    // ROTATIONS
    //---------------

    public static LTDescr LTRotate(this GameObject obj, Vector3 target, float duration)
    {
        // Rotation targets are angles in degrees, given as Euler angles for the Vector3 version.
        return LeanTween.rotate(obj, target, duration);
    }
    
    public static LTDescr LTRotateX(this GameObject obj, float target, float duration)
    {
        return LeanTween.rotateX(obj, target, duration);
    }
    
    public static LTDescr LTRotateY(this GameObject obj, float target, float duration)
    {
        return LeanTween.rotateY(obj, target, duration);
    }

    public static LTDescr LTRotateZ(this GameObject obj, float target, float duration)
    {
        return LeanTween.rotateZ(obj, target, duration);
    }


    //---------------
    // LOCAL ROTATIONS
    //---------------

    public static LTDescr LTRotateLocal(this GameObject obj, Vector3 target, float duration)
    {
        return LeanTween.rotateLocal(obj, target, duration);
    }


    //---------------
    // AROUND ROTATIONS
    //---------------

    public static LTDescr LTRotateAround(this GameObject obj, Vector3 axis, float angle, float duration)
    {
        // Spins by angle degrees around axis instead of turning toward a fixed orientation.
        return LeanTween.rotateAround(obj, axis, angle, duration);
    }


    //---------------
    // LOCAL AROUND ROTATIONS
    //---------------

    public static LTDescr LTRotateLocalAround(this GameObject obj, Vector3 axis, float angle, float duration)
    {
        // The wrapper name differs from the LeanTween call it forwards to, rotateAroundLocal.
        return LeanTween.rotateAroundLocal(obj, axis, angle, duration);
    }


    //---------------
    // COLOR
    //---------------

    public static LTDescr LTColor(this GameObject target, Color endValue, float duration)
    {
        return LeanTween.color(target, endValue, duration);
    }



    //---------------
    // ALPHA
    //---------------

    public static LTDescr LTAlpha(this GameObject target, float endValue, float duration)
    {
        return LeanTween.alpha(target, endValue, duration);
    }
    
    public static LTDescr LTAlphaCanvas(this CanvasGroup target, float endValue, float duration)
    {
        // Fades the CanvasGroup's own alpha, which applies to all UI beneath it.
        return LeanTween.alphaCanvas(target, endValue, duration);
    }
    
    
    
    // Bounce Offset
    public static float BounceOffset(float height, float prog)
    {
        // The first 20% of progress rises from 0 to height with easeOutExpo, prog*5 stretching
        // 0–0.2 to 0–1; the rest falls back with easeOutBounce, (prog-0.2)*1.25 stretching 0.2–1
        // to 0–1. E.g. prog 0.6 gives a bounce input of 0.5. At exactly 0.2 the second branch
        // starts at height, and progress is not clamped.
        if (prog < 0.2f)
        {
            return LeanTween.easeOutExpo(0, height, prog * 5.0f);
        }
        else
        {
            return LeanTween.easeOutBounce(height, 0, (prog - 0.2f) * 1.25f);
        }
    }
    
}
