/*
 * Shows a live camera feed on a material and, on each new touch, saves the current frame as a PNG,
 * hands it to a share call, and then switches to the next camera. Start opens the first device,
 * and Update handles the capture and the switch. The count and takenCount fields allow only one
 * capture per touch.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NewBehaviourScript : MonoBehaviour {

    public Material thisMat;
    WebCamTexture webCamTexture;
    int device;
    int count;
    int takenCount;
    // Use this for initialization
    void Start()
    {
        Debug.Log("Init Web cam " + WebCamTexture.devices.Length+" devices");
        if (WebCamTexture.devices.Length > 0)
        {
            device = 0;
            string deviceName = WebCamTexture.devices[0].name;
            webCamTexture = new WebCamTexture(deviceName, 1280, 720, 30);
            webCamTexture.Play();
            thisMat.mainTexture = webCamTexture;
            Debug.Log(" Found Device " + WebCamTexture.devices[0].name );
        }else
        {
            Debug.Log(" No Devices ");
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The two counters are equal only after a frame with no touches since the last capture, so
        // holding a finger down does not repeat the capture.
        if (webCamTexture!=null && Input.touchCount>0 && count==takenCount)
        {

            Texture2D snap = new Texture2D(webCamTexture.width, webCamTexture.height);
            snap.SetPixels(webCamTexture.GetPixels());
            snap.Apply();


            StuckPixel.SPAndroidShare.ShareByteArray(snap.EncodeToPNG(), "me", "A pic!", false, false);
            Destroy(snap);
            takenCount++;

            webCamTexture.Stop();
            // Cycles through the devices: with two cameras, takenCount 1 selects device 1 and
            // takenCount 2 wraps back to device 0.
            device = takenCount % WebCamTexture.devices.Length;
            string deviceName = WebCamTexture.devices[device].name;
            webCamTexture = new WebCamTexture(deviceName, 1280, 720, 30);
            webCamTexture.Play();
            thisMat.mainTexture = webCamTexture;

        }
        if (Input.touchCount == 0) count = takenCount;
        
    }
}
