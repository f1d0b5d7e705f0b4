/*
 * Sends the client's version to the master as text and compares the answer as text. A failed
 * request only logs a warning, and a different answer shows an update dialog.
 */
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;

// Asks the master's VersionControll for its version; another version than the client's asks for an update.
public static class VersionChecker
{
    public static float version = 1f;

    public static void Check()
    {
        var message = Msf.Create.Message((short)MessageCodeMsf.Versioning, version.ToString());
        Msf.Client.Connection.SendMessage(message, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Debug.LogWarning("Version check failed: " + status);
                return;
            }
            string serverVersion = response.AsString();
            // The comparison is by string, so version 1f is sent and expected as "1", and an
            // answer of "1.0" counts as different.
            if (serverVersion != version.ToString())
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("A new version " + serverVersion + " is available, please update the game"));
        });
    }
}
