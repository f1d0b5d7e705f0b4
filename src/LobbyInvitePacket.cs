using Barebones.Networking;


/// <summary>
/// Packet that is sent by a client to the server
/// to invite another user to a lobby
/// </summary>
public class LobbyInvitePacket : SerializablePacket
{
    /// <summary>
    /// FromBinaryReader and ToBinaryWriter use the same field order, and that order is the wire
    /// layout. A change must be made in both.
    /// </summary>
    public string UserFrom;
    public string UserTo;
    public int LobbyID;
    public string LobbyName;

    public override void FromBinaryReader(EndianBinaryReader reader)
    {
        UserFrom = reader.ReadString();
        UserTo = reader.ReadString();
        // LobbyID is a 32-bit int between two strings. Its position must match on both ends.
        LobbyID = reader.ReadInt32();
        LobbyName = reader.ReadString();
    }

    public override void ToBinaryWriter(EndianBinaryWriter writer)
    {
        writer.Write(UserFrom);
        writer.Write(UserTo);
        writer.Write(LobbyID);
        writer.Write(LobbyName);
    }
}
