/*
 * Loads the configured kong sprite into the image whenever the object is enabled and clears it
 * again on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIKong : MonoBehaviour
{
    [SerializeField]
    private Image m_image;
    [SerializeField]
    private UIResourceTextures.KongSprites m_kong;

    void OnEnable()
    {
        if(m_image != null)
            m_image.sprite = UIResourceTextures.GetKongSprite(m_kong);
    }

    void OnDisable()
    {
        if (m_image != null)
            m_image.sprite = null;
    }
}
