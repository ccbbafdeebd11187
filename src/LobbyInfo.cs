/*
 * Keeps the player's chosen ball and trail indexes both as static ints and as strings in a shared
 * dictionary, filled from PlayerPrefs. Start seeds both keys with "0" before loading saved values,
 * so both keys exist afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class LobbyInfo : MonoBehaviour
{
    [HideInInspector]
    public static readonly string BALL_INDEX_PROPERTY = "BallIndex";
    [HideInInspector]
    public static readonly string TRAIL_INDEX_PROPERTY = "TrailIndex";
    [HideInInspector]
    public static int myBallIndex;
    [HideInInspector]
    public static int myTrailIndex;
    public static float trainingMultiplier = 0.2f;

    /// <summary>
    /// This is static, so every instance shares it. The ContainsKey checks in Start keep a second
    /// instance from throwing on Add.
    /// </summary>
    public static Dictionary<string, string> properties = new Dictionary<string, string>();
    void Start()
    {
        if (!properties.ContainsKey(BALL_INDEX_PROPERTY))
        {
            properties.Add(BALL_INDEX_PROPERTY, "0");
        }
        if (!properties.ContainsKey(TRAIL_INDEX_PROPERTY))
        {
            properties.Add(TRAIL_INDEX_PROPERTY, "0");
        }
        SetPreferences();
    }

    /// <summary>
    /// A missing PlayerPrefs key leaves the current value untouched.
    /// </summary>
    public static void SetPreferences()
    {
        if (PlayerPrefs.HasKey(PlayerPrefsConstants.SELECTED_BALL))
        {
            myBallIndex = PlayerPrefs.GetInt(PlayerPrefsConstants.SELECTED_BALL);
            properties[BALL_INDEX_PROPERTY] = myBallIndex.ToString();
        }
        if (PlayerPrefs.HasKey(PlayerPrefsConstants.SELECTED_TRAIL))
        {
            myTrailIndex = PlayerPrefs.GetInt(PlayerPrefsConstants.SELECTED_TRAIL);
            properties[TRAIL_INDEX_PROPERTY] = myTrailIndex.ToString();
        }
    }

    /// <summary>
    /// This changes only the int field. The dictionary and PlayerPrefs keep the old value.
    /// </summary>
    public void SetBallInfo(int index)
    {
        myBallIndex = index;
    }
    public void SetTrailInfo(int index)
    {
        myTrailIndex = index;
    }

    /// <summary>
    /// This persists the choice and updates both copies. The indexer adds the key even if Start has
    /// not run.
    /// </summary>
    public static void SetBallIndex(int index)
    {
        PlayerPrefs.SetInt(PlayerPrefsConstants.SELECTED_BALL, index);
        myBallIndex = index;
        properties[BALL_INDEX_PROPERTY] = index.ToString();
    }
    public static void SetTrailIndex(int index)
    {
        PlayerPrefs.SetInt(PlayerPrefsConstants.SELECTED_TRAIL, index);
        myTrailIndex = index;
        properties[TRAIL_INDEX_PROPERTY] = index.ToString();
    }
}
