using System;
using System.Collections.Generic;
using Barebones.Networking;

/// <summary>
/// Friends and friend requests of the master (FriendsModule); counts are -1 and lists null on error
/// </summary>
public interface IFriendsDatabase
{
    void GetFriends(string username, Action<List<string>> callback);
    // Senders of the requests that the user received
    void GetFriendRequests(string username, Action<List<string>> callback);
    void GetCountFriends(string username, Action<int> callback);
    void GetCountRequestsFrom(string username, Action<int> callback);
    void GetCountRequestsTo(string username, Action<int> callback);
    // Invalid: no such account; Failed: already requested or friends
    void AddFriendRequest(string from, string to, Action<ResponseStatus> callback);
    // Failed: no request between them
    void AddFriends(string user1, string user2, Action<ResponseStatus> callback);
    // Failed: no such request
    void RemoveRequest(string user1, string user2, Action<ResponseStatus> callback);
    // Failed: not friends
    void RemoveFriends(string user1, string user2, Action<ResponseStatus> callback);
}
