using UnityEngine;
using System.Text;
using System;

namespace ProceduralDungeonToolkit.Multiplayer
{
	/// <summary>
	/// Has no instance fields; Encrypt and Decrypt are instance methods but read only the static
	/// CIPHERBYTE, and every other member is static and works only on the arrays and Packet objects
	/// passed in.
	/// </summary>
	public class PacketManager
	{

		/// <summary>
		/// Key for the XOR in Encrypt and Decrypt. It is a mutable static field, so changing it
		/// affects every instance and both directions at once, and both ends must hold the same
		/// value for Decrypt to restore the bytes.
		/// </summary>
		public static byte CIPHERBYTE = (byte)125;
		/// <summary>
		/// Every packet built here is exactly this many bytes, and the parsers copy payloads up to
		/// this length, so rawdata shorter than 256 bytes makes Array.ConstrainedCopy throw.
		/// </summary>
		public const int BUFFERSIZE = 256;
		/// <summary>
		/// Header length for ordinary packets: type byte at 0 and connection id at 1 through 4,
		/// with the payload from 5.
		/// </summary>
		public const byte OPDATASIZE = 5;
		/// <summary>
		/// Header length for TYPE_IPACKETABLE packets: type byte, custom type byte at 1, connection
		/// id at 2 through 5, with the payload from 6.
		/// </summary>
		public const byte IPACKOPDATASIZE = 6;
		
		//Packet Types and Sizes
		public const byte TYPE_NULL = 0; //0 Null
		public const byte TYPE_CMD = 1; //0-x; STRING
		public const byte TYPE_STRING = 2; //0-x values; byte lgth, Ending 0x00 inbetween if listed
		public const byte TYPE_BOOL = 3; //0-x values; byte, byte value
		public const byte TYPE_INT = 4; //0-x values; byte, int value
		public const byte TYPE_FLOAT = 5; //0-x values; byte, float value
		public const byte TYPE_LONG = 6; //0-x values; byte, long value
		public const byte TYPE_SHORT = 7; //0-x values; byte, short
		public const byte TYPE_TRANSFORM = 8; //0-x values; byte, x,y,z (12 bytes), rot x,y,z (12 bytes), scale x,y,z (12 bytes) (36 bytes)
		public const byte TYPE_VECTOR = 9; //0-x values; byte, x,y,z (12 bytes)
		public const byte TYPE_IOBJECTSTATE = 10; //0-x values; byte, byte, dependent on object type
		public const byte TYPE_VARPACK = 11; //0-x values; byte, packets inside the pack, formatted such, varpack then [byte valuetype, byte valueid, actual value], but.... You can't contain a varpack inside a varpack. Duh
		public const byte TYPE_IPACKETABLE = 12; //0-x values; byte, 
		public const byte TYPE_ARRAY = 13; //0-X values; byte gh, byte arrayid, byte arraytype, byte[] array; //Used to send arrays of data

		//Custom Types
		public const byte CUSTOMTYPE_CHATMESSAGE = 0;


		/// <summary>
		/// XORs each byte with CIPHERBYTE into a new array of the same length and leaves raw
		/// untouched; applying the same XOR a second time gives back the input.
		/// </summary>
		public byte[] Encrypt(byte[] raw) {

			byte[] temp = new byte[raw.Length];

			for (int i = 0; i < raw.Length; i++) {
				temp [i] = (byte)(CIPHERBYTE ^ raw [i]);
			}

			return temp;

		}

		/// <summary>
		/// Performs exactly the same XOR as Encrypt; because XOR with a fixed byte undoes itself,
		/// Decrypt(Encrypt(b)) equals b.
		/// </summary>
		public byte[] Decrypt(byte[] encrypted) {

			byte[] temp = new byte[encrypted.Length];

			for (int i = 0; i < encrypted.Length; i++) {
				temp [i] = (byte)(CIPHERBYTE ^ encrypted [i]);
			}

			return temp;

		}

		/// <summary>
		/// Returns the bytes before the first zero byte as a new array. With no zero the whole
		/// input is copied, and with a zero at index 0 the result is empty. For example {65, 66, 0,
		/// 67} gives {65, 66}, which the string parsers then turn into "AB".
		/// </summary>
		public static byte[] RemoveStringTerminators(byte[] temp) {

			byte[] newstring;
			int q = 0;
			// q stops at the index of the first zero, or at temp.Length when none is found, which
			// is exactly the count of bytes to keep.
			for (q = 0; q < temp.Length; q++) {
				if (temp [q] == 0) {
					break;
				}
			}
			
			newstring = new byte[q];
			Array.ConstrainedCopy (temp, 0, newstring, 0, newstring.Length);
			
			return newstring;
		}

		public static byte[] ExtractArgs (Packet raw) {
			byte[] temp;
			byte offset = raw.rawdata [0] == TYPE_IPACKETABLE ? IPACKOPDATASIZE : OPDATASIZE;
			temp = new byte[BUFFERSIZE - offset];
			Array.ConstrainedCopy (raw.rawdata, offset, temp, 0, BUFFERSIZE - offset);
			return temp;
		}

		/// <summary>
		/// Reads the four connection id bytes from offsets 1 to 4, or 2 to 5 when the type byte is
		/// TYPE_IPACKETABLE. It joins them with BitConverter in the machine's byte order, which
		/// matches how CreateOPData split them.
		/// </summary>
		public static int GetCompiledConnectionID(Packet raw) {

			byte[] conn = new byte[4];

			if (raw.rawdata [0] != TYPE_IPACKETABLE) {
				conn [0] = raw.rawdata [1];
				conn [1] = raw.rawdata [2];
				conn [2] = raw.rawdata [3];
				conn [3] = raw.rawdata [4];
			} else {
				conn [0] = raw.rawdata [2];
				conn [1] = raw.rawdata [3];
				conn [2] = raw.rawdata [4];
				conn [3] = raw.rawdata [5];
			}
			
			return BitConverter.ToInt32 (conn, 0);
		}

		/// <summary>
		/// Gives the same result as the Packet overload but takes the raw buffer directly, so it
		/// can be used before a Packet is wrapped around it.
		/// </summary>
		public static int GetCompiledConnectionID(byte[] raw) {
			
			byte[] conn = new byte[4];
			if (raw [0] != TYPE_IPACKETABLE) {
				conn [0] = raw [1];
				conn [1] = raw [2];
				conn [2] = raw [3];
				conn [3] = raw [4];
			} else {
				conn [0] = raw [2];
				conn [1] = raw [3];
				conn [2] = raw [4];
				conn [3] = raw [5];
			}
			
			return BitConverter.ToInt32 (conn, 0);
		}

		/// <summary>
		/// Fills the packet's fields from rawdata in place and returns the same object. Ordinary
		/// types get connectionID and a 251-byte args, then go through ProcessArguments.
		/// TYPE_IPACKETABLE also records CUSTOM_TYPE and gets a 250-byte args. TYPE_ARRAY keeps a
		/// 251-byte args, reads the array id, element type and count from its first three bytes,
		/// and decodes the elements with GetCompiledArray.
		/// </summary>
		public static Packet DecompilePacket(Packet raw) {

			byte[] connection = new byte[4];
			byte arraycount = 0;

			raw.type = raw.rawdata [0];

			// Every type except the two special layouts uses the five-byte header here, including
			// TYPE_NULL and TYPE_VARPACK.
			if (raw.type != TYPE_IPACKETABLE && raw.type != TYPE_ARRAY) {
				raw.args = new byte[BUFFERSIZE - OPDATASIZE];
				connection [0] = raw.rawdata [1];
				connection [1] = raw.rawdata [2];
				connection [2] = raw.rawdata [3];
				connection [3] = raw.rawdata [4];
				raw.connectionID = BitConverter.ToInt32 (connection, 0);
				Array.ConstrainedCopy (raw.rawdata, OPDATASIZE, raw.args, 0, BUFFERSIZE - OPDATASIZE);
			} else if (raw.type == TYPE_IPACKETABLE) {
				// Custom packets keep their custom type and use the six-byte header, which leaves
				// 250 payload bytes.
				raw.args = new byte[BUFFERSIZE - IPACKOPDATASIZE];
				raw.CUSTOM_TYPE = raw.rawdata [1];
				connection [0] = raw.rawdata [2];
				connection [1] = raw.rawdata [3];
				connection [2] = raw.rawdata [4];
				connection [3] = raw.rawdata [5];
				raw.connectionID = BitConverter.ToInt32 (connection, 0);
				Array.ConstrainedCopy (raw.rawdata, IPACKOPDATASIZE, raw.args, 0, BUFFERSIZE - IPACKOPDATASIZE);
			} else {
				// The array branch sets no connectionID and returns early, so ProcessArguments
				// never runs for arrays.
				raw.args = new byte[BUFFERSIZE - OPDATASIZE];
				Array.ConstrainedCopy (raw.rawdata, OPDATASIZE, raw.args, 0, BUFFERSIZE - OPDATASIZE);
				// args[0] and args[1] are the array id and element type written by GetArrayPacket.
				raw.ARRAY_ValueID = raw.args[0];
				raw.ARRAY_Type = raw.args[1];
				
				//We grab our array count just so we know how many to grab.
				arraycount = raw.args[2];
				//And create our array of our data values.
				raw.ARRAY_Value = GetCompiledArray(raw,raw.ARRAY_Type, arraycount);
				raw.decompiled = true;
				return raw;
			}
			
			return ProcessArguments (raw);
			
		}

		//returns the size that the type needs to be located at the next incremental position in memory
		public static int GetTypeSizeOffset(byte type) {

			// Gives the encoded width of fixed-size types, for example 4 for TYPE_INT and 36 for
			// TYPE_TRANSFORM. Strings, commands, arrays and every other type give 0, so callers
			// handle strings separately.
			switch(type) {
				case TYPE_BOOL:
					return sizeof(bool);
				case TYPE_FLOAT:
					return sizeof(float);
				case TYPE_INT:
					return sizeof(int);
				case TYPE_SHORT:
					return sizeof(short);
				case TYPE_LONG:
					return sizeof(long);
				case TYPE_VECTOR:
					return (sizeof(float) * 3);
				case TYPE_TRANSFORM:
					// Nine floats: position, rotation and scale, three each.
					return (36);
			}
			return 0;
		}

		/// <summary>
		/// Decodes count elements of one type from args starting at index 3, after the array id,
		/// element type and count bytes. Fixed-size values sit back to back, and each string is a
		/// length byte followed by that many ASCII bytes. If the next element would run past args,
		/// the result is shortened to the elements read so far, so callers should use the returned
		/// length rather than count.
		/// </summary>
		public static object[] GetCompiledArray(Packet raw, byte type, byte count) {

			object[] ret = new object[count];

			// For strings only the length byte has a known width in advance, so it alone is
			// covered by the bounds test in the loop.
			int size = type != TYPE_STRING ? GetTypeSizeOffset(type) : sizeof(byte);
			byte[] temp;
			byte tsize = 0;

			int x = 3; //args[x] is our length byte, our first Array value is at 3. 

			for(int i = 0;i < count;i ++) {

				// Example: three ints in a 251-byte args are read at 3, 7 and 11; a count that
				// would need bytes past index 250 stops the loop and trims ret.
				if (x + size > raw.args.Length) {
					Array.Resize(ref ret, i);
					return ret;
				}
				
			// An unsupported type leaves ret[i] null and, having width 0, does not move x, so
			// every element comes back null.
			switch (type) {
					case TYPE_BOOL:
						ret[i] = BitConverter.ToBoolean(raw.args,x);
						break;
					case TYPE_INT:
						ret[i] = BitConverter.ToInt32(raw.args,x);
						break;
					case TYPE_FLOAT:
						ret[i] = BitConverter.ToSingle(raw.args,x);
						break;
					case TYPE_SHORT:
						ret[i] = BitConverter.ToInt16(raw.args,x);
						break;
					case TYPE_LONG:
						ret[i] = BitConverter.ToInt64(raw.args,x);
						break;
					case TYPE_VECTOR:
						ret[i] = new Vector3(BitConverter.ToSingle(raw.args,x),BitConverter.ToSingle(raw.args,x + 4),BitConverter.ToSingle(raw.args,x + 8));
						break;
					case TYPE_TRANSFORM:
						NetTransform tform = new NetTransform();
						tform.position = new Vector3(BitConverter.ToSingle(raw.args,x),BitConverter.ToSingle(raw.args,x + 4),BitConverter.ToSingle(raw.args,x + 8));
						tform.localEulerAngles = new Vector3(BitConverter.ToSingle(raw.args,x + 12),BitConverter.ToSingle(raw.args,x + 16),BitConverter.ToSingle(raw.args,x + 20));
						tform.localScale = new Vector3(BitConverter.ToSingle(raw.args,x + 24),BitConverter.ToSingle(raw.args,x + 28),BitConverter.ToSingle(raw.args,x + 32));
						ret[i] = tform;
						break;
					case TYPE_STRING:
						// x moves past the length byte here, so the advance after the switch adds
						// only tsize.
						tsize = raw.args[x++];
						// A string whose declared length overruns args is dropped, along with
						// every element after it.
						if (x + tsize > raw.args.Length) {
							Array.Resize(ref ret, i);
							return ret;
						}
						temp = new byte[tsize];
						Array.ConstrainedCopy(raw.args,x,temp,0,tsize);
						ret[i] = Encoding.ASCII.GetString(temp);
						break;
				}
				
				// Example: for strings "ab" and "c", args holds 2, 'a', 'b', 1, 'c' from index 3.
				// The first pass reads the length at 3 and the text at 4 and 5, leaving x at 6 for
				// the next length.
				if (type != TYPE_STRING) {
					x += GetTypeSizeOffset(type);
				} else {
					x += tsize;
				}
			}
			
			return ret;
		}

		/// <summary>
		/// Splits a varpack into one decoded Packet per entry. rawdata[5], the first payload byte,
		/// is the entry count, and entries start at 6. Each entry is a type byte, a value id byte
		/// and the value, so a fixed-type entry occupies its width plus 2 bytes. The result is
		/// shortened if an entry's header or fixed-size value would run past rawdata.
		/// </summary>
		public static Packet[] DecompileVARPACK(Packet rawvarpack) {
			int x = 6;
			int tx = 0;
			byte type;
			Packet nPacket;
			// The count comes straight from the buffer, so up to 255 entries may be requested
			// before the bounds checks cut the result down.
			byte compsize = rawvarpack.rawdata [5];

			Packet[] ret = new Packet[compsize];

			for (int i = 0; i < compsize; i++) {

				if (x + 2 > rawvarpack.rawdata.Length) {
					Array.Resize (ref ret, i);
					break;
				}

				type = rawvarpack.rawdata [x];

				// A string entry's text is read up to offset 251, so the entry must start at 249
				// or earlier for that text length to stay non-negative.
				int valuesize = type != TYPE_STRING ? GetTypeSizeOffset (type) : 0;
				if (x + 2 + valuesize > rawvarpack.rawdata.Length || (type == TYPE_STRING && x + 2 > BUFFERSIZE - OPDATASIZE)) {
					Array.Resize (ref ret, i);
					break;
				}

				nPacket = new Packet ();
				nPacket.decompiled = true;
				nPacket.type = type;

				switch (type) {
				case TYPE_BOOL:
					nPacket.BOOL_ValueID = rawvarpack.rawdata [x + 1];
					nPacket.BOOL_Value = BitConverter.ToBoolean (rawvarpack.rawdata, x + 2);
					tx = sizeof(bool) + 1;
					break;
				case TYPE_INT:
					nPacket.INT_ValueID = rawvarpack.rawdata [x + 1];
					nPacket.INT_Value = BitConverter.ToInt32 (rawvarpack.rawdata, x + 2);
					tx = sizeof(int) + 1;
					break;
				case TYPE_FLOAT:
					nPacket.FLOAT_ValueID = rawvarpack.rawdata [x + 1];
					nPacket.FLOAT_Value = BitConverter.ToSingle (rawvarpack.rawdata, x + 2);
					tx = sizeof(float) + 1;
					break;
				case TYPE_SHORT:
					nPacket.SHORT_ValueID = rawvarpack.rawdata [x + 1];
					nPacket.SHORT_Value = BitConverter.ToInt16 (rawvarpack.rawdata, x + 2);
					tx = sizeof(short) + 1;
					break;
				case TYPE_LONG:
					nPacket.LONG_ValueID = rawvarpack.rawdata [x + 1];
					nPacket.LONG_Value = BitConverter.ToInt64 (rawvarpack.rawdata, x + 2);
					tx = sizeof(long) + 1;
					break;
				case TYPE_STRING:
					nPacket.STRING_ValueID = rawvarpack.rawdata [x + 1];
					// The text is taken from x+2 up to offset 251 and cut at the first zero, so
					// its length comes from a terminator rather than a length byte.
					byte[] temp = new byte[(BUFFERSIZE - OPDATASIZE) - x - 2];
					Array.ConstrainedCopy (rawvarpack.rawdata, x + 2, temp, 0, temp.Length);
					byte[] tempstr = RemoveStringTerminators (temp);
					nPacket.STRING_Value = Encoding.ASCII.GetString (tempstr);
					tx = tempstr.Length + 1;
					break;
				case TYPE_VECTOR:
					nPacket.VEC3_ValueID = rawvarpack.rawdata [x + 1];
					nPacket.VEC3_Value = new Vector3 ();
					nPacket.VEC3_Value.x = BitConverter.ToSingle (rawvarpack.rawdata, x + 2);
					nPacket.VEC3_Value.y = BitConverter.ToSingle (rawvarpack.rawdata, x + 6);
					nPacket.VEC3_Value.z = BitConverter.ToSingle (rawvarpack.rawdata, x + 10);
					tx = sizeof(float) * 3 + 1;
					break;
				case TYPE_TRANSFORM:
					nPacket.TRANSFORM_ValueID = rawvarpack.rawdata [x + 1];
					nPacket.TRANSFORM_Value = new NetTransform ();
					nPacket.TRANSFORM_Value.position.x = BitConverter.ToSingle (rawvarpack.rawdata, x + 2);
					nPacket.TRANSFORM_Value.position.y = BitConverter.ToSingle (rawvarpack.rawdata, x + 6);
					nPacket.TRANSFORM_Value.position.z = BitConverter.ToSingle (rawvarpack.rawdata, x + 10);
					nPacket.TRANSFORM_Value.localEulerAngles.x = BitConverter.ToSingle (rawvarpack.rawdata, x + 14);
					nPacket.TRANSFORM_Value.localEulerAngles.y = BitConverter.ToSingle (rawvarpack.rawdata, x + 18);
					nPacket.TRANSFORM_Value.localEulerAngles.z = BitConverter.ToSingle (rawvarpack.rawdata, x + 22);
					nPacket.TRANSFORM_Value.localScale.x = BitConverter.ToSingle (rawvarpack.rawdata, x + 26);
					nPacket.TRANSFORM_Value.localScale.y = BitConverter.ToSingle (rawvarpack.rawdata, x + 30);
					nPacket.TRANSFORM_Value.localScale.z = BitConverter.ToSingle (rawvarpack.rawdata, x + 34);
					tx = (sizeof(float) * 9) + 1;
					break;
				}


				ret [i] = nPacket;
				// tx is the value width plus the id byte, and one more covers the type byte.
				// Example: an INT entry at x = 6 has tx = 5, so the next entry starts at 12, after
				// the type, the id and four value bytes.
				x += (tx + 1);
			}

			return ret;
		}

		
		/// <summary>
		/// Fills the typed fields for a single-value packet from args, whose first byte is the
		/// value id for the value types. clipped is one byte shorter than args so that copying args
		/// from index 1 fits exactly, and the numeric cases then read from clipped at 0. TYPE_CMD
		/// copies from 0 instead, dropping the last byte. Types with no case, such as TYPE_NULL and
		/// TYPE_VARPACK, come back unchanged.
		/// </summary>
		public static Packet ProcessArguments(Packet packet) {
			byte[] clipped = new byte[packet.args.Length - 1];
			
			switch (packet.type) {
			case TYPE_CMD:
				Array.ConstrainedCopy (packet.args, 0, clipped, 0, clipped.Length);
				// Commands have no value id. The text runs until the first zero, which the
				// zero-filled rest of a 256-byte packet supplies.
				packet.CMD_String = Encoding.ASCII.GetString (RemoveStringTerminators (clipped));
				break;
			case TYPE_STRING:
				Array.ConstrainedCopy (packet.args, 1, clipped, 0, clipped.Length);
				packet.STRING_ValueID = packet.args[0];
				packet.STRING_Value = Encoding.ASCII.GetString (RemoveStringTerminators (clipped));
				break;
			case TYPE_BOOL:
				packet.BOOL_ValueID = packet.args[0];
				// Only one byte is copied for a bool; the rest of clipped stays zero and is never
				// read.
				Array.ConstrainedCopy (packet.args, 1, clipped, 0, 1);
				packet.BOOL_Value = BitConverter.ToBoolean (clipped, 0);
				break;
			case TYPE_FLOAT:
				packet.FLOAT_ValueID = packet.args[0];
				Array.ConstrainedCopy (packet.args, 1, clipped, 0, clipped.Length);
				packet.FLOAT_Value = BitConverter.ToSingle (clipped, 0);
				break;
			case TYPE_INT:
				packet.INT_ValueID = packet.args[0];
				Array.ConstrainedCopy (packet.args, 1, clipped, 0, clipped.Length);
				packet.INT_Value = BitConverter.ToInt32 (clipped, 0);
				break;
			case TYPE_LONG:
				packet.LONG_ValueID = packet.args[0];
				Array.ConstrainedCopy (packet.args, 1, clipped, 0, clipped.Length);
				packet.LONG_Value = BitConverter.ToInt64 (clipped, 0);
				break;
			case TYPE_SHORT:
				packet.SHORT_ValueID = packet.args[0];
				Array.ConstrainedCopy (packet.args, 1, clipped, 0, clipped.Length);
				packet.SHORT_Value = BitConverter.ToInt16 (clipped, 0);
				break;
			case TYPE_VECTOR:
				packet.VEC3_ValueID = packet.args [0];
				float x;
				float y;
				float z;
				// The three floats sit right after the id, at args 1, 5 and 9.
				Array.ConstrainedCopy(packet.args,1,clipped,0,sizeof(float) * 3);
				x = BitConverter.ToSingle (clipped, 0);
				y = BitConverter.ToSingle (clipped, 4);
				z = BitConverter.ToSingle (clipped, 8);
				packet.VEC3_Value = new Vector3 (x, y,z);
				break;
			case TYPE_TRANSFORM:
				packet.TRANSFORM_ValueID = packet.args[0];
				packet.TRANSFORM_Value = new NetTransform ();
				// Nine floats sit at args 1 through 36 in the order position, rotation, scale, the
				// same order GetTransformPacket writes them.
				Array.ConstrainedCopy (packet.args,1,clipped,0,sizeof(float)*9);
				x = BitConverter.ToSingle (clipped, 0);
				y = BitConverter.ToSingle (clipped, 4);
				z = BitConverter.ToSingle (clipped, 8);
				packet.TRANSFORM_Value.position = new Vector3 (x, y, z);
				x = BitConverter.ToSingle (clipped, 12);
				y = BitConverter.ToSingle (clipped, 16);
				z = BitConverter.ToSingle (clipped, 20);
				packet.TRANSFORM_Value.localEulerAngles = new Vector3 (x, y, z);
				x = BitConverter.ToSingle (clipped, 24);
				y = BitConverter.ToSingle (clipped, 28);
				z = BitConverter.ToSingle (clipped, 32);
				packet.TRANSFORM_Value.localScale = new Vector3 (x, y, z);
				break;
			// The layout mirrors GetIObjectStatePacket: a four-byte state id at args 0 to 3, the
			// state kind at 4, and that kind's flags from 5.
			case TYPE_IOBJECTSTATE:
				Array.ConstrainedCopy (packet.args, 0, clipped, 0, 4);
				packet.IOBJSTATE_ID = BitConverter.ToInt32 (clipped, 0);
				packet.IOBJSTATE_STATE = new InteractiveObjectState ();
				packet.IOBJSTATE_STATE.type = packet.args [4];
				// Each kind reads only as many bytes as the builder wrote for it; an unknown kind
				// leaves just the state id and type set.
				switch (packet.IOBJSTATE_STATE.type) {
				case InteractiveObjectState.STATE_CHEST:
					packet.IOBJSTATE_STATE.CHEST_LOCKED = BitConverter.ToBoolean (packet.args, 5);
					packet.IOBJSTATE_STATE.CHEST_LOOTED = BitConverter.ToBoolean (packet.args, 6);
					packet.IOBJSTATE_STATE.CHEST_OPEN = BitConverter.ToBoolean (packet.args, 7);
					break;
				case InteractiveObjectState.STATE_DOOR:
					packet.IOBJSTATE_STATE.DOOR_OPEN = BitConverter.ToBoolean (packet.args, 5);
					packet.IOBJSTATE_STATE.DOOR_LOCKED = BitConverter.ToBoolean (packet.args, 6);
					packet.IOBJSTATE_STATE.DOOR_LOCKSIDE = BitConverter.ToBoolean (packet.args, 7);
					break;
				case InteractiveObjectState.STATE_ITEM:
					packet.IOBJSTATE_STATE.ITEM_PICKEDUP = BitConverter.ToBoolean (packet.args, 5);
					break;
				case InteractiveObjectState.STATE_LEVER:
					packet.IOBJSTATE_STATE.LEVER_TOGGLED = BitConverter.ToBoolean (packet.args, 5);
					break;
				case InteractiveObjectState.STATE_TORCH:
					packet.IOBJSTATE_STATE.TORCH_LIT = BitConverter.ToBoolean (packet.args, 5);
					break;
				case InteractiveObjectState.STATE_LAMP:
					packet.IOBJSTATE_STATE.LAMP_TOGGLED = BitConverter.ToBoolean (packet.args, 5);
					// The oil count is a raw byte, so it ranges from 0 to 255.
					packet.IOBJSTATE_STATE.LAMP_OILCOUNT = packet.args [6];
					break;
				}
				break;
			case TYPE_IPACKETABLE:
				// ProcessCustomTypeData returns the same packet, with CUSTOM_VALUE filled in for
				// recognised custom types.
				packet = ProcessCustomTypeData(packet);
				break;
			default:
				break;
			}
			
			return packet;
		}

		/// <summary>
		/// Decodes the payload of a TYPE_IPACKETABLE packet by CUSTOM_TYPE. Only
		/// CUSTOMTYPE_CHATMESSAGE is recognised: the packet is handed to a new ChatMessage, which
		/// is then stored in CUSTOM_VALUE. Any other custom type leaves CUSTOM_VALUE untouched.
		/// </summary>
		public static Packet ProcessCustomTypeData(Packet packet) {
			
			switch(packet.CUSTOM_TYPE) {
				case CUSTOMTYPE_CHATMESSAGE :
					ChatMessage msg = new ChatMessage();
					msg.ProcessCustomPacket(packet);
					packet.CUSTOM_VALUE = msg;
					break;
			}
			
			return packet;
			
		}
		
		/// <summary>
		/// Builds the five-byte header: the type, then the id split into four bytes in the
		/// machine's byte order by BitConverter, which GetCompiledConnectionID reverses.
		/// </summary>
		public static byte[] CreateOPData(byte type, int id) {
			return new byte[] {type,BitConverter.GetBytes(id)[0],BitConverter.GetBytes(id)[1],BitConverter.GetBytes(id)[2],BitConverter.GetBytes(id)[3]};
		}

		public static byte[] CreateIPacketableOPData(byte type, int id) {
			return new byte[] {TYPE_IPACKETABLE, type, BitConverter.GetBytes(id)[0],BitConverter.GetBytes(id)[1],BitConverter.GetBytes(id)[2],BitConverter.GetBytes(id)[3]};
		}
		
		/// <summary>
		/// Writes the header and then the ASCII command text from offset 5, where characters
		/// outside ASCII become '?'. No terminator is written; the remaining zero bytes of the new
		/// buffer end the text when ProcessArguments reads it. A command longer than 251 bytes
		/// makes CopyTo throw.
		/// </summary>
		public static Packet BuildCMDPacket(int id, string cmd) {
			
			byte[] newpack = new byte[BUFFERSIZE];
			byte[] opdata = new byte[OPDATASIZE];
			
			opdata = CreateOPData(TYPE_CMD,id);
			byte[] arguments = Encoding.ASCII.GetBytes(cmd);
			
			opdata.CopyTo(newpack,0);
			arguments.CopyTo(newpack,OPDATASIZE);
			//AND WE'RE SET.
			
			return new Packet(newpack);
			
		}
		
		/// <summary>
		/// The value id goes at offset 5 and the text from offset 6, again ending at the first zero
		/// byte of the buffer. Text over 250 bytes does not fit args and makes CopyTo throw, and a
		/// zero byte inside the text cuts it short on decoding.
		/// </summary>
		public static Packet GetStringPacket(int id, byte valueid, string txt) {
			
			byte[] newpack = new byte[BUFFERSIZE];
			byte[] arguments = new byte[BUFFERSIZE - OPDATASIZE];
			
			byte[] opdata = CreateOPData(TYPE_STRING,id);
			arguments[0] = valueid;
			
			Encoding.ASCII.GetBytes(txt).CopyTo(arguments,1);
			
			opdata.CopyTo(newpack,0);
			
			arguments.CopyTo(newpack,5);
			
			return new Packet(newpack);
			
		}
		
		/// <summary>
		/// Uses the same layout as the other single-value packets: the header, the value id at
		/// offset 5, and the four float bytes at 6 through 9.
		/// </summary>
		public static Packet GetFloatPacket (int id, byte valueid, float val) {
			
			byte[] newpack = new byte[BUFFERSIZE];
			byte[] arguments = new byte[BUFFERSIZE - OPDATASIZE];
			
			//Some Byte Converting Logic <<<<<<<<(+++++)>>>>>>>>
			byte[] value = BitConverter.GetBytes(val);
			
			byte[] opdata = CreateOPData(TYPE_FLOAT,id);

			arguments[0] = valueid;
			value.CopyTo(arguments,1);
			opdata.CopyTo(newpack,0);
			arguments.CopyTo(newpack,5);
			
			return new Packet(newpack);
			
		}
		
		/// <summary>
		/// The eight long bytes land at offsets 6 through 13.
		/// </summary>
		public static Packet GetLongPacket (int id, byte valueid, long val) {
			
			byte[] newpack = new byte[BUFFERSIZE];
			byte[] arguments = new byte[BUFFERSIZE - OPDATASIZE];
			
			//Some Byte Converting Logic <<<<<<<<(+++++)>>>>>>>>
			byte[] value = BitConverter.GetBytes(val);
			
			byte[] opdata = CreateOPData(TYPE_LONG,id);

			arguments[0] = valueid;
			value.CopyTo(arguments,1);
			opdata.CopyTo(newpack,0);
			arguments.CopyTo(newpack,5);
			
			return new Packet(newpack);
			
		}
		
		/// <summary>
		/// The two short bytes land at offsets 6 and 7.
		/// </summary>
		public static Packet GetShortPacket (int id, byte valueid, short val) {
			
			byte[] newpack = new byte[BUFFERSIZE];
			byte[] arguments = new byte[BUFFERSIZE - OPDATASIZE];
			
			//Some Byte Converting Logic <<<<<<<<(+++++)>>>>>>>>
			byte[] value = BitConverter.GetBytes(val);
			
			byte[] opdata = CreateOPData(TYPE_SHORT,id);

			arguments[0] = valueid;
			value.CopyTo(arguments,1);
			opdata.CopyTo(newpack,0);
			arguments.CopyTo(newpack,5);
			
			return new Packet(newpack);
			
		}
		
		/// <summary>
		/// BitConverter gives a single byte for a bool, 1 for true and 0 for false, which is stored
		/// at offset 6.
		/// </summary>
		public static Packet GetBoolPacket (int id, byte valueid, bool val) {
			
			byte[] newpack = new byte[BUFFERSIZE];
			byte[] opdata = new byte[OPDATASIZE];
			byte[] arguments = new byte[BUFFERSIZE - OPDATASIZE];
			
			//Some Byte Converting Logic <<<<<<<<(>>)>>>>>>>>
			
			opdata = CreateOPData(TYPE_BOOL,id);

			arguments[0] = valueid;
			arguments[1] = BitConverter.GetBytes(val)[0];
			
			opdata.CopyTo(newpack,0);
			arguments.CopyTo(newpack,5);
			
			return new Packet(newpack);
			
		}
		
		/// <summary>
		/// The four int bytes go at offsets 6 through 9, which ProcessArguments reads back from
		/// args index 1.
		/// </summary>
		public static Packet GetIntPacket (int id, byte valueid, int val) {
			
			byte[] newpack = new byte[BUFFERSIZE];
			byte[] arguments = new byte[BUFFERSIZE - OPDATASIZE];
			
			//Some Byte Converting Logic <<<<<<<<(+++++)>>>>>>>>
			byte[] value = BitConverter.GetBytes(val);
			
			byte[] opdata = CreateOPData(TYPE_INT,id);

			arguments[0] = valueid;
			value.CopyTo(arguments,1);
			opdata.CopyTo(newpack,0);
			arguments.CopyTo(newpack,5);
			
			return new Packet(newpack);
			
		}
		
		/// <summary>
		/// x, y and z go to args 1, 5 and 9, which are packet offsets 6, 10 and 14.
		/// </summary>
		public static Packet GetVectorPacket (int id, byte valueid,Vector3 val) {
			
			byte[] newpack = new byte[BUFFERSIZE];
			byte[] arguments = new byte[BUFFERSIZE - OPDATASIZE];
			
			//Some Byte Converting Logic <<<<<<<<(++++++++++++++++++++++++++++)>>>>>>>>
			byte[] value1 = BitConverter.GetBytes(val.x);
			byte[] value2 = BitConverter.GetBytes(val.y);
			byte[] value3 = BitConverter.GetBytes(val.z);
			
			byte[] opdata = CreateOPData(TYPE_VECTOR,id);

			arguments[0] = valueid;
			
			value1.CopyTo(arguments,1);
			value2.CopyTo(arguments,5);
			value3.CopyTo(arguments,9);
			
			opdata.CopyTo(newpack,0);
			arguments.CopyTo(newpack,5);
			
			return new Packet(newpack);
			
		}
		
		/// <summary>
		/// Writes nine floats after the value id: position at args 1 to 12, rotation at 13 to 24
		/// and scale at 25 to 36, in the order ProcessArguments and GetCompiledArray read them.
		/// </summary>
		public static Packet GetTransformPacket (int id, byte valueid, NetTransform val) {
			
			byte[] newpack = new byte[BUFFERSIZE];
			byte[] arguments = new byte[BUFFERSIZE - OPDATASIZE];
			
			byte[] opdata = CreateOPData(TYPE_TRANSFORM,id);

			arguments[0] = valueid;
			
			//Some Byte Converting Logic <<<<<<<<(++++++++++++++++++++++++++++)>>>>>>>>
			byte[] value1 = BitConverter.GetBytes(val.position.x);
			byte[] value2 = BitConverter.GetBytes(val.position.y);
			byte[] value3 = BitConverter.GetBytes(val.position.z);
			value1.CopyTo(arguments,1);
			value2.CopyTo(arguments,5);
			value3.CopyTo(arguments,9);
			
			value1 = BitConverter.GetBytes(val.localEulerAngles.x);
			value2 = BitConverter.GetBytes(val.localEulerAngles.y);
			byte[] value4 = BitConverter.GetBytes(val.localEulerAngles.z);
			value1.CopyTo(arguments,13);
			value2.CopyTo(arguments,17);
			value4.CopyTo(arguments,21);
			
			
			value1 = BitConverter.GetBytes(val.localScale.x);
			value2 = BitConverter.GetBytes(val.localScale.y);
			byte[] value5 = BitConverter.GetBytes(val.localScale.z);
			value1.CopyTo(arguments,25);
			value2.CopyTo(arguments,29);
			value5.CopyTo(arguments,33);
			
			
			opdata.CopyTo(newpack,0);
			arguments.CopyTo(newpack,5);
			
			return new Packet(newpack);
			
		}
		
		/// <summary>
		/// Packs a state update: the header with id, then stateid as four bytes and state.type at
		/// offsets 5 through 9, then the kind's flag bytes from offset 10. The parser reads these
		/// as args 0 to 3, 4, and 5 onward. Kinds not listed in the switch send only the id and
		/// type, followed by zeros.
		/// </summary>
		public static Packet GetIObjectStatePacket (int id, int stateid, InteractiveObjectState state) {
			
			byte[] newpack = new byte[BUFFERSIZE];
			byte[] opdata = new byte[OPDATASIZE];
			byte[] stateopdata = new byte[5];
			// arguments is sized so the header, state header and arguments add up to exactly 256
			// bytes: 5 + 5 + 246.
			byte[] arguments = new byte[BUFFERSIZE - OPDATASIZE - stateopdata.Length];
			
			opdata = CreateOPData(TYPE_IOBJECTSTATE,id);
			
			stateopdata[0] = BitConverter.GetBytes(stateid)[0];
			stateopdata[1] = BitConverter.GetBytes(stateid)[1];
			stateopdata[2] = BitConverter.GetBytes(stateid)[2];
			stateopdata[3] = BitConverter.GetBytes(stateid)[3];
			stateopdata[4] = state.type;
			
			switch(state.type) {
				case InteractiveObjectState.STATE_CHEST:
					arguments[0] = BitConverter.GetBytes(state.CHEST_LOCKED)[0];
					arguments[1] = BitConverter.GetBytes(state.CHEST_LOOTED)[0];
					arguments[2] = BitConverter.GetBytes(state.CHEST_OPEN)[0];
					break;
				case InteractiveObjectState.STATE_DOOR:
					arguments[0] = BitConverter.GetBytes(state.DOOR_OPEN)[0];
					arguments[1] = BitConverter.GetBytes(state.DOOR_LOCKED)[0];
					arguments[2] = BitConverter.GetBytes(state.DOOR_LOCKSIDE)[0];
					break;
				case InteractiveObjectState.STATE_ITEM:
					arguments[0] = BitConverter.GetBytes(state.ITEM_PICKEDUP)[0];
					break;
				case InteractiveObjectState.STATE_LEVER:
					arguments[0] = BitConverter.GetBytes(state.LEVER_TOGGLED)[0];
					break;
				case InteractiveObjectState.STATE_TORCH:
					arguments[0] = BitConverter.GetBytes(state.TORCH_LIT)[0];
					break;
				case InteractiveObjectState.STATE_LAMP:
					arguments[0] = BitConverter.GetBytes(state.LAMP_TOGGLED)[0];
					arguments[1] = state.LAMP_OILCOUNT;
					break;
			}
			
			Array.ConstrainedCopy(opdata,0,newpack,0,opdata.Length);
			Array.ConstrainedCopy(stateopdata,0,newpack,opdata.Length,stateopdata.Length);
			Array.ConstrainedCopy(arguments,0,newpack,opdata.Length+stateopdata.Length,arguments.Length);
			
			return new Packet(newpack);
			
		}

		public static Packet GetVarpackPacket(int id, params Packet[] packets) {
			int x = 1;
			int tx = 0;
			byte[] newpack = new byte[BUFFERSIZE];
			byte[] opdata = new byte[OPDATASIZE];
			byte[] args = new byte[BUFFERSIZE - OPDATASIZE];
			byte[] temp;
			byte compsize = (byte)packets.Length;
			opdata = CreateOPData (TYPE_VARPACK, id);
			args [0] = compsize;


			// The loop's step moves x past the value and id (tx) plus the type byte. For example,
			// a FLOAT entry at x = 1 fills offsets 1 to 6, and the next entry starts at 7.
			for (int i = 0; i < compsize; x += tx + 1, i++) {
				args [x] = packets [i].type;
				switch (packets[i].type) {
					case TYPE_BOOL :
						args[x+1] = packets[i].BOOL_ValueID;
						args[x+2] = BitConverter.GetBytes(packets[i].BOOL_Value)[0];
						tx = sizeof(bool) + 1;
						break;
					case TYPE_FLOAT :
						args[x+1] = packets[i].FLOAT_ValueID;
						temp = BitConverter.GetBytes(packets[i].FLOAT_Value);
						args[x+2] = temp[0];
						args[x+3] = temp[1];
						args[x+4] = temp[2];
						args[x+5] = temp[3];
						tx = sizeof(float) + 1;
						break;
					case TYPE_INT :
						args[x+1] = packets[i].INT_ValueID;
						temp = BitConverter.GetBytes(packets[i].INT_Value); 
						args[x+2] = temp[0];
						args[x+3] = temp[1];
						args[x+4] = temp[2];
						args[x+5] = temp[3];
						tx = sizeof(int) + 1;
						break;
					case TYPE_SHORT :
						args[x+1] = packets[i].SHORT_ValueID;
						temp = BitConverter.GetBytes(packets[i].SHORT_Value); 
						args[x+2] = temp[0];
						args[x+3] = temp[1];
						tx = sizeof(short) + 1;
						break;
					case TYPE_LONG :
						args[x+1] = packets[i].LONG_ValueID;
						temp = BitConverter.GetBytes(packets[i].LONG_Value); 
						args[x+2] = temp[0];
						args[x+3] = temp[1];
						args[x+4] = temp[2];
						args[x+5] = temp[3];
						args[x+6] = temp[4];
						args[x+7] = temp[5];
						args[x+8] = temp[6];
						args[x+9] = temp[7];
						tx = sizeof(long) + 1;
						break;
					case TYPE_STRING :
						args[x+1] = packets[i].STRING_ValueID;
						temp = Encoding.ASCII.GetBytes(packets[i].STRING_Value);
						for(int z = 0;z < temp.Length;z++) {
							args[x+2+z] = temp[z];
						}
						// tx counts the text plus the id byte, so the next entry's type byte
						// follows the last character directly.
						tx = temp.Length + 1;
						break;
					case TYPE_VECTOR :
						args[x+1] = packets[i].VEC3_ValueID;
						temp = BitConverter.GetBytes(packets[i].VEC3_Value.x);
						args[x+2] = temp[0];
						args[x+3] = temp[1];
						args[x+4] = temp[2];
						args[x+5] = temp[3];
						temp = BitConverter.GetBytes(packets[i].VEC3_Value.y);
						args[x+6] = temp[0];
						args[x+7] = temp[1];
						args[x+8] = temp[2];
						args[x+9] = temp[3];
						temp = BitConverter.GetBytes(packets[i].VEC3_Value.z);
						args[x+10] = temp[0];
						args[x+11] = temp[1];
						args[x+12] = temp[2];
						args[x+13] = temp[3];
						tx = sizeof(float) * 3 + 1;
						break;
					case TYPE_TRANSFORM :
						args[x+1] = packets[i].TRANSFORM_ValueID;
						temp = BitConverter.GetBytes(packets[i].TRANSFORM_Value.position.x);
						args[x+2] = temp[0];
						args[x+3] = temp[1];
						args[x+4] = temp[2];
						args[x+5] = temp[3];
						temp = BitConverter.GetBytes(packets[i].TRANSFORM_Value.position.y);
						args[x+6] = temp[0];
						args[x+7] = temp[1];
						args[x+8] = temp[2];
						args[x+9] = temp[3];
						temp = BitConverter.GetBytes(packets[i].TRANSFORM_Value.position.z);
						args[x+10] = temp[0];
						args[x+11] = temp[1];
						args[x+12] = temp[2];
						args[x+13] = temp[3];
						
						temp = BitConverter.GetBytes(packets[i].TRANSFORM_Value.localEulerAngles.x);
						args[x+14] = temp[0];
						args[x+15] = temp[1];
						args[x+16] = temp[2];
						args[x+17] = temp[3];
						temp = BitConverter.GetBytes(packets[i].TRANSFORM_Value.localEulerAngles.y);
						args[x+18] = temp[0];
						args[x+19] = temp[1];
						args[x+20] = temp[2];
						args[x+21] = temp[3];
						temp = BitConverter.GetBytes(packets[i].TRANSFORM_Value.localEulerAngles.z);
						args[x+22] = temp[0];
						args[x+23] = temp[1];
						args[x+24] = temp[2];
						args[x+25] = temp[3];
						
						temp = BitConverter.GetBytes(packets[i].TRANSFORM_Value.localScale.x);
						args[x+26] = temp[0];
						args[x+27] = temp[1];
						args[x+28] = temp[2];
						args[x+29] = temp[3];
						temp = BitConverter.GetBytes(packets[i].TRANSFORM_Value.localScale.y);
						args[x+30] = temp[0];
						args[x+31] = temp[1];
						args[x+32] = temp[2];
						args[x+33] = temp[3];
						temp = BitConverter.GetBytes(packets[i].TRANSFORM_Value.localScale.z);
						args[x+34] = temp[0];
						args[x+35] = temp[1];
						args[x+36] = temp[2];
						args[x+37] = temp[3];
						
						tx = (sizeof(float) * 9) + 1;
						break;
				}
			}
			
			opdata.CopyTo(newpack,0);
			args.CopyTo(newpack,OPDATASIZE);
			
			return new Packet(newpack);

		}

		/// <summary>
		/// Encodes an array of one element type: the array id, element type and element count in
		/// args 0 to 2, then the elements from args 3. Each element of vals is cast to the type
		/// named by type, so a mismatched element throws InvalidCastException. Fixed-size types are
		/// checked as a whole against the 248 bytes left, while strings are checked one at a time
		/// as they are written.
		/// </summary>
		public static Packet GetArrayPacket(int id, byte arrayid, byte type, object[] vals) {

			byte[] newpack = new byte[BUFFERSIZE];
			byte[] opdata = new byte[OPDATASIZE];
			byte[] arraydata = new byte[BUFFERSIZE - OPDATASIZE];

			byte[] temp;
			
			//Since we're creating an array, we specify our packet as the ARRAY type.
			opdata = CreateOPData(TYPE_ARRAY,id);
			
			//We tell the client what array we're using.
			arraydata[0] = arrayid;
			
			//We tell the client what type of array this is.
			arraydata[1] = type;
			
			//Now we these values to specify the size of sub arrays.
			arraydata[2] = (byte)vals.Length;

			Vector3 vector;
			int itemsize;
			int i = 0;
			// Elements start after the three array header bytes, which is where GetCompiledArray
			// begins reading.
			int x = 3;


			switch(type) {
				
				case TYPE_BOOL :
					itemsize = sizeof(bool);
					// At one byte per bool, up to 248 values fit.
					if(itemsize * vals.Length > (BUFFERSIZE - OPDATASIZE) - x) {
						throw new PacketSizeTooLarge("Requested Packet Size Too Large. Increase Server Buffer Size or Split Packets.");
					}
					foreach(bool value in vals) {
						temp = BitConverter.GetBytes(value);						
						arraydata[x++] = temp[0];
					}
					break;
					
				case TYPE_INT :
					itemsize = sizeof(int);
					// Example: ints need 4 bytes each, so 62 ints use 248 bytes and fit, while 63
					// need 252 and throw.
					if(itemsize * vals.Length > (BUFFERSIZE - OPDATASIZE) - x) {
						throw new PacketSizeTooLarge("Requested Packet Size Too Large. Increase Server Buffer Size or Split Packets.");
					}
					foreach(int value in vals) {
						temp = BitConverter.GetBytes(value);						
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
					}
					break;
					
				case TYPE_FLOAT :
					itemsize = sizeof(float);
					if(itemsize * vals.Length > (BUFFERSIZE - OPDATASIZE) - x) {
						throw new PacketSizeTooLarge("Requested Packet Size Too Large. Increase Server Buffer Size or Split Packets.");
					}
					foreach(float value in vals) {
						temp = BitConverter.GetBytes(value);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
					}
					break;
					
				case TYPE_SHORT :
					// At two bytes each, up to 124 shorts fit.
					itemsize = sizeof(short);
					if(itemsize * vals.Length > (BUFFERSIZE - OPDATASIZE) - x) {
						throw new PacketSizeTooLarge("Requested Packet Size Too Large. Increase Server Buffer Size or Split Packets.");
					}
					foreach(short value in vals) {
						temp = BitConverter.GetBytes(value);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
					}
					break;
					
				case TYPE_LONG :
					// At eight bytes each, up to 31 longs fit, using exactly 248 bytes.
					itemsize = sizeof(long);
					if(itemsize * vals.Length > (BUFFERSIZE - OPDATASIZE) - x) {
						throw new PacketSizeTooLarge("Requested Packet Size Too Large. Increase Server Buffer Size or Split Packets.");
					}
					foreach(long value in vals) {
						temp = BitConverter.GetBytes(value);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
						arraydata[x++] = temp[4];
						arraydata[x++] = temp[5];
						arraydata[x++] = temp[6];
						arraydata[x++] = temp[7];
					}
					break;
					
				case TYPE_VECTOR :
					// At 12 bytes per vector, up to 20 vectors fit, using 240 bytes.
					itemsize = sizeof(float) * 3;
					if(itemsize * vals.Length > (BUFFERSIZE - OPDATASIZE) - x) {
						throw new PacketSizeTooLarge("Requested Packet Size Too Large. Increase Server Buffer Size or Split Packets.");
					}
					for(i = 0;i < vals.Length;i ++) {
						vector = (Vector3)vals[i];
						temp = BitConverter.GetBytes(vector.x);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
						temp = BitConverter.GetBytes(vector.y);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
						temp = BitConverter.GetBytes(vector.z);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
					}
					break;
					
				case TYPE_TRANSFORM :
					// At 36 bytes per transform, up to 6 fit, using 216 bytes; 7 would need 252.
					itemsize = (sizeof(float) * 9);
					if(itemsize * vals.Length > (BUFFERSIZE - OPDATASIZE) - x) {
						throw new PacketSizeTooLarge("Requested Packet Size Too Large. Increase Server Buffer Size or Split Packets.");
					}
					NetTransform nettrans;
					for(i = 0;i < vals.Length;i ++) {
						nettrans = (NetTransform)vals[i];
						vector = nettrans.position;
						temp = BitConverter.GetBytes(vector.x);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
						temp = BitConverter.GetBytes(vector.y);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
						temp = BitConverter.GetBytes(vector.z);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
						vector = nettrans.localEulerAngles;
						temp = BitConverter.GetBytes(vector.x);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
						temp = BitConverter.GetBytes(vector.y);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
						temp = BitConverter.GetBytes(vector.z);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
						vector = nettrans.localScale;
						temp = BitConverter.GetBytes(vector.x);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
						temp = BitConverter.GetBytes(vector.y);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
						temp = BitConverter.GetBytes(vector.z);
						arraydata[x++] = temp[0];
						arraydata[x++] = temp[1];
						arraydata[x++] = temp[2];
						arraydata[x++] = temp[3];
					}
					break;
					
				case TYPE_STRING :
					// Each string is cut at its first zero byte, then written as a length byte
					// followed by its bytes. The check counts that length byte, and the method
					// throws as soon as one string would overrun, so nothing is returned.
					for(i = 0;i < vals.Length;i ++) {
						temp = Encoding.ASCII.GetBytes((string)vals[i]);
						temp = RemoveStringTerminators(temp);
						itemsize = temp.Length;
						if(itemsize + 1 > (BUFFERSIZE - OPDATASIZE) - x) { //Can't fit.
							throw new PacketSizeTooLarge("Requested Packet Size Too Large. Increase Server Buffer Size or Split Packets.");
						}
						// The check above keeps itemsize at most 247, so the length always fits in
						// this one byte.
						arraydata[x++] = (byte)itemsize;
						for(int z = 0;z < itemsize;z ++) {
							arraydata[x++] = temp[z];
						}
					}
					break;
					
				// Null, command, object state, varpack, custom and array types have no array
				// encoding here and throw InvalidPacketType.
				default :
					throw new InvalidPacketType("Invalid Packet Type Used With Method.");
			}

			
			
			opdata.CopyTo(newpack,0);
			arraydata.CopyTo(newpack,OPDATASIZE);
			
			return new Packet(newpack);

		}

	}
}
