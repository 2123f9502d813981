/*
 * Spawns a display-only copy of a friend's character wearing the given hat, holds it still as
 * kinematic, and plays cheer or pop effects on it. Show always releases the previous character
 * first, and Release or ExplodeKong despawns it, so at most one character is held at a time.
 */
using UnityEngine;

/// <summary>
/// Shows a friend's character, with the hat packed into their score, beside the daily challenge
/// friend profile.
/// </summary>
public class FriendKongRender : MonoBehaviour
{
    [SerializeField] private Transform m_characterPos;

    private CharacterBase m_character;

    public void Show(CharacterTemplate character, HatDefines.HatId hat)
    {
        Release();
        if (character.IsNull())
        {
            return;
        }

        // Falls back to this object's position when no anchor is assigned.
        Vector3 position = m_characterPos.NotNull() ? m_characterPos.position : transform.position;
        m_character = Game.SpawnCharacter(character.Id, position);
        if (m_character.NotNullOrDespawned())
        {
            m_character.EquipHat(hat);
            m_character.SetForceOnScreen();
            // Kinematic with zero velocity keeps physics from moving the shown character.
            m_character.Rigidbody.isKinematic = true;
            m_character.Rigidbody.velocity = Vector2.zero;
        }
    }

    public void CheerKong()
    {
        if (m_character.NotNullOrDespawned())
        {
            Sound.Play(SoundDefines.BASIC_CONFETTI);
            Game.Entities.SpawnParticle(ParticleDefines.NEW_EVENT_CONFETTI, m_character.Transform.position);
            // Rises 0.5 units over 0.25 seconds and ping-pongs back once.
            LeanTween.moveY(m_character.gameObject, m_character.Transform.position.y + 0.5f, 0.25f).setLoopPingPong(1);
        }
    }

    public void ExplodeKong()
    {
        if (m_character.NotNullOrDespawned())
        {
            Game.Entities.SpawnParticle(ParticleDefines.ACCESSORY_EXPLODE, m_character.Transform.position);
            Sound.Play(SoundDefines.CHALLENGE_LIFE_POP);
            Release();
        }
    }

    public void Release()
    {
        if (m_character.NotNullOrDespawned())
        {
            // Cancels a running cheer tween before despawning.
            LeanTween.cancel(m_character.gameObject);
            m_character.Despawn();
        }
        m_character = null;
    }
}
