/*
 * Names a lobby by its id and a member by name for a kick; the int is read before the string, in
 * the order the writer sends them.
 */
using Barebones.Networking;

/// <summary>
/// Which member is kicked from which lobby
/// </summary>
public class LobbyKickMemberPacket : SerializablePacket
{
    public int LobbyID;
    public string MemberName;

    public override void FromBinaryReader(EndianBinaryReader reader)
    {
        LobbyID = reader.ReadInt32();
        MemberName = reader.ReadString();
    }

    public override void ToBinaryWriter(EndianBinaryWriter writer)
    {
        writer.Write(LobbyID);
        writer.Write(MemberName);
    }
}
