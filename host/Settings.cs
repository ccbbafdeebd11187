/*
 * The settings of a start, from the command line, with loopback defaults: no fixed address is called.
 */
using System;

/// <summary>
/// Multiplayer flags take the next argument as their value. A flag given as the last argument gets
/// null as its value.
/// </summary>
public class Settings
{
    public string Mode = "";
    public int Port = 5000;
    public string Db = "Server=127.0.0.1;Database=minigolf;Uid=minigolf;Pwd=minigolf;Allow User Variables=True";
    public string Spawn;
    public string PrefsPath = "player.prefs";
    public string MasterIp = "127.0.0.1";
    public int MasterPort = 5000;
    public string Name;

    /// <summary>
    /// The arguments are read in one pass. A known flag takes the next argument and skips it. The
    /// first word not starting with "-" sets Mode, and anything else is ignored. For example,
    /// "master --port 6000 x" gives Mode master and Port 6000, and x is ignored.
    /// </summary>
    public static Settings Parse(string[] args)
    {
        var s = new Settings();
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--port": s.Port = int.Parse(value); i++; break;
                case "--db": s.Db = value; i++; break;
                case "--spawn": s.Spawn = value; i++; break;
                case "--prefs": s.PrefsPath = value; i++; break;
                case "--master":
                    // The host is the part before the first colon and the port is the part after
                    // it, so "h:6000" gives MasterIp h and MasterPort 6000.
                    s.MasterIp = value.Split(':')[0]; s.MasterPort = int.Parse(value.Split(':')[1]); i++;
                    break;
                case "--name": s.Name = value; i++; break;
                default:
                    if (s.Mode == "" && !args[i].StartsWith("-")) s.Mode = args[i];
                    break;
            }
        }
        return s;
    }
}
