/*
 * Stores friendships and friend requests in a MySQL database through MySqlConnector, and answers
 * each call by invoking its callback at once with the result. Each query opens its own connection
 * through Run, which binds the two usernames as @a and @b and turns any exception into an error
 * value. Accepting a request deletes it in either direction and inserts both rows of the
 * friendship, and removing a friendship deletes both rows.
 */
using System;
using System.Collections.Generic;
using Barebones.Networking;
using MySqlConnector;
using UnityEngine;

/// <summary>
/// Friends and friend requests in MariaDB (src/minigolf.sql); a friendship is two rows, one for each side
/// </summary>
public class FriendsDbMySQL : IFriendsDatabase
{
    private readonly string connectionString;

    public FriendsDbMySQL(string connectionString)
    {
        this.connectionString = connectionString;
    }

    // Runs the work on a command with @a and @b set; the error value when the database fails
    private T Run<T>(T error, string a, string b, Func<MySqlCommand, T> work)
    {
        try
        {
            using var connection = new MySqlConnection(connectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            // Both names are bound on every command, so one query text can use @a, @b or both.
            command.Parameters.AddWithValue("@a", a);
            command.Parameters.AddWithValue("@b", b);
            return work(command);
        }
        catch (Exception e)
        {
            // The exception is logged and not rethrown, so callers receive -1, null or
            // ResponseStatus.Error instead.
            Debug.LogError("FriendsDbMySQL: " + e.Message);
            return error;
        }
    }

    private static int Execute(MySqlCommand command, string sql)
    {
        command.CommandText = sql;
        // Returns the affected row count, which callers compare with zero.
        return command.ExecuteNonQuery();
    }

    private static int Count(MySqlCommand command, string sql)
    {
        command.CommandText = sql;
        // Converts the count from whatever numeric type the driver returns to int.
        return Convert.ToInt32(command.ExecuteScalar());
    }

    private List<string> Names(string sql, string username)
    {
        // A database failure gives null rather than an empty list, so the callbacks of GetFriends
        // and GetFriendRequests can receive null.
        return Run(null, username, null, c =>
        {
            c.CommandText = sql;
            var names = new List<string>();
            using var reader = c.ExecuteReader();
            while (reader.Read()) names.Add(reader.GetString(0));
            return names;
        });
    }

    public void GetFriends(string username, Action<List<string>> callback)
    {
        // Friendships are stored both ways, so the user2 values of rows where user1 is the user
        // list every friend.
        callback(Names("SELECT user2 FROM friends WHERE user1 = @a ORDER BY user2", username));
    }

    public void GetFriendRequests(string username, Action<List<string>> callback)
    {
        callback(Names("SELECT sender FROM friend_requests WHERE receiver = @a ORDER BY sender", username));
    }

    public void GetCountFriends(string username, Action<int> callback)
    {
        // Yields -1 when the database fails, as do the other counts.
        callback(Run(-1, username, null, c => Count(c, "SELECT COUNT(*) FROM friends WHERE user1 = @a")));
    }

    public void GetCountRequestsFrom(string username, Action<int> callback)
    {
        callback(Run(-1, username, null, c => Count(c, "SELECT COUNT(*) FROM friend_requests WHERE sender = @a")));
    }

    public void GetCountRequestsTo(string username, Action<int> callback)
    {
        callback(Run(-1, username, null, c => Count(c, "SELECT COUNT(*) FROM friend_requests WHERE receiver = @a")));
    }

    public void AddFriendRequest(string from, string to, Action<ResponseStatus> callback)
    {
        // Checks in order: a missing receiver account gives Invalid; sending to oneself, an
        // existing friendship, or a pending request in either direction gives Failed; otherwise
        // the request row is inserted.
        callback(Run(ResponseStatus.Error, from, to, c =>
            Count(c, "SELECT COUNT(*) FROM accounts WHERE username = @b") == 0 ? ResponseStatus.Invalid
            : from == to || Count(c, "SELECT (SELECT COUNT(*) FROM friends WHERE user1 = @a AND user2 = @b)"
                + " + (SELECT COUNT(*) FROM friend_requests WHERE sender = @a AND receiver = @b OR sender = @b AND receiver = @a)") > 0
                ? ResponseStatus.Failed
            : Execute(c, "INSERT INTO friend_requests (sender, receiver) VALUES (@a, @b)") > 0 ? ResponseStatus.Success : ResponseStatus.Failed));
    }

    public void AddFriends(string user1, string user2, Action<ResponseStatus> callback)
    {
        // Succeeds only if a pending request between the two existed in either direction. INSERT
        // IGNORE skips rows already present, so the result is Success when at least one of the two
        // rows is new.
        callback(Run(ResponseStatus.Error, user1, user2, c =>
            Execute(c, "DELETE FROM friend_requests WHERE sender = @a AND receiver = @b OR sender = @b AND receiver = @a") == 0
                ? ResponseStatus.Failed
            : Execute(c, "INSERT IGNORE INTO friends (user1, user2) VALUES (@a, @b), (@b, @a)") > 0 ? ResponseStatus.Success : ResponseStatus.Failed));
    }

    public void RemoveRequest(string user1, string user2, Action<ResponseStatus> callback)
    {
        // Deletes the request whichever side sent it, and gives Failed when there was none.
        callback(Run(ResponseStatus.Error, user1, user2, c =>
            Execute(c, "DELETE FROM friend_requests WHERE sender = @a AND receiver = @b OR sender = @b AND receiver = @a") > 0
                ? ResponseStatus.Success : ResponseStatus.Failed));
    }

    public void RemoveFriends(string user1, string user2, Action<ResponseStatus> callback)
    {
        // Deletes both rows of the friendship, and gives Failed when the two were not friends.
        callback(Run(ResponseStatus.Error, user1, user2, c =>
            Execute(c, "DELETE FROM friends WHERE user1 = @a AND user2 = @b OR user1 = @b AND user2 = @a") > 0
                ? ResponseStatus.Success : ResponseStatus.Failed));
    }
}
