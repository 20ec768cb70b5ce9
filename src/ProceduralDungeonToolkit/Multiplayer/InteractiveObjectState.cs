namespace ProceduralDungeonToolkit.Multiplayer
{
    /// <summary>
    /// The networked state of one interactive object. type says which of the fields below are in
    /// use; PacketManager.GetIObjectStatePacket writes only those.
    /// </summary>
    public struct InteractiveObjectState
    {
        public const byte STATE_DOOR = 0;
        public const byte STATE_TORCH = 1;
        public const byte STATE_ITEM = 2;
        public const byte STATE_LEVER = 3;
        public const byte STATE_CHEST = 4;
        public const byte STATE_LAMP = 5;

        public byte type;

        public bool DOOR_OPEN;
        public bool DOOR_LOCKED;
        public bool DOOR_LOCKSIDE;

        public bool TORCH_LIT;

        public bool ITEM_PICKEDUP;

        public bool LEVER_TOGGLED;

        public bool CHEST_LOCKED;
        public bool CHEST_LOOTED;
        public bool CHEST_OPEN;

        public bool LAMP_TOGGLED;
        public byte LAMP_OILCOUNT;
    }
}
