/*
 * Serializes where a found match's game server listens, plus its match type. FromBinaryReader must
 * read the fields in the order ToBinaryWriter writes them, or every later field is misread.
 */
using Barebones.Networking;

/// <summary>
/// Where the game server of a found match listens
/// </summary>
public class GameServerMatchDetailsPacket : SerializablePacket
{
    public int SpawnId;
    public string SpawnCode = "";
    public string MachineId;
    public int AssignedPort;
    public int GamePort;
    public MatchType Type;

    public override void FromBinaryReader(EndianBinaryReader reader)
    {
        SpawnId = reader.ReadInt32();
        SpawnCode = reader.ReadString();
        MachineId = reader.ReadString();
        AssignedPort = reader.ReadInt32();
        GamePort = reader.ReadInt32();
        // The match type travels as its int value: Normal 0, Challenge 1, Training 2.
        Type = (MatchType)reader.ReadInt32();
    }

    public override void ToBinaryWriter(EndianBinaryWriter writer)
    {
        writer.Write(SpawnId);
        writer.Write(SpawnCode);
        writer.Write(MachineId);
        writer.Write(AssignedPort);
        writer.Write(GamePort);
        writer.Write((int)Type);
    }
}
