/*
 * Renders one frame into the shared Game.UI.ScreenieRenderTex and hands it to a callback.
 * TakeScreenie points the camera at that texture, shows the display canvas and activates the
 * object. Unity then calls OnPostRender after the camera draws, which fires the callback,
 * deactivates the object, hides the canvas and detaches the texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenshotCamera : MonoBehaviour
{
    public Canvas                   m_displayCanvas = null;
    System.Action<RenderTexture>    m_onComplete    = null;

    [SerializeField] Camera     m_cam           = null;
    public Camera               Cam             { get { return m_cam; } }

    private void Awake()
    {
        
    }

    private void Update()
    {
        
    }

    public void Release()
    {
        if(Cam != null)
        {
            Cam.targetTexture = null;
        }
    }

    public void TakeScreenie(System.Action<RenderTexture> OnComplete)
    {
        if(m_displayCanvas.NotNull())
        {
            m_displayCanvas.enabled = true;
        }

        Cam.targetTexture = Game.UI.ScreenieRenderTex;
        // Each call replaces any pending callback.
        m_onComplete = OnComplete;
        gameObject.SetActive(true);
    }

    public void OnPostRender()
    {
        if(gameObject.activeInHierarchy)
        {
            // Trigger event
            if(m_onComplete != null)
            {
                m_onComplete(Game.UI.ScreenieRenderTex);
            }

            // Deactivating right after the callback means one TakeScreenie produces one callback.
            gameObject.SetActive(false);

            if(m_displayCanvas.NotNull())
            {
                m_displayCanvas.enabled = false;
            }

            Release();
        }
    }
}
