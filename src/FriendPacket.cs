/*
 * Carries a friend's name and status, with the status written as its integer value and cast back
 * when read.
 */
using Barebones.Networking;

/// <summary>
/// A friend's name and status
/// </summary>
public class FriendPacket : SerializablePacket
{
    public string Username;
    public FriendStatus Status;

    public override void FromBinaryReader(EndianBinaryReader reader)
    {
        Username = reader.ReadString();
        Status = (FriendStatus)reader.ReadInt32();
    }

    public override void ToBinaryWriter(EndianBinaryWriter writer)
    {
        writer.Write(Username);
        writer.Write((int)Status);
    }
}
