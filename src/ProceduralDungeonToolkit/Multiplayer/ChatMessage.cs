/*
 * Carries a chat text and a 64-bit recipient mask as a packetable object. BuildCustomPacket writes
 * the packet header, the mask and the ASCII text into a fixed 256-byte buffer. ProcessCustomPacket
 * reads the mask and the text back from the extracted arguments.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ProceduralDungeonToolkit.Multiplayer
{
    public class ChatMessage : IPacketable
    {
        public string message;
        public ulong recipients;

        public ChatMessage() { }

        public ChatMessage(string m, ulong r)
        {
            message = m;
            recipients = r;
        }

        /// <summary>
        /// Bit 0 is always set, and each byte b sets bit b. For example, recipients 2 and 5 give 1
        /// | 4 | 32 = 37.
        /// </summary>
        public static ulong CreateRecipientVar(params byte[] recipient)
        {
            ulong recipients = 1;
            foreach(byte b in recipient)
            {
                recipients |= (ulong)Math.Pow(2, b);
            }
            return recipients;
        }

        public static ulong CreateRecipientVarFromList(byte[] recipients)
        {
            ulong recps = 1;
            foreach (byte b in recipients)
            {
                recps |= (ulong)Math.Pow(2, b);
            }
            return recps;
        }

        /// <summary>
        /// The header goes at offset 0, the mask at 6 to 13 and the text from 14. Text longer than
        /// 242 bytes does not fit in the buffer, and CopyTo throws.
        /// </summary>
        public Packet BuildCustomPacket(int cid)
        {
            byte[] buffer = new byte[256];
            PacketManager.CreateIPacketableOPData(GetPacketType(), cid).CopyTo(buffer, 0);
            BitConverter.GetBytes(recipients).CopyTo(buffer, 6);
            PacketManager.RemoveStringTerminators(Encoding.ASCII.GetBytes(message)).CopyTo(buffer, 14);
            return new Packet(buffer);
        }

        public void ProcessCustomPacket(Packet raw)
        {
            byte[] bytes = PacketManager.ExtractArgs(raw);
            byte[] temp = new byte[242];
            // In the arguments, the first 8 bytes hold the mask and bytes 8 to 249 hold the text.
            Array.ConstrainedCopy(bytes, 8, temp, 0, 242);
            recipients = BitConverter.ToUInt64(bytes, 0);
            message = Encoding.ASCII.GetString(PacketManager.RemoveStringTerminators(temp));
        }

        public byte GetPacketType()
        {
            return PacketManager.CUSTOMTYPE_CHATMESSAGE;
        }

        public int GetSize()
        {
            return 2 * message.Length + 8;
        }
    }
}
