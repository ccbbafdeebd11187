using System.Globalization;
using Barebones.MasterServer;
using Barebones.Networking;

public class VersionControll : ServerModuleBehaviour
{
    //The latest version of the app
    public float version = 1.0f;

    public override void Initialize(IServer server)
    {
        base.Initialize(server);

        // Read version from command line arguments.
        // Example: start -version 1.0f
        if (Msf.Args.IsProvided(Msf.Args.Names.Version))
            version = Msf.Args.GwfVersion;

        server.SetHandler(MsgOperationCode.VERSION_CHECK, HandleVersionCheck);
    }

    void HandleVersionCheck(IIncommingMessage message)
    {
        message.Respond(version.ToString(CultureInfo.InvariantCulture), ResponseStatus.Success);
    }
}
