/*
 * Represents one player waiting in matchmaking: username, network peer, a time value, an Elo
 * rating, and a string property bag read and written by key.
 */
using System.Collections.Generic;
using Barebones.Networking;

public class MatchmakerPlayer 
{
    public readonly IPeer Peer;

    protected Dictionary<string, string> Properties;

    public MatchmakerPlayer(string username, IPeer peer, float time, int elo, Dictionary<string, string> properties = null)
    {
        Username = username;
        Peer = peer;
        Time = time;
        Elo = elo;

        // A null argument becomes an empty dictionary, so the property methods never see a null
        // map. A passed dictionary is stored by reference, so outside changes to it are shared.
        Properties = properties ?? new Dictionary<string, string>();
    }

    public string Username { get; set; }
    public float Time { get; set; }
    public int Elo { get; set; }

    public void SetProperty(string key, string value)
    {
        Properties[key] = value;
    }

    public string GetProperty(string key)
    {
        // A missing key leaves value at its default, so the method returns null instead of
        // throwing.
        Properties.TryGetValue(key, out string value);
        return value;
    }
}
