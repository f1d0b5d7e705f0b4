using Barebones.Networking;

/// <summary>
/// Packet that holds two users taking part in a friendship action
/// </summary>
public class FriendsPacket : SerializablePacket
{
    /// <summary>
    /// Which user is the sender and which is the receiver depends on the handler. The read and
    /// write order of these two must match.
    /// </summary>
    public string Friend1;
    public string Friend2;

    public override void FromBinaryReader(EndianBinaryReader reader)
    {
        Friend1 = reader.ReadString();
        Friend2 = reader.ReadString();
    }

    public override void ToBinaryWriter(EndianBinaryWriter writer)
    {
        writer.Write(Friend1);
        writer.Write(Friend2);
    }
}
