using System;
using System.Collections.Generic;
using System.Linq;
using Barebones.MasterServer;
using MySqlConnector;

/// <summary>
/// Accounts with their statistics in MariaDB (src/minigolf.sql); the keys are the table's columns
/// </summary>
public class EloDbMySQL : IAccountsDatabase
{
    public const string TOTAL_GAMES = "total_games", WON_GAMES = "won_games", ELO1 = "elo1", ELO9 = "elo9", ELO18 = "elo18";
    public const int START_ELO = 1000, K = 32;

    private readonly string connectionString;

    public EloDbMySQL(string connectionString)
    {
        this.connectionString = connectionString;
    }

    // Runs the work on sql with @p0, @p1, ... set to the values
    private T Run<T>(Func<MySqlCommand, T> work, string sql, params object[] values)
    {
        using var connection = new MySqlConnection(connectionString);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
        return work(command);
    }

    /// <summary>
    /// The account's statistics; the account is made on the first login
    /// </summary>
    public Dictionary<string, string> GetOrCreateAccount(string username)
    {
        Run(c => c.ExecuteNonQuery(), "INSERT IGNORE INTO accounts (username, total_games, won_games, elo1, elo9, elo18) VALUES (@p0, 0, 0, @p1, @p1, @p1)",
            username, START_ELO);
        return Account(username);
    }

    // The account's statistics, by column
    private Dictionary<string, string> Account(string username)
    {
        return Run(c =>
        {
            using var reader = c.ExecuteReader();
            reader.Read();
            var account = new Dictionary<string, string>();
            for (int i = 0; i < reader.FieldCount; i++) account[reader.GetName(i)] = reader.GetInt32(i).ToString();
            return account;
        }, "SELECT total_games, won_games, elo1, elo9, elo18 FROM accounts WHERE username = @p0", username);
    }

    /// <summary>
    /// Counts a finished match of the given hole count (1, 9 or 18) for its players: Elo against the
    /// others' mean rating (winner null: a draw), a game for everyone, a win for the winner
    /// </summary>
    public List<EloRatingPacket> UpdateRatings(IList<string> players, string winner, int holes)
    {
        string column = holes == 1 ? ELO1 : holes == 9 ? ELO9 : ELO18;
        var ratings = players.Select(p => int.Parse(GetOrCreateAccount(p)[column])).ToList();
        var packets = new List<EloRatingPacket>();
        for (int i = 0; i < players.Count; i++)
        {
            double opponents = players.Count > 1 ? (ratings.Sum() - ratings[i]) / (double)(players.Count - 1) : ratings[i];
            double expected = 1 / (1 + Math.Pow(10, (opponents - ratings[i]) / 400));
            double score = winner == null ? 0.5 : players[i] == winner ? 1 : 0;
            Run(c => c.ExecuteNonQuery(), $"UPDATE accounts SET {column} = @p0, total_games = total_games + 1, won_games = won_games + @p1 WHERE username = @p2",
                (int)Math.Round(ratings[i] + K * (score - expected)), score == 1 ? 1 : 0, players[i]);
            var account = Account(players[i]);
            packets.Add(new EloRatingPacket
            {
                Username = players[i],
                TotalGames = int.Parse(account[TOTAL_GAMES]),
                WonGames = int.Parse(account[WON_GAMES]),
                Elo1 = int.Parse(account[ELO1]),
                Elo9 = int.Parse(account[ELO9]),
                Elo18 = int.Parse(account[ELO18])
            });
        }
        return packets;
    }
}
