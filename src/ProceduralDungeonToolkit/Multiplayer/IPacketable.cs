namespace ProceduralDungeonToolkit.Multiplayer
{
    /// <summary>
    /// A value sent as a custom packet (TYPE_IPACKETABLE) under its own custom type byte.
    /// </summary>
    public interface IPacketable
    {
        Packet BuildCustomPacket(int cid);

        void ProcessCustomPacket(Packet raw);

        byte GetPacketType();

        int GetSize();
    }
}
