using UnityEngine;
using Barebones.MasterServer;
using Barebones.Networking;
using Barebones.Logging;
using System.Collections.Generic;

/// <summary>
/// Class that handles all friends stuff related to Master Server
/// </summary>
public class FriendsModule : ServerModuleBehaviour {

    /// <summary>
    /// Logger used to print comments
    /// </summary>
    public BmLogger Logger = Msf.Create.Logger(typeof(FriendsModule).Name);
    public LogLevel LogLevel = LogLevel.Info;

    /// <summary>
    /// Reference for database implementation, used for saving and obtaining various data
    /// </summary>
    private IFriendsDatabase Database;

    /// <summary>
    /// Reference for authentication module implementation
    /// </summary>
    public AuthModule authModule;

    /// <summary>
    /// Reference to custom matchmaker
    /// </summary>
    public CustomMatchmaker customMatchmaker;

    /// <summary>
    /// Max number of added friends
    /// </summary>
    public int maxFriends = 50;

    /// <summary>
    /// Max number of sent or received friend requests
    /// </summary>
    public int maxRequests = 50;



    /// <summary>
    /// Both dependencies are optional. A reference assigned in the inspector wins over a scene
    /// search. If no instance exists, the field stays null.
    /// </summary>
    void Awake(){
        AddOptionalDependency<AuthModule>();
        AddOptionalDependency<CustomMatchmaker>();

        authModule = authModule ?? FindObjectOfType<AuthModule>();
        customMatchmaker = customMatchmaker ?? FindObjectOfType<CustomMatchmaker>();

    }

    /// <summary>
    /// Used to setup message handlers for user's requests
    /// </summary>
    public override void Initialize(IServer server){
      // The base module is initialized before the handlers are registered.
      base.Initialize(server);

      // Getting realisation of Friends Database
      Database = Msf.Server.DbAccessors.GetAccessor<IFriendsDatabase>();
      // A missing accessor is only logged. Initialization continues and the handlers are still
      // registered.
      if(Database == null)
      {
          Logger.Error("Friends database implementation was not found");
      }

      // If the auth module was found
      if (authModule != null)
      {
        // Subscribing to login event
        authModule.LoggedIn += OnUserLoggedIn;
        // Subscribing to logout event
        authModule.LoggedOut += OnUserLoggedOut;
      }

      // Setting handler for handlinh user status update requests
      server.SetHandler((short)MessageCodeMsf.ChangeUserStatus, OnUserStatusChanged);
      // Handler for friends list request
      server.SetHandler((short)MessageCodeMsf.GetFriends, OnUserFriendsRequested);
      // Handler for friend requests list request
      server.SetHandler((short)MessageCodeMsf.GetFriendRequests, OnUserFriendRequestsRequested);
      // Handler for sending friend request
      server.SetHandler((short)MessageCodeMsf.SendFriendRequest, HandleSendFriendRequest);
      // Handler for accepting friend request
      server.SetHandler((short)MessageCodeMsf.AcceptFriendRequest, HandlAcceptFriendRequest);
      // Handler for declining request
      server.SetHandler((short)MessageCodeMsf.DeclineFriendRequest, HandlDeclineFriendRequest);
      // Handler for removing user from the friend list
      server.SetHandler((short)MessageCodeMsf.RemoveFriend, HandleRemoveFriend);
      // Handler for challenging a friend
      server.SetHandler((short)MessageCodeMsf.ChallengeFriend, HandleChallengeFriend);

      // Handler for accepted challenge
      server.SetHandler((short)MessageCodeMsf.ChallengeAccept, HandleChallengeAccept);

      // Handler for declined challenge
      server.SetHandler((short)MessageCodeMsf.ChallengeFailed, HandleChallengeDecline);

      // Handler for canceled challenge
      server.SetHandler((short)MessageCodeMsf.ChallengeCanceled, HandleChallengeCanceled);

      // Handler for inviting a friend to a lobby
      server.SetHandler((short)MessageCodeMsf.InviteFriend, HandleInviteFriend);
    }

    /// <summary>
    /// True when the message comes from the logged in user with this username; else answers Unauthorized
    /// </summary>
    private bool IsFromUser(IIncommingMessage message, string username)
    {
        // A peer without a user extension is not logged in and is always refused. The name
        // comparison is exact and case-sensitive.
        var user = message.Peer.GetExtension<IUserExtension>();
        if (user != null && user.Username == username) return true;
        // The refusal is answered here, so callers only need to return when this is false.
        message.Respond("You can only do this for your own account", ResponseStatus.Unauthorized);
        return false;
    }

    /// <summary>
    /// Called when user send invite to other player
    /// </summary>
    /// <param name="message">Incoming Message</param>
    private void HandleInviteFriend(IIncommingMessage message){
      // Only the claimed sender is checked against the caller. The whole packet, including LobbyID
      // and LobbyName, is forwarded unchanged.
      LobbyInvitePacket invitePacket = message.Deserialize(new LobbyInvitePacket());
      if (!IsFromUser(message, invitePacket.UserFrom)) return;

      // If user is logged in
      if (authModule.IsUserLoggedIn(invitePacket.UserTo))
      {
        // Let him know that he was invited
        IMessage inviteMessage = Msf.Create.Message((short)MessageCodeMsf.InviteFriend, invitePacket);
        // The recipient is looked up again after the login check. A logout between the two calls
        // would make this lookup fail.
        authModule.GetLoggedInUser(invitePacket.UserTo).Peer.SendMessage(inviteMessage, DeliveryMethod.ReliableSequenced);
        // Cool beans, the invite was sent successfully
        message.Respond(ResponseStatus.Success);

      }else{
        // Sorry, your friend is asleep
        message.Respond("User is not logged in", ResponseStatus.Failed);
      }
    }

    /// <summary>
    /// Called when a user fires a 'challenge sent' to the server
    /// </summary>
    /// <param name="message"></param>
    private void HandleChallengeFriend(IIncommingMessage message) {

        // A challenge comes from the challenger, so UserFrom must be the caller. The full packet,
        // with the map and hole settings, goes to UserTo.
        ChallengePacket packet = message.Deserialize(new ChallengePacket());
        if (!IsFromUser(message, packet.UserFrom)) return;

        // If user is logged in
        if (authModule.IsUserLoggedIn(packet.UserTo))
        {
            // Let him know that he was challenged
            IMessage challengeMessage = Msf.Create.Message((short)MessageCodeMsf.ChallengeFriend, packet);
            authModule.GetLoggedInUser(packet.UserTo).Peer.SendMessage(challengeMessage, DeliveryMethod.ReliableSequenced);
            // Cool beans, the challenge was sent successfully
            message.Respond(ResponseStatus.Success);

        }
        else
        {
            // Sorry, your friend is asleep, no battles for you
            message.Respond("User is not logged in", ResponseStatus.Failed);
        }

    }


    /// <summary>
    /// Called when user cancels challenge
    /// </summary>
    /// <param name="message"></param>
    private void HandleChallengeCanceled(IIncommingMessage message){

      // Deserializing packet
      ChallengePacket packet = message.Deserialize(new ChallengePacket());

      if(packet == null){
        Logger.Error("Packet is null");
        message.Respond("Can't cancel challenge, because packet is invalid", ResponseStatus.Error);
        return;
      }
      // A cancel is sent by the challenger, so UserFrom is verified.
      if (!IsFromUser(message, packet.UserFrom)) return;

      // If user is logged in
      if (authModule.IsUserLoggedIn(packet.UserTo))
      {
          // Let him know that the challenge was canceled
          IMessage challengeMessage = Msf.Create.Message((short)MessageCodeMsf.ChallengeCanceled, packet);
          // An offline opponent is not treated as an error. The cancel still answers Success
          // below.
          authModule.GetLoggedInUser(packet.UserTo).Peer.SendMessage(challengeMessage, DeliveryMethod.ReliableSequenced);

      }

      // Cool beans, the challenge was canceled successfully
      message.Respond(ResponseStatus.Success);
    }

    /// <summary>
    /// Called when user accepts challenge
    /// </summary>
    /// <param name="message">Incomming Message</param>
    private void HandleChallengeAccept(IIncommingMessage message){

      // Deserializing packet
      ChallengePacket packet = message.Deserialize(new ChallengePacket());

      if(packet == null){
        Logger.Error("Packet is null");
        message.Respond("Can't cancel challenge, because packet is invalid", ResponseStatus.Error);
        return;
      }
      // An accept comes from the challenged user, so UserTo must be the caller. UserFrom is the
      // challenger who gets notified.
      if (!IsFromUser(message, packet.UserTo)) return;

      // If user is logged in
      if (authModule.IsUserLoggedIn(packet.UserFrom))
      {
          // Let him know that the challenge was accepted
          IMessage challengeMessage = Msf.Create.Message((short)MessageCodeMsf.ChallengeAccept, packet.UserTo);
          // The challenger receives only the accepting user's name, not the packet. The match is
          // then started with both live sessions.
          authModule.GetLoggedInUser(packet.UserFrom).Peer.SendMessage(challengeMessage, DeliveryMethod.ReliableSequenced);

          // We can start the match
          customMatchmaker.StartChallenge(packet, authModule.GetLoggedInUser(packet.UserFrom), authModule.GetLoggedInUser(packet.UserTo));

          // Cool beans, the challenge was accepted successfully
          message.Respond(ResponseStatus.Success);
      }
      else
      {
          // Well, too late, your opponent is asleep
          message.Respond("Your opponent is not logged in", ResponseStatus.Failed);
      }

    }

    /// <summary>
    /// Called when user declines challenge
    /// </summary>
    /// <param name="message">Incomming Message</param>
    private void HandleChallengeDecline(IIncommingMessage message) {

        // Deserializing packet
        ChallengePacket packet = message.Deserialize(new ChallengePacket());

        if (packet == null)
        {
            Logger.Error("Packet is null");
            message.Respond("Can't cancel challenge, because packet is invalid", ResponseStatus.Error);
            return;
        }
        // Only the challenged user (UserTo) may decline.
        if (!IsFromUser(message, packet.UserTo)) return;

        // If user is logged in
        if (authModule.IsUserLoggedIn(packet.UserFrom))
        {
            // Let him know that the challenge was declined
            IMessage challengeMessage = Msf.Create.Message((short)MessageCodeMsf.ChallengeFailed, packet.UserTo);
            // As with accept, only the decliner's name is sent to the challenger.
            authModule.GetLoggedInUser(packet.UserFrom).Peer.SendMessage(challengeMessage, DeliveryMethod.ReliableSequenced);
            message.Respond(ResponseStatus.Success);
        }
        else
        {
            // Well, too late, your opponent is asleep
            message.Respond("Your opponent is not logged in", ResponseStatus.Failed);
        }
    }


        /// <summary>
        /// Called when some user decides to remove other user from the friends list,
        /// Removes friendship between 2 users in the database
        /// </summary>
        /// <param name="message">Incomming Message</param>
	    private void HandleRemoveFriend(IIncommingMessage message){

        // Deserializing packet
	      FriendsPacket packet = message.Deserialize(new FriendsPacket());

        // Validating packnet
        if (packet == null || string.IsNullOrEmpty(packet.Friend1) || string.IsNullOrEmpty(packet.Friend2))
        {
          Logger.Error("packet or friend/s are NULL or empty");
          message.Respond(ResponseStatus.Error);
          return;
        }
        // Friend1 is the user removing and must be the caller. Friend2 is the one notified.
        if (!IsFromUser(message, packet.Friend1)) return;


        // Error and Failed both return early. Only the remaining statuses reach the notification
        // to Friend2.
        Database.RemoveFriends(packet.Friend1, packet.Friend2, status =>
        {
          // If something wrong is happened
          if (status == ResponseStatus.Error)
          {
            message.Respond("Something went wrong, can't remove friend", ResponseStatus.Error);
            return;
          }

          // If users are not friends
          if (status == ResponseStatus.Failed)
          {
            // Not being friends is answered with Error status, not Failed.
            message.Respond("You are not friends", ResponseStatus.Error);
            return;
          }

          // If friend was removed successfully
          if (status == ResponseStatus.Success)
          {
            // send response
            message.Respond(ResponseStatus.Success);
          }

          // if account2 is logged in
          if (authModule.IsUserLoggedIn(packet.Friend2))
          {
              // Then notify user about being removed by another account
              IMessage message2 = Msf.Create.Message((short)MessageCodeMsf.RemoveFriend, packet.Friend1);
              // Friend2 receives Friend1's name so the entry can be dropped from their list.
              authModule.GetLoggedInUser(packet.Friend2).Peer.SendMessage(message2, DeliveryMethod.ReliableSequenced);
          }
        });

    }

        /// <summary>
        /// Called when some user decides to decline pending incomming friend request
        /// </summary>
        /// <param name="message">Incomming message</param>
	    private void HandlDeclineFriendRequest(IIncommingMessage message){

        // Deserializing packet
	      FriendsPacket packet = message.Deserialize(new FriendsPacket());

        // Validating packnet
        if (packet == null || string.IsNullOrEmpty(packet.Friend1) || string.IsNullOrEmpty(packet.Friend2))
        {
          Logger.Error("packet or friend/s are NULL or empty");
          message.Respond(ResponseStatus.Error);
          return;
        }
        // Friend1 sent the request and Friend2 received it. Only the receiver may decline, so
        // Friend2 must be the caller.
        if (!IsFromUser(message, packet.Friend2)) return;


        Database.RemoveRequest(packet.Friend1, packet.Friend2, status =>
        {
          // If something wrong is happened
          if (status == ResponseStatus.Error)
          {
            message.Respond("Something went wrong, can't decline request", ResponseStatus.Error);
            return;
          }

          // If request does not exist
          if (status == ResponseStatus.Failed)
          {
            // A missing request is answered with Failed. Database errors are answered with Error.
            message.Respond("Friend reques does not exist!", ResponseStatus.Failed);
            return;
          }

          // If request was removed successfully
          if (status == ResponseStatus.Success)
          {
            // send response
            message.Respond(ResponseStatus.Success);
          }
        });

    }

    /// <summary>
    /// Called when some user decides to accept pending incomming friend request
    /// </summary>
    /// <param name="message">Incomming Message</param>
    private void HandlAcceptFriendRequest(IIncommingMessage message)
    {
        // Deserializing packet
        FriendsPacket packet = message.Deserialize(new FriendsPacket());

        // Validating packnet
        if (packet == null || string.IsNullOrEmpty(packet.Friend1) || string.IsNullOrEmpty(packet.Friend2))
        {
            Logger.Error("packet or friend/s are NULL or empty");
            message.Respond(ResponseStatus.Error);
            return;
        }
        // Only the receiver of the request (Friend2) may accept it.
        if (!IsFromUser(message, packet.Friend2)) return;

        // The steps run in order: the accepter's friend count, then the requester's, then the
        // insert. Each step starts only inside the previous callback, and -1 means a database
        // error. The limit uses >=. With maxFriends = 50, a user at 49 can accept and reaches 50,
        // but a user at 50 cannot.
        Database.GetCountFriends(packet.Friend2, countFriends =>
        {

            // If returned error
            if (countFriends == -1)
            {
                Logger.Error("Friends count error, count is -1");
                message.Respond("Something went wrong, try again later", ResponseStatus.Error);
                return;
            }
            // If account has reached maximum friends count
            if (countFriends >= maxFriends)
            {
                Logger.Info("You can't accept friend request, because you reached maximum added friends USER - " + packet.Friend2);
                message.Respond("You can't accept friend request, because you reached maximum added friends", ResponseStatus.Failed);
                return;
            }
            // The requester's count is checked as well, so neither side can go past maxFriends.
            Database.GetCountFriends(packet.Friend1, countFriends2 =>
            {

                // If returned error
                if (countFriends2 == -1)
                {
                    Logger.Error("Friends count error, count is -1");
                    message.Respond("Something went wrong, try again later", ResponseStatus.Error);
                    return;
                }
                // If sender has reached maximum friends count
                if (countFriends2 >= maxFriends)
                {
                    Logger.Info("You can't accept friend request, because user reached maximum added friends USER - " + packet.Friend2);
                    message.Respond("You can't accept friend request, because user reached maximum added friends", ResponseStatus.Failed);
                    return;
                }

                // Failed here means the two users are already friends.
                Database.AddFriends(packet.Friend1, packet.Friend2, status =>
                {
                    // If something wrong is happened
                    if (status == ResponseStatus.Error)
                    {
                        message.Respond("Something went wrong, can't add friend", ResponseStatus.Error);
                        return;
                    }

                    // If users are already friends
                    if (status == ResponseStatus.Failed)
                    {
                        message.Respond("You are already friends!", ResponseStatus.Failed);
                        return;
                    }

                    // If friend was added successfully
                    if (status == ResponseStatus.Success)
                    {
                        // send response
                        FriendPacket friendPacket = new FriendPacket();
                        // One packet serves both notifications. Username and Status are set again
                        // before the second message is created.
                        IMessage message2;
                        // if account2 is logged in
                        if (authModule.IsUserLoggedIn(packet.Friend2))
                        {
                            //then notify user about added friend
                            friendPacket.Username = packet.Friend1;
                            // The status sent is the other user's live session status, or Offline
                            // when they are not logged in.
                            if (authModule.IsUserLoggedIn(packet.Friend1))
                            {
                                friendPacket.Status = authModule.GetLoggedInUser(packet.Friend1).Status;
                            }
                            else
                            {
                                friendPacket.Status = FriendStatus.Offline;
                            }
                            message2 = Msf.Create.Message((short)MessageCodeMsf.FriendAdded, friendPacket);
                            authModule.GetLoggedInUser(packet.Friend2).Peer.SendMessage(message2, DeliveryMethod.ReliableSequenced);
                        }


                        // if account1 is logged in
                        if (authModule.IsUserLoggedIn(packet.Friend1))
                        {
                            //then notify user about added friend
                            friendPacket.Username = packet.Friend2;
                            if (authModule.IsUserLoggedIn(packet.Friend2))
                            {
                                friendPacket.Status = authModule.GetLoggedInUser(packet.Friend2).Status;
                            }
                            else
                            {
                                friendPacket.Status = FriendStatus.Offline;
                            }
                            message2 = Msf.Create.Message((short)MessageCodeMsf.FriendAdded, friendPacket);
                            authModule.GetLoggedInUser(packet.Friend1).Peer.SendMessage(message2, DeliveryMethod.ReliableSequenced);
                        }



                        // The accepter gets a response only after both online parties have been
                        // notified.
                        message.Respond(ResponseStatus.Success);
                    }
                });
            });
        });
    }

    /// <summary>
    /// Called when user wants to send friend request to other user
    /// </summary>
    /// <param name="message">Incomming Message</param>
    private void HandleSendFriendRequest(IIncommingMessage message)
    {
        // Deserializing packet
        FriendsPacket packet = message.Deserialize(new FriendsPacket());

        // Validating packnet
        if (packet == null || string.IsNullOrEmpty(packet.Friend1) || string.IsNullOrEmpty(packet.Friend2))
        {
            Logger.Error("packet or friend/s are NULL or empty");
            message.Respond(ResponseStatus.Error);
            return;
        }
        // Friend1 is the sender and must be the caller.
        if (!IsFromUser(message, packet.Friend1)) return;



        // The checks run in order: the sender's pending sent requests, the receiver's pending
        // received requests, the sender's friend count, then the insert. maxRequests applies to
        // each direction separately. For example, a user can hold 50 sent and 50 received
        // requests.
        Database.GetCountRequestsFrom(packet.Friend1, countFrom =>
        {

            // If returned error
            if(countFrom == -1)
            {
                Logger.Error("Requests from error, count is -1");
                message.Respond("Something went wrong, try again later", ResponseStatus.Error);
                return;
            }
            // If account has reached maximum sent requests count
            if(countFrom >= maxRequests)
            {
                Logger.Info("You can't send friend request, because you reached maximum sent friend requests USER - " + packet.Friend1);
                message.Respond("You can't send friend request, because you reached maximum sent friend requests", ResponseStatus.Failed);
                return;
            }
            Database.GetCountRequestsTo(packet.Friend2, countTo =>
            {

                // If returned error
                if (countTo == -1)
                {
                    Logger.Error("Requests to error, count is -1");
                    message.Respond("Something went wrong, try again later", ResponseStatus.Error);
                    return;
                }
                // If receiver has reached maximum received requests count
                if (countTo >= maxRequests)
                {
                    Logger.Info("User can't receive request, because he reached maximum received friend requests USER - " + packet.Friend2);
                    message.Respond("User can't receive request, because he reached maximum received friend requests", ResponseStatus.Failed);
                    return;
                }

                Database.GetCountFriends(packet.Friend1, countFriends =>
                {

                    // If returned error
                    if (countFriends == -1)
                    {
                        Logger.Error("Friends count error, count is -1");
                        message.Respond("Something went wrong, try again later", ResponseStatus.Error);
                        return;
                    }
                    // If account has reached maximum friends count
                    if (countFriends >= maxFriends)
                    {
                        Logger.Info("You can't send friend request, because you reached maximum added friends USER - " + packet.Friend2);
                        message.Respond("You can't send friend request, because you reached maximum added friends", ResponseStatus.Failed);
                        return;
                    }

                    // Failed covers a duplicate request or existing friends. Invalid means the
                    // receiver is unknown and is still answered as Failed.
                    Database.AddFriendRequest(packet.Friend1, packet.Friend2, status =>
                    {
                        // If something wrong is happened
                        if (status == ResponseStatus.Error)
                        {
                            message.Respond("Something went wrong, can't send friend request", ResponseStatus.Error);
                            return;
                        }

                        // If request was already sent or users are already friends
                        if (status == ResponseStatus.Failed)
                        {
                            message.Respond("You already sent friend request or you are already friends!", ResponseStatus.Failed);
                            return;
                        }

                        // If receiver does not exist
                        if (status == ResponseStatus.Invalid)
                        {
                            message.Respond("This user does not exist or has never played this game!", ResponseStatus.Failed);
                            return;
                        }

                        // If request was added successfully
                        if (status == ResponseStatus.Success)
                        {
                            // if account2 is logged in
                            if (authModule.IsUserLoggedIn(packet.Friend2))
                            {
                                // then notify second account about received friend request
                                IMessage message2 = Msf.Create.Message((short)MessageCodeMsf.SendFriendRequest, packet.Friend1);
                                // An online receiver gets the sender's name under the
                                // SendFriendRequest code.
                                authModule.GetLoggedInUser(packet.Friend2).Peer.SendMessage(message2, DeliveryMethod.ReliableSequenced);
                            }
                            // send response
                            message.Respond(ResponseStatus.Success);
                        }
                    });
                });
            });
        });
    }

    /// <summary>
    /// Called when user changes his status,
    /// Notifies all friends, if any of them is logged in
    /// </summary>
    /// <param name="message">Incomming Message</param>
    private void OnUserStatusChanged(IIncommingMessage message) {

      // The new status is stored on the session before the database lookup. It stays set even when
      // loading the friends fails.
      FriendPacket packet = message.Deserialize(new FriendPacket());
      if (!IsFromUser(message, packet.Username)) return;
      // Kept on the user, so friend lists asked for later show it
      authModule.GetLoggedInUser(packet.Username).Status = packet.Status;

      // Getting list of this account's friends
      Database.GetFriends(packet.Username, (friends) => {

        // If returned value is null
        if (friends == null) {
          // Only the database lookup can fail here. The status change has already been applied.
          message.Respond("Error while getting your friends!", ResponseStatus.Failed);
          Logger.Error("Friends response list is NULL");
          return;
        }

        // notifying friends
        NotifyAllFriendsStatus(packet.Username, friends, packet.Status);

        // sending success response to user
        message.Respond(ResponseStatus.Success);
      });

    }

    /// <summary>
    /// Called when user requests the list of his pending friend requests
    /// </summary>
    /// <param name="message">Incomming Message</param>
    private void OnUserFriendRequestsRequested(IIncommingMessage message) {

      // The message body is just a username, and it must be the caller's own.
      string username = message.AsString();
      if (!IsFromUser(message, username)) return;

      // Getting list of this account's friend requests
      Database.GetFriendRequests(username, (requests) => {

        // If returned value is null
        if (requests == null) {
          Logger.Error("Friends response list is NULL");
          message.Respond(ResponseStatus.Failed);
          return;
        }

        // The list is sent as plain names with no status. Pending requests carry only the sender.
        List<string> requestPackets = new List<string>();

        // Filling response data
        foreach (string request in requests)
        {
            requestPackets.Add(request);
        }

        // Returning to the client
        message.Respond(requestPackets.ToBytes(), ResponseStatus.Success);
      });
    }

    /// <summary>
    /// Called when user requests the list of his friends with their statuses
    /// </summary>
    /// <param name="message">Incomming Message</param>
    private void OnUserFriendsRequested(IIncommingMessage message) {

      string username = message.AsString();
      if (!IsFromUser(message, username)) return;

      // Getting list of this account's friends
      Database.GetFriends(username, (friends) => {

        // If returned value is null
        if (friends == null) {
          Logger.Error("Friends response list is NULL");
          message.Respond(ResponseStatus.Failed);
          return;
        }

        // Each friend's status comes from their live session. Friends without a session are
        // reported as Offline.
        List<FriendPacket> friendPackets = new List<FriendPacket>();

        // Filling response data
        foreach (string friend in friends)
        {
          friendPackets.Add(new FriendPacket
          {
            Username = friend,
            Status = authModule.IsUserLoggedIn(friend)? authModule.GetLoggedInUser(friend).Status: FriendStatus.Offline
          });
        }

        // Returning to the client
        message.Respond(friendPackets.ToBytes(), ResponseStatus.Success);
      });
    }

    /// <summary>
    /// Called when the account is logged out, sets offline status and notifies user's friends
    /// </summary>
    /// <param name="account">Disconnected account</param>
    private void OnUserLoggedOut(IUserExtension account)
    {
      // The session is marked Offline at once. Friends are notified only after the database
      // replies. A null list skips the notification.
      Logger.Info("User logged out " + account.Username);

      // Changing user status to Offline
      account.Status = FriendStatus.Offline;

      // Getting list of this account's friends
      Database.GetFriends(account.Username, (friends) => {

        // If returned value is null
        if (friends == null)
        {
          Logger.Error("Friends response list is NULL");
          return;
        }

        // notifying friends
        NotifyAllFriendsStatus(account.Username, friends, FriendStatus.Offline);

      });
    }



    /// <summary>
    /// Called when the account is logged in, sets online status and notifies user's friends
    /// </summary>
    /// <param name="account">Newly logged in account</param>
    private void OnUserLoggedIn(IUserExtension account)
    {

      // Changing user status to Online
      account.Status = FriendStatus.Online;

      // Getting list of this account's friends
      Database.GetFriends(account.Username, (friends) => {

        // If returned value is null
        if (friends == null)
        {
          Logger.Error("Friends response list is NULL");
          return;
        }

        // notifying friends
        NotifyAllFriendsStatus(account.Username, friends, FriendStatus.Online);

      });

    }

    /// <summary>
    /// Sends a notification to all freinds of 'user' with new status
    /// </summary>
    private void NotifyAllFriendsStatus(string user, List<string> friends, FriendStatus status) {

      // Callers must pass a non-null list. Only friends with a live session get a message. The
      // others see the status through GetFriends later.
      Logger.Info("Notifying friends of user '" + user + "', count: " + friends.Count + ", status: " + status);

      // filling response data
      foreach (string friend in friends)
      {
        // Checking if freind is online
        if (authModule.IsUserLoggedIn(friend))
        {
          // A new packet is built for each friend.
          FriendPacket packet = new FriendPacket
          {
            Username = user,
            Status = status
          };

          // Prepairing message to send
          IMessage message = Msf.Create.Message((short)MessageCodeMsf.ChangeUserStatus, packet);
          // Notifying client about friend's new status
          authModule.GetLoggedInUser(friend).Peer.SendMessage(message, DeliveryMethod.ReliableSequenced);
        }
      }
    }

}
