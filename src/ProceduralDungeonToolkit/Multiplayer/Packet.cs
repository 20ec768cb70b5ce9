using System;
using UnityEngine;

namespace ProceduralDungeonToolkit.Multiplayer
{
	/// <summary>
	/// Holds either raw bytes not yet decoded, or decoded fields. Only the fields that match type
	/// are meaningful.
	/// </summary>
	public class Packet
	{
		//Whole Packet
		public byte[] rawdata;
		public bool decompiled;
		public byte type;
		public int connectionID; //represents which client this packet is from, if acting as results from the server
		public byte[] args;

		//Command Packet
		public string CMD_String;

		//String Packet
		public string STRING_Value;
		public byte STRING_ValueID;

		//Float Packet
		public byte FLOAT_ValueID;
		public float FLOAT_Value;

		//Integer Packet
		public byte INT_ValueID;
		public int INT_Value;

		//Vector3 Packet
		public byte VEC3_ValueID;
		public Vector3 VEC3_Value;

		//Boolean Packet
		public byte BOOL_ValueID;
		public bool BOOL_Value;

		//Transform Packet
		public byte TRANSFORM_ValueID;
		public NetTransform TRANSFORM_Value;

		//Long Packet
		public byte LONG_ValueID;
		public long LONG_Value;

		//Short Packet
		public byte SHORT_ValueID;
		public short SHORT_Value;

		//Interactive Object Packet
		public int IOBJSTATE_ID;
		public InteractiveObjectState IOBJSTATE_STATE;

		//VarPack Packet
		public byte VARPACK_COUNT;
		public Packet[] VARPACK_VALUE;

		//Custom Packet
		public byte CUSTOM_TYPE;
		public System.Object CUSTOM_VALUE;

		//Array Packet
		public byte ARRAY_ValueID;
		public byte ARRAY_Type;
		public System.Object[] ARRAY_Value;

		/// <summary>
		/// Builds the decoded form. rawdata stays null.
		/// </summary>
		public Packet (byte t, int id, byte[] a)
		{
				type = t;
				connectionID = id;
				args = a;
				decompiled = true;
		}

		/// <summary>
		/// Wraps received bytes. All other fields stay at their defaults until decoded.
		/// </summary>
		public Packet (byte[] data)
		{
				rawdata = data;
				decompiled = false;
		}


		public Packet ()
		{

		}
	}
}
