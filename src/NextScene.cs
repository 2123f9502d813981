using UnityEngine;
using UnityEngine.SceneManagement;

public class NextScene : MonoBehaviour {
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        if(Time.time > 5)
        {
            SceneManager.LoadSceneAsync("main");
            // Deactivating stops Update, so the scene load is requested once.
            gameObject.SetActive(false);
        }
	}
}
