/*
 * Handles requests on the master server to join and leave the 1, 9 and 18 hole queues and to kick
 * lobby members, and starts challenge matches. When a queue reaches PlayersPerMatch users, the
 * earliest ones are taken out, a game server is started for their usernames, and each player is
 * sent the match details with its port. Challenges take the same path one frame later. When a game
 * server reports its end, the ratings for that hole count are updated, and each updated player
 * still logged in is sent their new statistics.
 */
using System.Collections.Generic;
using System.Linq;
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;

/// <summary>
/// Queues for 1, 9 and 18 hole matches and challenges: starts their game servers and rates the finished matches
/// </summary>
public class CustomMatchmaker : ServerModuleBehaviour
{
    /// <summary>
    /// Queue length that starts a match; the first this many users in a queue play together.
    /// </summary>
    public int PlayersPerMatch = 2;
    /// <summary>
    /// pocet map (edicii), z ktorych sa vyberie mapa zapasu z fronty
    /// </summary>
    public int pocetEdicii = 1;
    public AuthModule authModule;
    private LobbiesModule lobbiesModule;

    /// <summary>
    /// The keys are the texts a client sends to join; a key is also parsed as the match's hole
    /// count.
    /// </summary>
    private readonly Dictionary<string, List<IUserExtension>> queues = new Dictionary<string, List<IUserExtension>>
    {
        { "1", new List<IUserExtension>() }, { "9", new List<IUserExtension>() }, { "18", new List<IUserExtension>() }
    };
    private readonly System.Random random = new System.Random();

    void Awake()
    {
        AddOptionalDependency<AuthModule>();
        // A reference set in the inspector wins; otherwise the scene's AuthModule is used.
        authModule = authModule ?? FindObjectOfType<AuthModule>();
    }

    public override void Initialize(IServer server)
    {
        base.Initialize(server);
        // Logging out drops the user from every queue, so nobody who has left is matched.
        authModule.LoggedOut += LeaveQueues;
        server.SetHandler((short)MessageCodeMsf.JoinQueue, HandleJoinQueue);
        server.SetHandler((short)MessageCodeMsf.LeaveQueue, HandleLeaveQueue);
        lobbiesModule = FindObjectOfType<LobbiesModule>();
        lobbiesModule.RegisterFactory(LobbyFactories.CLASSIC_LOBBY, LobbyFactories.Classic);
        server.SetHandler((short)MessageCodeMsf.KickMemberFromLobby, HandleKickMember);
    }

    // Only the lobby's master may kick; the kick message goes out while the member still has a seat.
    private void HandleKickMember(IIncommingMessage message)
    {
        var packet = message.Deserialize(new LobbyKickMemberPacket());
        var user = message.Peer.GetExtension<IUserExtension>();
        // Fails unless the lobby exists, the sender is logged in, the sender's username is the
        // lobby's game master's, and the named member is in that lobby.
        if (!lobbiesModule.Lobbies.TryGetValue(packet.LobbyID, out var lobby) || user == null || lobby.GameMaster?.Username != user.Username
            || !lobby.Members.TryGetValue(packet.MemberName, out var member))
        {
            message.Respond("Only the lobby master can kick a member of the lobby", ResponseStatus.Failed);
            return;
        }
        ((CustomBaseLobby)lobby).OnMemberKick(packet);
        lobby.RemovePlayer(member.Peer);
        message.Respond(ResponseStatus.Success);
    }

    private void HandleJoinQueue(IIncommingMessage message)
    {
        var user = message.Peer.GetExtension<IUserExtension>();
        if (user == null || !queues.TryGetValue(message.AsString(), out var queue))
        {
            message.Respond("Not logged in or no such queue", ResponseStatus.Failed);
            return;
        }
        // Leaving first keeps each user in at most one queue, once, even after joining again.
        LeaveQueues(user);
        queue.Add(user);
        message.Respond(ResponseStatus.Success);
        // The joining user is answered before a match is possibly started.
        if (queue.Count < PlayersPerMatch) return;

        var players = queue.GetRange(0, PlayersPerMatch);
        queue.RemoveRange(0, PlayersPerMatch);
        // The queue name was already checked as a key, so it parses; the map index runs from 0 to
        // pocetEdicii minus one, for example always 0 when pocetEdicii is 1.
        StartMatch(players, MatchType.Normal, int.Parse(message.AsString()), "map " + random.Next(pocetEdicii));
    }

    private void HandleLeaveQueue(IIncommingMessage message)
    {
        LeaveQueues(message.Peer.GetExtension<IUserExtension>());
        message.Respond(ResponseStatus.Success);
    }

    private void LeaveQueues(IUserExtension user)
    {
        // A user who is in no queue leaves every queue unchanged.
        foreach (var queue in queues.Values) queue.Remove(user);
    }

    public void StartChallenge(ChallengePacket packet, IUserExtension from, IUserExtension to)
    {
        // Next frame, as a spawned server would come: FriendsModule answers the accept first, so the
        // accepting client opens its wait (MSFClientController.StartChallenge) before the match details.
        StartCoroutine(StartChallengeNextFrame(packet, from, to));
    }

    private System.Collections.IEnumerator StartChallengeNextFrame(ChallengePacket packet, IUserExtension from, IUserExtension to)
    {
        yield return null;
        StartMatch(new List<IUserExtension> { from, to }, MatchType.Challenge, packet.PocetJamiek,
            $"map {packet.MapIndex}, start hole {packet.HoleIndex}, random {packet.IsRandom}");
    }

    private void StartMatch(List<IUserExtension> players, MatchType type, int holes, string settings)
    {
        // The end callback carries this match's hole count, so the rating update uses the matching
        // Elo column.
        var server = GameServerStandIn.Start(players.Select(p => p.Username).ToList(), (s, winner) => OnMatchEnded(s, winner, holes));
        Debug.Log($"CustomMatchmaker | {type} match of {holes} holes, {settings}, on port {server.Port}: {string.Join(", ", server.Players)}");
        // The server's port goes out as both the assigned port and the game port.
        var details = new GameServerMatchDetailsPacket { MachineId = "127.0.0.1", AssignedPort = server.Port, GamePort = server.Port, Type = type };
        foreach (var player in players)
            player.Peer.SendMessage(Msf.Create.Message((short)MessageCodeMsf.GameServerMatchDetails, details), DeliveryMethod.ReliableSequenced);
    }

    private void OnMatchEnded(GameServerStandIn server, string winner, int holes)
    {
        Debug.Log($"CustomMatchmaker | match on port {server.Port} ended, winner {winner}");
        // Every player on the server is rated, but only those still logged in get the new
        // statistics sent.
        foreach (var packet in Msf.Server.DbAccessors.GetAccessor<EloDbMySQL>().UpdateRatings(server.Players, winner, holes))
            if (authModule.IsUserLoggedIn(packet.Username))
                authModule.GetLoggedInUser(packet.Username).Peer.SendMessage(
                    Msf.Create.Message((short)MessageCodeMsf.EloRatingUpdated, packet), DeliveryMethod.ReliableSequenced);
    }
}
