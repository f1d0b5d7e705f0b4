/*
 * Builds the lobby that the master server creates for the "Classic" type. Classic makes a single
 * team of 2 to 6 players and a config with only ready-based starting, then wraps both in a
 * CustomBaseLobby. The lobby gets its id from the module and its name from the request properties,
 * takes all request properties, and gets a "random" true/false control. ExtractLobbyName falls
 * back to DefaultName when no name was sent.
 */
using System.Collections.Generic;
using Barebones.MasterServer;

public class LobbyFactories
{
    public const string CLASSIC_LOBBY = "Classic";
    public const string DUEL = "Duel";
    public const string CHALLENGE = "Challenge";
    
    /// <summary>
    /// Args [Name, MaxPlayers]
    /// </summary>
    public static ILobby Classic(LobbiesModule module, Dictionary<string, string> properties, Barebones.Networking.IPeer creator)
    {
        // The only team in the lobby, so the lobby as a whole holds 2 to 6 players.
        var team = new LobbyTeam("Team")
        {
            MaxPlayers = 6,
            MinPlayers = 2
        };

        // With manual start off and StartGameWhenAllReady on, the game starts only once every
        // member is ready.
        var lobbyParams = new LobbyConfig ()
        {
            EnableTeamSwitching = false,
            PlayAgainEnabled = false,
            AllowJoiningWhenGameIsLive = false,
            StartGameWhenAllReady = true,
            EnableManualStart = false,
            AllowPlayersChangeLobbyProperties = false
        };

        var lobby = new CustomBaseLobby(module.GenerateLobbyId(), new[] { team }, module, lobbyParams)
        {
            Name = ExtractLobbyName(properties)
        };

        // pozor na pouzivanie velkeho dict s roznymi hodnotami pri create lobby 
        lobby.SetLobbyProperties(properties);
        
        // The control's options are the strings "true" and "false", with "false" as the starting
        // value. Clients read this key back with bool.Parse.
        lobby.AddControl (new LobbyPropertyData
        {
            Label = "Random",
            Options = new List<string>
            {
                "true",
                "false",
            },
            PropertyKey = "random"
                
        }, "false");
        
        return lobby;
    }


    /// <summary>
    /// Public and static, so changing it changes the fallback name for every lobby created after
    /// that.
    /// </summary>
    public static string DefaultName = "Untitled Lobby";

    /// <summary>
    /// Example: properties without MsfDictKeys.LobbyName give "Untitled Lobby"; with the key, its
    /// value is returned as it is, even when that value is empty.
    /// </summary>
    public static string ExtractLobbyName(Dictionary<string, string> properties)
    {
        return !properties.ContainsKey(MsfDictKeys.LobbyName) ? DefaultName : properties[MsfDictKeys.LobbyName];
    }
}
