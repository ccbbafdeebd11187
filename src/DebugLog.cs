using UnityEngine;
using UnityEngine.UI;

public class DebugLog : MonoBehaviour {
    public Text debugText;
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
    void OnEnable()
    {
        Application.logMessageReceived += HandleLog;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    //this is the function that makes the on screen debug behaviour work.
    void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
        {
            debugText.text += logString + "\n";
        }
    }
}
