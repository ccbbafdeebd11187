using UnityEngine;
using Barebones.MasterServer;
using Barebones.Networking;

public class LevelPairs : MonoBehaviour
{
    /// <summary>
    /// Dva rady, levelejpairs[0,x] su levele na hru a levelpairs[1,x] priradena slucka pre lobby
    /// </summary>
    public static int[,] levelPairs = new[,] {
        {  1,        2,     2,      3,     3,      3,      3,      2,      3,      2,     3,       3,     3,      2,      5,     4,     2,      5,      51 }, // Level
        {  4,        2,     5,      5,     6,      7,      5,      4,      4,      3,     4,       5,     4,      6,      5,     4,     3,      6,      82 }, // Hole
        };

    // Use this for initialization
    void Start()
    {
        SetUpScoreboard();
    }

    /// <summary>
    /// Inicializacia scoreboardu
    /// </summary>
    private void SetUpScoreboard()
    {

    }
}
