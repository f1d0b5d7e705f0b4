/*
 * Sends a player's statistics after a match as the name followed by five integers. Reading and
 * writing use the same order, Elo1, Elo9, Elo18, total games and won games, which is not the order
 * the fields are declared in.
 */
using Barebones.Networking;

/// <summary>
/// A player's statistics after a finished match
/// </summary>
public class EloRatingPacket : SerializablePacket
{
    public string Username;
    public int Elo1, Elo9, Elo18, TotalGames, WonGames;

    /// <summary>
    /// Reads must match the write order exactly, or the integers land in the wrong fields.
    /// </summary>
    public override void FromBinaryReader(EndianBinaryReader reader)
    {
        Username = reader.ReadString();
        Elo1 = reader.ReadInt32();
        Elo9 = reader.ReadInt32();
        Elo18 = reader.ReadInt32();
        TotalGames = reader.ReadInt32();
        WonGames = reader.ReadInt32();
    }

    public override void ToBinaryWriter(EndianBinaryWriter writer)
    {
        writer.Write(Username);
        writer.Write(Elo1);
        writer.Write(Elo9);
        writer.Write(Elo18);
        writer.Write(TotalGames);
        writer.Write(WonGames);
    }

    public override string ToString()
    {
        return $"{Username}: games {TotalGames}, won {WonGames}, elo1 {Elo1}, elo9 {Elo9}, elo18 {Elo18}";
    }
}
