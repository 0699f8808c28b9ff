/*
 * Escape, which Android's back button sends, clicks this object's Button.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackButtonAndroidController : MonoBehaviour {
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (Input.GetKeyDown( KeyCode.Escape ))
        {
            var button = GetComponent<Button>();
            // Without a Button the key does nothing.
            if (button != null)
            {
                button.onClick.Invoke();
            }
        }
	}
}
