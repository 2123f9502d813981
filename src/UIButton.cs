using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's sticker button: a tinted sticker behind the label that greys out while disabled. A
/// back button also answers the device's back key.
/// </summary>
public class UIButton : Button
{
    [SerializeField] private Image m_sticker;
    [SerializeField] private Color m_disabledTint = new Color(0.6f, 0.6f, 0.6f, 1f);

    private Color m_stickerColor = Color.white;
    private bool m_hasStickerColor;
    private Vector3 m_unpressedScale = Vector3.one;
    private bool m_inited;
    private bool m_isBackButton;

    /// <summary>
    /// This button is pressed by the device's back key.
    /// </summary>
    public bool IsBackButton
    {
        get { return m_isBackButton; }
        set { m_isBackButton = value; }
    }

    public bool ButtonEnabled
    {
        get { return interactable; }
        set
        {
            if (value)
            {
                EnableButton();
            }
            else
            {
                DisableButton();
            }
        }
    }

    /// <summary>
    /// Takes the current look as the unpressed one and shows it.
    /// </summary>
    public void Init()
    {
        if (m_sticker == null)
        {
            m_sticker = GetComponent<Image>();
        }
        if (!m_hasStickerColor && m_sticker.NotNull())
        {
            m_stickerColor = m_sticker.color;
        }
        if (!m_inited)
        {
            m_unpressedScale = transform.localScale;
            m_inited = true;
        }
        SetButtonUnpressed();
        ApplyLook();
    }

    public void EnableButton()
    {
        EnsureInited();
        interactable = true;
        ApplyLook();
    }

    public void DisableButton()
    {
        EnsureInited();
        interactable = false;
        SetButtonUnpressed();
        ApplyLook();
    }

    /// <summary>
    /// Back to the resting size, as when a drag took the press away.
    /// </summary>
    public void SetButtonUnpressed()
    {
        if (m_inited)
        {
            transform.localScale = m_unpressedScale;
        }
    }

    public void SetStickerColor(Color color)
    {
        EnsureInited();
        m_stickerColor = color;
        m_hasStickerColor = true;
        ApplyLook();
    }

    private void EnsureInited()
    {
        if (!m_inited)
        {
            Init();
        }
    }

    private void ApplyLook()
    {
        if (m_sticker.NotNull())
        {
            m_sticker.color = interactable ? m_stickerColor : m_stickerColor * m_disabledTint;
        }
    }
}
