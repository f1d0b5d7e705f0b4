/*
 * A lobby that can tell all of its members that one was kicked.
 */
using Barebones.MasterServer;
using Barebones.Networking;
using System.Collections.Generic;

public class CustomBaseLobby : BaseLobby
{
    private const short KickMemberOpCode = MsfMessageTypes.MemberKicked;

    public CustomBaseLobby(int lobbyId, IEnumerable<LobbyTeam> teams, LobbiesModule module, LobbyConfig config) : base(lobbyId, teams, module, config)
    {
    }

    /// <summary>
    /// The packet is broadcast to every member of the lobby under the MemberKicked message type.
    /// </summary>
    public void OnMemberKick(LobbyKickMemberPacket packet)
    {
        Broadcast(MessageHelper.Create(KickMemberOpCode, packet));
    }
}
