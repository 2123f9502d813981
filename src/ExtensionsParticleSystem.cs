/*
 * Sets emission on a particle system, then recurses into each direct child holding a
 * ParticleSystem; a child without one ends the descent down that branch.
 */
using UnityEngine;

static public class ExtensionsParticleSystem
{
    public static void EnableEmission(this ParticleSystem me, bool enabled)
    {
        me.enableEmission = enabled;
        
        
        Transform trans = me.transform;
        for (int i = 0; i < trans.childCount; ++i)
        {
            Transform t = trans.GetChild(i);
            ParticleSystem ps = t.GetComponent<ParticleSystem>();
            if (ps)
            {
                EnableEmission(ps, enabled);
            }
        }
    }
}
