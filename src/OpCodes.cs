// The master's op codes; the client's names below equal the master's member they pair with.
public enum MessageCodeMsf : short
{
    /// <summary>
    /// After Versioning, each member counts up by one from 5000, so ChangeUserStatus is 5001 and
    /// Message is 5019. Inserting or reordering a name here shifts every later code and breaks the
    /// pairing with the master.
    /// </summary>
    Versioning = 5000, ChangeUserStatus, GetFriends, GetFriendRequests, SendFriendRequest, AcceptFriendRequest,
    DeclineFriendRequest, FriendAdded, RemoveFriend, InviteFriend, ChallengeFriend, ChallengeAccept, ChallengeFailed,
    ChallengeCanceled, JoinQueue, LeaveQueue, GameServerMatchDetails, EloRatingUpdated, KickMemberFromLobby, Message,
    /// <summary>
    /// MemberKicked is set apart at 32073 instead of following Message; it still fits in a short,
    /// whose maximum is 32767.
    /// </summary>
    MemberKicked = 32073
}

public enum MsgOperationCode : short
{
    /// <summary>
    /// Each name takes its number from a MessageCodeMsf member, so both sides share one code per
    /// message; ChallengeDeclinedNotification pairs with ChallengeFailed, as there is no separate
    /// decline code.
    /// </summary>
    FriendChangePacket = MessageCodeMsf.ChangeUserStatus, FriendListPacket = MessageCodeMsf.GetFriends,
    FriendRequestListPacket = MessageCodeMsf.GetFriendRequests, FriendRequestPacket = MessageCodeMsf.SendFriendRequest,
    FriendAddPacket = MessageCodeMsf.FriendAdded, FriendRemovePacket = MessageCodeMsf.RemoveFriend,
    LobbyInviteNotification = MessageCodeMsf.InviteFriend, ChallengeNotification = MessageCodeMsf.ChallengeFriend,
    ChallengeAcceptedNotification = MessageCodeMsf.ChallengeAccept, ChallengeDeclinedNotification = MessageCodeMsf.ChallengeFailed,
    ChallengeCanceledNotification = MessageCodeMsf.ChallengeCanceled
}

public enum MsfOpCodes : short
{
    FriendRequest = MessageCodeMsf.SendFriendRequest, RemoveFriend = MessageCodeMsf.RemoveFriend,
    LobbyInvite = MessageCodeMsf.InviteFriend, KickMemberFromLobby = MessageCodeMsf.KickMemberFromLobby
}

public enum MessageOpCodes : short { CancelChallenge = MessageCodeMsf.ChallengeCanceled }

public static class MsfMessageTypes
{
    /// <summary>
    /// Short constants for calls that take a short op code; the casts keep them equal to the
    /// MessageCodeMsf values, so MemberKicked here is also 32073.
    /// </summary>
    public const short ChangeMyStatus = (short)MessageCodeMsf.ChangeUserStatus, SentChallengeRequest = (short)MessageCodeMsf.ChallengeFriend,
        AcceptChallengeRequest = (short)MessageCodeMsf.ChallengeAccept, DeclineChallengeRequest = (short)MessageCodeMsf.ChallengeFailed,
        JoinQueue = (short)MessageCodeMsf.JoinQueue, LeaveQueue = (short)MessageCodeMsf.LeaveQueue,
        GameServerMatchDetails = (short)MessageCodeMsf.GameServerMatchDetails, EloRatingUpdated = (short)MessageCodeMsf.EloRatingUpdated,
        Message = (short)MessageCodeMsf.Message, MemberKicked = (short)MessageCodeMsf.MemberKicked;
}
