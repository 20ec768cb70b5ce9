/*
 * Runs the client side of a multiplayer session as a Unity component that survives scene loads.
 * ConnectToServer creates a fresh NetVar table and opens a TCP connection and a UDP channel to the
 * same address and port. It then starts three background threads: one loops over TCP reads, one
 * hands UDP receiving to the UDP manager, and one drains two concurrent send queues. Received
 * bytes are decoded by PacketManager and routed by packet type into the NetVar arrays, the chat
 * list, the interactive-object state array or command handling. Once the game has started, the
 * main thread's Update queues this player's transform for UDP about thirty times a second and
 * copies the other players' received transforms onto their objects.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Events;
using ProceduralDungeonToolkit.Scripts;

namespace ProceduralDungeonToolkit.Multiplayer
{
	public class Client : MonoBehaviour
	{
		[HideInInspector]
		public string SERVER_IP = "127.0.0.1";
		[HideInInspector]
		public int SERVER_PORT = 27000;
		/// <summary>
		/// Number of player slots; GeneratorMPLink loops over the server's client slots up to this
		/// count, and the four player objects and four name and transform NetVar IDs match it.
		/// </summary>
		public const int MAX_USERS = 4;
		private float syncRate = 0.0333333350f; //30 packets per second or 1 packet every 33ms
		private float syncTimer;

		/// <summary>
		/// Update removes one message per frame and writes it with Debug.LogError, so a burst of
		/// messages appears over several frames.
		/// </summary>
		[HideInInspector]
		public Queue<string> debugQueue = new Queue<string>();
		[HideInInspector]
		public Text debugText;
		[HideInInspector]
		public int hostID;
		/// <summary>
		/// Stays 0 until the server sends /setconnectionid; every outgoing packet is stamped with
		/// it, and chat text is prefixed with it.
		/// </summary>
		[HideInInspector]
		public int connectionID;
		/// <summary>
		/// Set by PureNetworkInit and cleared by StopClient; the send and receive loops run only
		/// while it is true.
		/// </summary>
		private bool running;
		private byte error;
		[HideInInspector]
		public NetVar netvars;
		[HideInInspector]
		public bool isConnected;

		/// <summary>
		/// The local player, whose transform is sent each sync.
		/// </summary>
		public GameObject player1;
		/// <summary>
		/// player2 to player4 are moved from the transforms received at NetVar IDs 1 to 3.
		/// </summary>
		public GameObject player2;
		public GameObject player3;
		public GameObject player4;

		[HideInInspector]
		public bool gameStarted = false;
		[HideInInspector]
		public string playerName = "Player";

		[HideInInspector]
		public Thread outThread;
		[HideInInspector]
		public Thread tcpInThread;
		[HideInInspector]
		public Thread udpInThread; //used exclusively to handle receiving UDP, as recvfrom is blocking by default if no data is available
		/// <summary>
		/// Drained by outThread in SendStep: transform updates and the /udpinit reply go out over
		/// UDP, while commands, chat and object states go out over TCP.
		/// </summary>
		[HideInInspector]
		public ConcurrentQueue<Packet> udpSendQueue;
		[HideInInspector]
		public ConcurrentQueue<Packet> tcpSendQueue;
		[HideInInspector]
		public bool threadStarted = false;
		[HideInInspector]
		public TcpClient ptcp;
		[HideInInspector]
		public AsyncCallback recv;
		UDPManager udpManager;

		/// <summary>
		/// Holds the position of the latest transform packet of any value ID.
		/// </summary>
		[HideInInspector]
		public Vector3 receivedPosition;

		/// <summary>
		/// Null until PrepareIObjectStates supplies an array; until then received object states are
		/// dropped.
		/// </summary>
		private InteractiveObjectState[] iobjectStates;

		/// <summary>
		/// Each entry has the form "connectionID : text"; GeneratorMPLink splits it at the first
		/// ':' to look up the sender's name.
		/// </summary>
		[HideInInspector]
		public List<string> chatMessages;
		/// <summary>
		/// lobbyRefresh and newMessages are set by received data and cleared by GeneratorMPLink
		/// after it redraws the chat box.
		/// </summary>
		[HideInInspector]
		public bool lobbyRefresh;
		[HideInInspector]
		public bool newMessages;

		void Start ()
		{
				// Keeps this object, and with it the socket and thread references, alive across
				// scene loads.
				DontDestroyOnLoad(this.gameObject);
				Application.logMessageReceived += HandleLog;
		}

		void Update ()
		{
				if (running && gameStarted) {
						if ((syncTimer += Time.deltaTime) >= syncRate) { //optionally sync by syncRate interval
								GameObjectSync (); //plainly sync every network object in existance. optimization can be implemented here
								// The timer resets to zero, so any excess is dropped: at 50 fps,
								// two frames add up to 0.04 s, a sync is sent every second frame,
								// and the rate is 25 per second rather than 30.
								syncTimer = 0f;
						}
				}
				if (debugQueue.Count > 0) {
						Debug.LogError (debugQueue.Dequeue ());
				}
		}

		void OnApplicationQuit ()
		{
				if (running) { //disconnect from the server if application is quit with an active connection
						// The command is written straight to the TCP stream instead of
						// tcpSendQueue, because StopClient stops the send thread right after.
						PureSend (PacketManager.BuildCMDPacket (connectionID, "/disconnect").rawdata);
						StopClient ();
				}
		}

		public void PureNetworkInit ()
		{
				running = true;
				// Both queues exist before SendStep starts, because that thread begins dequeuing
				// at once.
				udpSendQueue = new ConcurrentQueue<Packet> ();
				tcpSendQueue = new ConcurrentQueue<Packet> ();

				//pureTCP section
				ptcp = new TcpClient ();
				ptcp.Connect (IPAddress.Parse (SERVER_IP), SERVER_PORT);
				udpManager = new UDPManager ();
				udpManager.Client (SERVER_IP, SERVER_PORT);
				udpManager.client = this;

				tcpInThread = new Thread (TCPReceiveStep);
				tcpInThread.Start ();

				udpInThread = new Thread (PureUDPReceive);
				udpInThread.Start ();

				outThread = new Thread (SendStep);
				outThread.Start ();

				// Set only after the connection is made and all three threads are running.
				isConnected = true;
		}

		/// <summary>
		/// Writes synchronously on the calling thread; it is used both by SendStep on outThread and
		/// by the disconnect paths on the main thread.
		/// </summary>
		public void PureSend (byte[] data)
		{
				Stream stream = ptcp.GetStream ();
				stream.Write (data, 0, data.Length);
		}
		public void PureSendFast (byte[] data)
		{
				udpManager.Send (data);
		}

		public void PureUDPReceive ()
		{
				udpManager.Receive ();
		}
		/// <summary>
		/// Reads exactly PacketManager.BUFFERSIZE bytes before decoding, so each TCP message is
		/// taken as one fixed-size block; with a block of N bytes, a first read of 100 bytes makes
		/// the next read ask for N−100 bytes at offset 100.
		/// </summary>
		public void PureTCPReceive ()
		{
				byte[] buffer = new byte[PacketManager.BUFFERSIZE];
				Stream stream = ptcp.GetStream ();
				//a packet may arrive over several reads; a read of nothing means the server closed the connection, which ends this thread
				for (int read = 0, n; read < buffer.Length; read += n) {
						if ((n = stream.Read (buffer, read, buffer.Length - read)) == 0) {
								tcpInThread.Abort ();
						}
				}
				OnDataReceived (buffer);
		}

		void HandleLog (string logString, string stackTrace, UnityEngine.LogType type)
		{
		}

		/// <summary>
		/// Each pass sends at most one UDP and one TCP packet, so a long queue of one kind does not
		/// hold back the other.
		/// </summary>
		public void SendStep ()
		{
				while (running) {
						Packet temp;
						if (udpSendQueue.TryDequeue (out temp)) {
								PureSendFast (temp.rawdata);
						}
						if (tcpSendQueue.TryDequeue (out temp)) {
								PureSend (temp.rawdata);
						}
				}
				outThread.Abort ();
		}

		public void UDPReceiveStep ()
		{
				while (running) {
						PureUDPReceive ();
				}
				udpInThread.Abort ();
		}

		/// <summary>
		/// Each pass blocks until one full block has been read and handled; the TCP client is
		/// closed once running is cleared.
		/// </summary>
		public void TCPReceiveStep ()
		{
				while (running) {
						PureTCPReceive ();
				}
				ptcp.Close ();
				tcpInThread.Abort ();
		}

		/// <summary>
		/// Sub-packets are applied in order, so a later one overwrites an earlier write to the same
		/// slot.
		/// </summary>
		public void ProcessVARPACK (Packet[] varpack)
		{
				foreach (Packet p in varpack) {
						ProcessPacketNetVars (p);
				}
		}

		/// <summary>
		/// Typed values are stored in the NetVar array of their type at the packet's value ID;
		/// nested VARPACK and NULL types are ignored here.
		/// </summary>
		public void ProcessPacketNetVars (Packet latestPacket)
		{
				switch (latestPacket.type) {
				case PacketManager.TYPE_CMD: //command
						OnCommandReceived (latestPacket.connectionID, hostID, latestPacket.CMD_String);
						break;
				case PacketManager.TYPE_STRING: //string
						netvars.NVAR_STRING [latestPacket.STRING_ValueID] = latestPacket.STRING_Value;
						break;
				case PacketManager.TYPE_FLOAT: //float
						netvars.NVAR_FLOAT [latestPacket.FLOAT_ValueID] = latestPacket.FLOAT_Value;
						break;
				case PacketManager.TYPE_INT: //integer
						netvars.NVAR_INT [latestPacket.INT_ValueID] = latestPacket.INT_Value;
						break;
				case PacketManager.TYPE_LONG: //long
						netvars.NVAR_LONG [latestPacket.LONG_ValueID] = latestPacket.LONG_Value;
						break;
				case PacketManager.TYPE_SHORT: //short
						netvars.NVAR_SHORT [latestPacket.SHORT_ValueID] = latestPacket.SHORT_Value;
						break;
				case PacketManager.TYPE_VECTOR: //vector3
						netvars.NVAR_VECTOR [latestPacket.VEC3_ValueID] = latestPacket.VEC3_Value;
						break;
				case PacketManager.TYPE_BOOL: //boolean
						netvars.NVAR_BOOL [latestPacket.BOOL_ValueID] = latestPacket.BOOL_Value;
						break;
				case PacketManager.TYPE_TRANSFORM: //transform
						netvars.NVAR_TRANSFORM [latestPacket.TRANSFORM_ValueID] = latestPacket.TRANSFORM_Value;
						receivedPosition = latestPacket.TRANSFORM_Value.position;
						break;
				case PacketManager.TYPE_IOBJECTSTATE: //interactive object state
						OnIObjectStateReceived (latestPacket.IOBJSTATE_ID, latestPacket.IOBJSTATE_STATE);
						break;
				case PacketManager.TYPE_IPACKETABLE: //custom packet
						OnCustomPacketReceived (latestPacket);
						break;
				case PacketManager.TYPE_VARPACK:
				case PacketManager.TYPE_NULL:
						break;
				case PacketManager.TYPE_ARRAY: //array
						OnArrayReceived (latestPacket);
						break;
				}
		}

		//handles if compiled packet contains an array
		public void OnArrayReceived (Packet p)
		{
		}

		/// <summary>
		/// Chat messages are appended and flagged for redraw; other custom types are ignored.
		/// </summary>
		public void OnCustomPacketReceived (Packet packet)
		{
				switch (packet.CUSTOM_TYPE) {
				case PacketManager.CUSTOMTYPE_CHATMESSAGE: //chat message
						chatMessages.Add(((ChatMessage)packet.CUSTOM_VALUE).message);
						newMessages = true;
						break;
				default:
						break;
				}
		}

		public void SendChatMessage(string message, ulong recipients)
		{
				// The sender's ID is put in front of the text, so connection 2 sending "hi"
				// produces "2 : hi", which receivers split at the first ':' to find the name.
				Packet cpacket = new ChatMessage(connectionID + " : " + message, recipients).BuildCustomPacket(connectionID);
				tcpSendQueue.Enqueue(cpacket);
		}

		/* function handles data sent by server to client */
		public void OnDataReceived (byte[] rawData)
		{
				int conid = PacketManager.GetCompiledConnectionID (rawData);
				// The first byte is the packet type; a VARPACK block is expanded into its
				// sub-packets before being applied.
				if (rawData [0] == PacketManager.TYPE_VARPACK) { //packed packet
						ProcessVARPACK (PacketManager.DecompileVARPACK (new Packet (rawData)));
				} else {
						ProcessPacketNetVars (PacketManager.DecompilePacket (new Packet (rawData)));
				}
		}

		/// <summary>
		/// Matches with Contains rather than equality, so more than one branch can run for one
		/// command; for "/setseed 42", Replace leaves "42" for int.Parse, which throws if the rest
		/// of the command is not a number.
		/// </summary>
		private void OnCommandReceived (int cid, int hid, string command)
		{
				if (command.Contains ("/setseed ")) { //server tells us what seed to generate the dungeon with
						netvars.NVAR_INT [NetVar.INT_GAMESEED] = int.Parse (command.Replace ("/setseed ", ""));
				}
				if (command.Contains ("/startgame")) {
						gameStarted = true;
				}
				if (command.Contains ("/stopgame")) {
						gameStarted = false;
				}
				if (command.Contains ("/setconnectionid")) { //give the client their connection ID from the server
						connectionID = int.Parse (command.Replace ("/setconnectionid ", ""));
				}
				// Replies to the server with the same command over UDP.
				if (command.Contains ("/udpinit")) { //a package was received through TCP, meaning the UDP connection has been initiated from the server
						udpSendQueue.Enqueue (PacketManager.BuildCMDPacket (connectionID, "/udpinit"));
				}
				if (command.Contains ("/disconnect")) {
						StopClient ();
				}
				if (command.Contains ("/lobbyRefresh")) {
						lobbyRefresh = true;
				}
		}

		public void GameObjectSync ()
		{
				// This player's transform is queued first, then the other players' stored
				// transforms are applied.
				SyncSelfPosition ();
				SyncOtherPlayers ();
		}

		public void SyncSelfPosition ()
		{
				// On this client, ID 0 holds its own transform, while IDs 1 to 3 hold the other
				// players.
				netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_SELFPOSITION] = new NetTransform (player1.transform);
				udpSendQueue.Enqueue (PacketManager.GetTransformPacket (connectionID, NetVar.TRANSFORM_SELFPOSITION, netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_SELFPOSITION]));
		}

		/// <summary>
		/// Slots start as zeroed NetTransforms, so before any data arrives a remote player is
		/// placed at the origin with zero scale; only the Y Euler angle is applied, so remote
		/// objects turn only about the vertical axis.
		/// </summary>
		public void SyncOtherPlayers ()
		{
				if (gameStarted) {
						if (netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_PLAYER2] != null) {
								player2.transform.position = netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_PLAYER2].position;
								player2.transform.rotation = Quaternion.Euler (0, netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_PLAYER2].localEulerAngles.y, 0);
								player2.transform.localScale = netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_PLAYER2].localScale;
						}
						if (netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_PLAYER3] != null) {
								player3.transform.position = netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_PLAYER3].position;
								player3.transform.rotation = Quaternion.Euler (0, netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_PLAYER3].localEulerAngles.y, 0);
								player3.transform.localScale = netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_PLAYER3].localScale;
						}
						if (netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_PLAYER4] != null) {
								player4.transform.position = netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_PLAYER4].position;
								player4.transform.rotation = Quaternion.Euler (0, netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_PLAYER4].localEulerAngles.y, 0);
								player4.transform.localScale = netvars.NVAR_TRANSFORM [NetVar.TRANSFORM_PLAYER4].localScale;
						}
				}
		}

		public void ConnectToServer (string IP, int port)
		{
				SERVER_IP = IP;
				SERVER_PORT = port;
				// The table must exist before PureNetworkInit, because the receive threads write
				// into it as soon as they start.
				InitNetvars ();
				PureNetworkInit ();
		}

		public void DisconnectFromServer ()
		{
				// Sent directly on the stream, not through the queue, because StopClient ends the
				// send thread next.
				PureSend (PacketManager.BuildCMDPacket (connectionID, "/disconnect").rawdata);
				StopClient ();
		}

		private void InitNetvars ()
		{
				netvars = new NetVar ();
		}

		public void QuerySeed ()
		{
				// The server's answer arrives as a /setseed command.
				tcpSendQueue.Enqueue (PacketManager.BuildCMDPacket (connectionID, "/getseed"));
		}

		private void OnIObjectStateReceived (int oid, InteractiveObjectState state)
		{
				// Out-of-range IDs, and any state received before PrepareIObjectStates, are
				// dropped.
				if (iobjectStates == null || oid < 0 || oid >= iobjectStates.Length) {
						return;
				}
				iobjectStates [oid] = state;
				// The ID is queued for GeneratorMPLink, which applies one queued ID per frame on
				// the main thread.
				updatedIObjectQueue.Enqueue (oid);
		}

		public void PrepareIObjectStates (InteractiveObjectState[] states)
		{
				// Stores the reference, not a copy, so received states land in the array that
				// GeneratorMPLink reads.
				iobjectStates = states;
		}

		[HideInInspector]
		public Queue<int> updatedIObjectQueue = new Queue<int>();

		public void StopClient ()
		{
				// running is cleared first so the loops stop, then the sockets are closed before
				// the threads are aborted.
				running = false;
				isConnected = false;
				ptcp.Close ();
				udpManager.socket.Close ();
				tcpInThread.Abort ();
				udpInThread.Abort ();
				outThread.Abort ();
		}
	}
}
