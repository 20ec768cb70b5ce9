using System.Linq;
using ProceduralDungeonToolkit.Multiplayer;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The packets Server and Client exchange, built by PacketManager and read back as the
    // receiving side reads them.
    public class ProtocolTests
    {
        /// <summary>
        /// A new Packet gets only the raw bytes, so every field checked later came through the
        /// encoding rather than from the sent object.
        /// </summary>
        static Packet Receive(Packet sent)
        {
            return PacketManager.DecompilePacket(new Packet(sent.rawdata));
        }

        [Fact]
        public void CommandStringAndTransformPacketsKeepSenderAndValue()
        {
            Packet cmd = Receive(PacketManager.BuildCMDPacket(2, "/setname Ann"));
            // Comparing tuples checks type, sender and command string in one assertion.
            Assert.Equal((PacketManager.TYPE_CMD, 2, "/setname Ann"), (cmd.type, cmd.connectionID, cmd.CMD_String));
            Assert.Equal(2, PacketManager.GetCompiledConnectionID(cmd.rawdata));

            Packet name = Receive(PacketManager.GetStringPacket(3, NetVar.STRING_SLOT2NAME, "Bob"));
            Assert.Equal((3, NetVar.STRING_SLOT2NAME, "Bob"), (name.connectionID, name.STRING_ValueID, name.STRING_Value));

            // Fractional and negative components make a lossy or sign-dropping encoding fail the
            // comparison.
            NetTransform sent = new NetTransform(new Vector3(1.5f, -2f, 3f), new Vector3(0f, 90f, 10f), new Vector3(1f, 2f, 0.5f));
            Packet tf = Receive(PacketManager.GetTransformPacket(1, NetVar.TRANSFORM_PLAYER3, sent));
            Assert.Equal(NetVar.TRANSFORM_PLAYER3, tf.TRANSFORM_ValueID);
            Assert.Equal((sent.position, sent.localEulerAngles, sent.localScale),
                (tf.TRANSFORM_Value.position, tf.TRANSFORM_Value.localEulerAngles, tf.TRANSFORM_Value.localScale));
        }

        [Fact]
        public void LobbyVarpackCarriesSeedAndRandomMode()
        {
            // As Server.CommunicateLobbyParams packs them for the client in slot 1.
            Packet seed = PacketManager.DecompilePacket(PacketManager.GetIntPacket(1, NetVar.INT_GAMESEED, 1234567));
            Packet mode = PacketManager.DecompilePacket(PacketManager.GetBoolPacket(1, NetVar.BOOL_RANDOMSEEDMODE, true));
            Packet pack = PacketManager.GetVarpackPacket(1, seed, mode);

            // The first raw byte is the packet's type tag.
            Assert.Equal(PacketManager.TYPE_VARPACK, pack.rawdata[0]);
            Packet[] inner = PacketManager.DecompileVARPACK(new Packet(pack.rawdata));
            // The inner packets come back in the order given, the seed first.
            Assert.Equal(2, inner.Length);
            Assert.Equal((PacketManager.TYPE_INT, NetVar.INT_GAMESEED, 1234567), (inner[0].type, inner[0].INT_ValueID, inner[0].INT_Value));
            Assert.Equal((PacketManager.TYPE_BOOL, NetVar.BOOL_RANDOMSEEDMODE, true), (inner[1].type, inner[1].BOOL_ValueID, inner[1].BOOL_Value));
        }

        [Fact]
        public void ChatMessageTravelsAsCustomPacket()
        {
            // 13 is binary 1101: bits 0, 2 and 3 are set, with 2 and 3 matching the slots passed.
            ulong recipients = ChatMessage.CreateRecipientVar(2, 3);
            Packet p = Receive(new ChatMessage("1 : hello there", recipients).BuildCustomPacket(1));

            Assert.Equal((PacketManager.TYPE_IPACKETABLE, PacketManager.CUSTOMTYPE_CHATMESSAGE, 1), (p.type, p.CUSTOM_TYPE, p.connectionID));
            // IsType also returns the value cast, so its fields can be read.
            ChatMessage m = Assert.IsType<ChatMessage>(p.CUSTOM_VALUE);
            Assert.Equal(("1 : hello there", 13UL), (m.message, m.recipients));
        }

        [Fact]
        public void ArrayPacketsRoundTripAndRefuseWhatDoesNotFit()
        {
            // 300000 does not fit in 16 bits, so the ints must survive at full width; -9 checks
            // the sign.
            Packet ints = Receive(PacketManager.GetArrayPacket(1, 7, PacketManager.TYPE_INT, new object[] { 5, -9, 300000 }));
            Assert.Equal((byte)7, ints.ARRAY_ValueID);
            Assert.Equal(new object[] { 5, -9, 300000 }, ints.ARRAY_Value);

            // The empty string in the middle must neither vanish nor shift the entry after it.
            Packet strings = Receive(PacketManager.GetArrayPacket(1, 2, PacketManager.TYPE_STRING, new object[] { "Host", "", "Player" }));
            Assert.Equal(new object[] { "Host", "", "Player" }, strings.ARRAY_Value);

            // 62 ints fill the 248 bytes after the array header exactly; 63 do not fit.
            Assert.Equal(62, Receive(PacketManager.GetArrayPacket(1, 0, PacketManager.TYPE_INT, Enumerable.Repeat<object>(0, 62).ToArray())).ARRAY_Value.Length);
            // 63 ints would need 252 bytes, four more than the room.
            Assert.Throws<PacketSizeTooLarge>(() => PacketManager.GetArrayPacket(1, 0, PacketManager.TYPE_INT, new object[63]));
            // A single string of 248 characters is refused as well, although 248 bytes of ints
            // fit.
            Assert.Throws<PacketSizeTooLarge>(() => PacketManager.GetArrayPacket(1, 0, PacketManager.TYPE_STRING, new object[] { new string('a', 248) }));
        }

        /// <summary>
        /// One state per type, each with its flags set true and the oil count nonzero, so a field
        /// lost on the way cannot pass as its default.
        /// </summary>
        public static TheoryData<InteractiveObjectState> States = new TheoryData<InteractiveObjectState>
        {
            new InteractiveObjectState { type = InteractiveObjectState.STATE_DOOR, DOOR_OPEN = true, DOOR_LOCKSIDE = true },
            new InteractiveObjectState { type = InteractiveObjectState.STATE_TORCH, TORCH_LIT = true },
            new InteractiveObjectState { type = InteractiveObjectState.STATE_ITEM, ITEM_PICKEDUP = true },
            new InteractiveObjectState { type = InteractiveObjectState.STATE_LEVER, LEVER_TOGGLED = true },
            new InteractiveObjectState { type = InteractiveObjectState.STATE_CHEST, CHEST_LOOTED = true, CHEST_OPEN = true },
            new InteractiveObjectState { type = InteractiveObjectState.STATE_LAMP, LAMP_TOGGLED = true, LAMP_OILCOUNT = 7 },
        };

        [Theory]
        [MemberData(nameof(States))]
        public void ObjectStateRoundTripsForEachObjectType(InteractiveObjectState state)
        {
            // 517 is above 255, so the object id must take more than one byte.
            Packet p = Receive(PacketManager.GetIObjectStatePacket(2, 517, state));
            Assert.Equal((PacketManager.TYPE_IOBJECTSTATE, 2, 517), (p.type, p.connectionID, p.IOBJSTATE_ID));
            Assert.Equal(state, p.IOBJSTATE_STATE);
        }
    }
}
