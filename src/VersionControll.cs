using Barebones.MasterServer;

/// <summary>
/// Class that controls the version of the game clients and will force clients to update on incorrect version
/// </summary>
public class VersionControll : ServerModuleBehaviour
{

    /// <summary>
    /// Defaults to 1 unless a version is passed in the startup arguments.
    /// </summary>
    float version = 1f;

    /// <summary>
    /// Initializes the module
    /// </summary>
    public override void Initialize(IServer server)
    {
        // The base module is initialized before the handler is registered.
        base.Initialize(server);

        // Optional, load version from app startup parameters
        if (Msf.Args.IsProvided(Msf.Args.Names.Version))
            version = Msf.Args.GwfVersion;

        // The version is sent as float.ToString(), which follows the current culture. For example,
        // 1.5 becomes "1,5" under a comma-decimal culture.
        server.SetHandler((short)MessageCodeMsf.Versioning, HandleVersionCheck);
    }

    /// <summary>
    /// Handles a client's request to obtain the version number from the server
    /// </summary>
    /// <param name="message">Incomming Message</param>
    private void HandleVersionCheck(Barebones.Networking.IIncommingMessage message)
    {

        // Just responding with a version number
        message.Respond(version.ToString(), Barebones.Networking.ResponseStatus.Success);
    }

}
