using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// The flames under the start node that show a head start is armed for the next run. They burn
/// only while the head start is switched on and there is one to use (or an event gives them free).
/// </summary>
public class HeadStartLevelEffect : MonoBehaviour
{
    [SerializeField] private GameObject m_flames;

    private const float STOP_TIME = 0.3f;

    private PlaySoundResult m_sound;
    private bool m_running;

    public void StartEffect()
    {
        if (!IsHeadStartArmed())
        {
            StopEffectImmediately();
            return;
        }

        if (m_flames.NotNull())
        {
            LeanTween.cancel(m_flames);
            m_flames.transform.localScale = Vector3.one;
            m_flames.SetActive(true);
            StartNode startNode = Game.Level.GetStartNode();
            if (startNode.NotNull())
            {
                m_flames.transform.position = startNode.Transform.position;
            }
        }

        if (!m_running)
        {
            m_running = true;
            m_sound = Sound.PlayAndRemember(SoundDefines.HEAD_START_BURN);
        }
    }

    /// <summary>
    /// Shrinks the flames away.
    /// </summary>
    public void StopEffect()
    {
        StopSound();
        if (m_flames.NotNull() && m_flames.activeSelf)
        {
            LeanTween.cancel(m_flames);
            LeanTween.scale(m_flames, Vector3.zero, STOP_TIME).setOnComplete(HideFlames);
        }
    }

    public void StopEffectImmediately()
    {
        StopSound();
        if (m_flames.NotNull())
        {
            LeanTween.cancel(m_flames);
        }
        HideFlames();
    }

    private static bool IsHeadStartArmed()
    {
        if (Game.LiveEvents.IsModifierActive(LiveEventManager.EventDefinition.EventModifierType.INFINITE_BOOST))
        {
            return true;
        }
        return Game.Inventory.IsHeadStartEnabled() && Game.Inventory.GetBonusCount(GameBonus.HEAD_START) > 0;
    }

    private void HideFlames()
    {
        if (m_flames.NotNull())
        {
            m_flames.SetActive(false);
        }
    }

    private void StopSound()
    {
        m_running = false;
        if (m_sound != null && m_sound.ActingVariation.NotNull())
        {
            m_sound.ActingVariation.Stop();
        }
        m_sound = null;
    }
}
