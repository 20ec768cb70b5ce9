/*
 * Connects the dungeon generator and the multiplayer lobby UI to either a Server or a Client
 * component. Host or Connect picks the mode, starts networking and switches canvases. Each frame,
 * Update then runs ServerUpdate or ClientUpdate. These rebuild the player list, seed readout and
 * chat box from the network side's state and, once the game has started, drive generation with the
 * shared seed and a spawn offset taken from the connection ID. Interactive object states live in
 * one array, which is handed to the network side when generation completes. States received there
 * land in the same array, and queued IDs are applied to the generator's objects one per frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ProceduralDungeonToolkit.Scripts;

namespace ProceduralDungeonToolkit.Multiplayer
{
	public class GeneratorMPLink : MonoBehaviour
	{
		/// <summary>
		/// Fixed capacity of the interactive state array created by InitInteractiveObjects.
		/// </summary>
		public const int IOBJECT_LIMIT = 1000;
		private DungeonGenerator gen;
		public Client client;
		public Server server;
		public bool serverMode;
		public bool disconnected = true;
		public bool startInfoShown;
		public bool running;

		public Canvas mainMenu;
		public InputField ClientIPField;
		public InputField ClientPortField;
		public InputField ServerPortField;

		public Canvas lobby;

		public Canvas clientLobby;
		public Canvas hostLobby;
		public Text hostPlayerList;
		public Text clientPlayerList;
		public InputField hostNameField;
		public InputField clientNameField;
		public Text hostGameParams;
		public Text clientGameParams;
		public Text clientGameStart;
		public Text hostGameStart;
		public Slider clientProgress;
		public Slider hostProgress;
		public InputField seedField;
		public GameObject playerObject;

		/// <summary>
		/// After OnGenerationCompleted this same array is held by the Server or Client, so their
		/// writes show up here.
		/// </summary>
		public InteractiveObjectState[] interactiveStates;
		/// <summary>
		/// The next free ID; it also counts the objects registered since the last
		/// InitInteractiveObjects.
		/// </summary>
		public int iobjcount;

		public Text serverChatBox;
		public Text clientChatBox;

		public Scrollbar serverChatBar;
		public Scrollbar clientChatBar;

		public InputField serverChatInput;
		public InputField clientChatInput;

		/// <summary>
		/// Makes OnGenerationCompleted run once per session; Connect and Host reset it.
		/// </summary>
		private bool generationComplete;

		/// <summary>
		/// Set when a redrawn chat box has more than 22 lines and auto-scroll is on; a later frame
		/// then moves the scrollbar to 0.
		/// </summary>
		public bool scrollReset;

		public Toggle serverAutoScroll;
		public Toggle clientAutoScroll;

		public Text serverCharCount;
		public Text clientCharCount;

		public void InitInteractiveObjects ()
		{
				// Replaces the array with an empty one of IOBJECT_LIMIT entries, so IDs restart at
				// 0.
				interactiveStates = new InteractiveObjectState[IOBJECT_LIMIT];
				iobjcount = 0;
		}

		public int AddInteractiveObject (InteractiveObjectState state)
		{
				interactiveStates [iobjcount] = state;
				// Returns the index before incrementing, so the first object gets ID 0, the second
				// gets ID 1, and so on.
				return iobjcount++;
		}

		public void UpdateInteractiveObject (int id, InteractiveObjectState newState)
		{
				interactiveStates [id] = newState;
		}

		private void InitLink ()
		{
				// The Server component is active only in host mode.
				if (!serverMode) {
						server.gameObject.SetActive (false);
				} else {
						server.gameObject.SetActive (true);
				}
		}

		/// <summary>
		/// Empty input is ignored; in both modes ulong.MaxValue is passed as the recipients value.
		/// </summary>
		public void SendChatMessage ()
		{
				if (serverMode) {
						if (serverChatInput.text.Length > 0) {
								server.SendChatMessage (serverChatInput.text, ulong.MaxValue);
								serverChatInput.text = ""; //clear field
						}
				} else {
						if (clientChatInput.text.Length > 0) {
								client.SendChatMessage (clientChatInput.text, ulong.MaxValue);
								clientChatInput.text = ""; //clear field
						}
				}
		}

		public void Start ()
		{
				gen = gameObject.GetComponent<DungeonGenerator> ();
		}

		public void Update ()
		{
				if (running) {
						if (serverMode) {
								ServerUpdate ();
						} else {
								ClientUpdate ();
						}
				}
		}

		/// <summary>
		/// Holds the ID currently being applied from either network side's update queue.
		/// </summary>
		int updateid;
		private string[] messageParts;

		public void ClientUpdate ()
		{
				if (client.gameStarted) {
						if (!startInfoShown) {
								startInfoShown = true;
						}
						// Generation is driven on every frame while the game runs, and its
						// progress is read back after each call; the spawn offset is this client's
						// connection ID, while the host uses 0.
						gen.seed = client.netvars.NVAR_INT [NetVar.INT_GAMESEED];
						gen.randomSeedMode = false;
						DungeonGenerator.SpawnPositionOffsetID = client.connectionID;
						gen.GenerateFromOnlineGUI ();
						clientProgress.value = gen.generationProgress;
						clientGameStart.gameObject.SetActive (true);

						if (gen.generationCompleted && !generationComplete) {
								OnGenerationCompleted ();
						}
						// Only one queued ID is applied per frame, so a burst drains over several
						// frames, each using whatever state the array holds at that moment.
						if(client.updatedIObjectQueue.Count > 0)
						{
								updateid = client.updatedIObjectQueue.Dequeue();
								gen.iobjects[updateid].ApplyNetworkState(interactiveStates[updateid]);
						}
				}

				string pstring = "";
				string readbackstring = "";

				// Empty name slots are skipped, so the list shows only filled slots, in slot
				// order.
				if (!string.IsNullOrEmpty (client.netvars.NVAR_STRING [NetVar.STRING_SLOT1NAME])) {
						pstring += client.netvars.NVAR_STRING [NetVar.STRING_SLOT1NAME] + "\n";
				}
				if (!string.IsNullOrEmpty (client.netvars.NVAR_STRING [NetVar.STRING_SLOT2NAME])) {
						pstring += client.netvars.NVAR_STRING [NetVar.STRING_SLOT2NAME] + "\n";
				}
				if (!string.IsNullOrEmpty (client.netvars.NVAR_STRING [NetVar.STRING_SLOT3NAME])) {
						pstring += client.netvars.NVAR_STRING [NetVar.STRING_SLOT3NAME] + "\n";
				}
				if (!string.IsNullOrEmpty (client.netvars.NVAR_STRING [NetVar.STRING_SLOT4NAME])) {
						pstring += client.netvars.NVAR_STRING [NetVar.STRING_SLOT4NAME] + "\n";
				}

				clientPlayerList.text = pstring;

				// Shows "Random Seed" when the server's random-seed flag is set, otherwise the
				// seed number.
				readbackstring += "Map Seed : " + (client.netvars.NVAR_BOOL [NetVar.BOOL_RANDOMSEEDMODE] ? "Random Seed" : "" + client.netvars.NVAR_INT [NetVar.INT_GAMESEED]) + "\n";

				clientGameParams.text = readbackstring;
				clientCharCount.text = clientChatInput.text.Length + " / " + Server.CHAT_CHARACTERLIMIT;

				// The canvases are updated before the scrollbar moves, so it acts on the layout of
				// the rebuilt text.
				if (clientChatBar.value != 0 && scrollReset) {
						Canvas.ForceUpdateCanvases ();
						clientChatBar.value = 0;
						scrollReset = false;
				}

				if (client.newMessages || client.lobbyRefresh) {
						clientChatBox.text = "";
						foreach (string s in client.chatMessages) {
								// Splits at the first ':' only, so colons in the text survive; for
								// "2 : hi", int.Parse accepts "2 " and the name comes from
								// NVAR_STRING[2], which is STRING_SLOT3NAME, so connection ID n
								// uses name slot n+1.
								messageParts = s.Split (new char[] { ':' }, 2);
								clientChatBox.text += client.netvars.NVAR_STRING [int.Parse (messageParts [0])] + " : " + messageParts [1] + "\n\n";
						}
						if (clientChatBox.cachedTextGenerator.lineCount > 22) {
								scrollReset = clientAutoScroll.isOn;
						}
						Canvas.ForceUpdateCanvases ();
						client.newMessages = false;
						client.lobbyRefresh = false;
				}
		}

		/// <summary>
		/// Builds the same views from the Server's own state, with sender names looked up in
		/// connectedClients by connection ID.
		/// </summary>
		public void ServerUpdate ()
		{
				string pstring = "";
				for (int x = 0; x < Client.MAX_USERS; x++) {
						if (server.connectedClients [x].slotFilled) {
								pstring += server.connectedClients [x].username + "\n";
						}
				}
				hostPlayerList.text = pstring;

				hostGameParams.text = "Map Seed : " + (server.randomSeedMode ? "Random Seed" : "" + server.seed) + "\n";
				serverCharCount.text = serverChatInput.text.Length + " / " + Server.CHAT_CHARACTERLIMIT;

				if (serverChatBar.value != 0 && scrollReset) {
						Canvas.ForceUpdateCanvases ();
						serverChatBar.value = 0;
						scrollReset = false;
				}

				if (server.newMessages || server.lobbyRefresh) {
						serverChatBox.text = "";
						foreach (string s in server.chatMessages) {
								messageParts = s.Split (new char[] { ':' }, 2);
								serverChatBox.text += server.connectedClients [int.Parse (messageParts [0])].username + " : " + messageParts [1] + "\n\n";
						}
						if (serverChatBox.cachedTextGenerator.lineCount > 22) {
								scrollReset = serverAutoScroll.isOn;
						}
						Canvas.ForceUpdateCanvases ();
						server.newMessages = false;
						server.lobbyRefresh = false;
				}

				if (server.gameStarted) {
						if (!startInfoShown) {
								startInfoShown = true;
						}
						// The host generates with its own seed and spawn offset 0.
						gen.seed = server.seed;
						gen.randomSeedMode = false;
						DungeonGenerator.SpawnPositionOffsetID = 0;
						gen.GenerateFromOnlineGUI ();
						hostGameStart.gameObject.SetActive (true);
						hostProgress.value = gen.generationProgress;

						if (gen.generationCompleted && !generationComplete) {
								OnGenerationCompleted ();
						}
						if(server.updatedIObjectQueue.Count > 0)
						{
								updateid = server.updatedIObjectQueue.Dequeue();
								gen.iobjects[updateid].ApplyNetworkState(interactiveStates[updateid]);
						}
				}
		}

		/// <summary>
		/// From this point, received or locally synced object states are written into
		/// interactiveStates.
		/// </summary>
		public void OnGenerationCompleted ()
		{
				if (serverMode) {
						server.PrepareIObjectArray (interactiveStates);
				} else {
						client.PrepareIObjectStates (interactiveStates);
				}
				generationComplete = true;
		}

		public void Connect ()
		{
				serverMode = false;
				InitLink ();
				int port;
				// Invalid input returns before any menu change, though client mode is already set
				// and the Server object disabled.
				if (!string.IsNullOrEmpty (ClientIPField.text) && int.TryParse (ClientPortField.text, out port)) {
						client.ConnectToServer (ClientIPField.text, port);
				} else {
						return;
				}
				mainMenu.gameObject.SetActive (false);
				lobby.gameObject.SetActive (true);
				clientLobby.gameObject.SetActive (true);
				gen.generatorClientMode = true;
				gen.mplink = this;

				clientChatInput.characterLimit = Server.CHAT_CHARACTERLIMIT;

				client.playerName = "Player";

				generationComplete = false;
				running = true;
		}

		public void Host ()
		{
				serverMode = true;
				InitLink ();
				int port;
				// A port that is not a number leaves the menu as it is, with host mode already
				// set.
				if (int.TryParse (ServerPortField.text, out port)) {
						server.SERVER_PORT = port;
				} else {
						return;
				}
				server.PureServerInit ();
				mainMenu.gameObject.SetActive (false);
				lobby.gameObject.SetActive (true);
				hostLobby.gameObject.SetActive (true);
				clientLobby.gameObject.SetActive (false);
				gen.generatorServerMode = true;
				gen.mplink = this;
				DungeonGenerator.SpawnPositionOffsetID = 0;
				serverChatInput.characterLimit = Server.CHAT_CHARACTERLIMIT;
				generationComplete = false;
				running = true;
		}

		public void ChangeName ()
		{
				if (serverMode) {
						// Reads slot 0 (the host's own entry), changes the name and stores the
						// entry back, which keeps the change even if ClientConnectionInfo is a
						// struct; the host then sends the updated player list.
						ClientConnectionInfo temp = server.connectedClients [0];
						temp.username = hostNameField.text;
						server.connectedClients [0] = temp;
						server.CommunicatePlayerList ();
				} else {
						// A client only sends /setname over TCP and updates its own playerName.
						client.tcpSendQueue.Enqueue (PacketManager.BuildCMDPacket (client.connectionID, "/setname " + clientNameField.text));
						client.playerName = clientNameField.text;
				}
		}

		public void DisconnectClient ()
		{
				client.DisconnectFromServer ();
				ExitMPGUI ();
		}

		/// <summary>
		/// Resets only the UI and the running flag; networking is stopped by the caller.
		/// </summary>
		public void ExitMPGUI ()
		{
				running = false;
				mainMenu.gameObject.SetActive (true);
				lobby.gameObject.SetActive (false);
				clientLobby.gameObject.SetActive (false);
				hostLobby.gameObject.SetActive (false);
		}

		public void SetSeed ()
		{
				if (serverMode) {
						// An empty field sets seed 0; a non-numeric value makes int.Parse throw
						// before the lobby parameters are sent.
						if (string.IsNullOrEmpty (seedField.text)) {
								server.SetSeed (0);
						} else {
								server.SetSeed (int.Parse (seedField.text));
						}
						server.CommunicateLobbyParams ();
				}
		}

		public void StopServer ()
		{
				if (serverMode) {
						server.Stop ();
						mainMenu.gameObject.SetActive (true);
						lobby.gameObject.SetActive (false);
						hostLobby.gameObject.SetActive (false);
						running = false;
				}
		}

		public void StartGame ()
		{
				if (serverMode) {
						server.StartGame();
				}
		}

		public void PerformNetworkedAction (INetworkObject netobj)
		{
				// The host writes the new state into the server's array and syncs it; a client
				// only queues an object-state packet over TCP and does not write its own array
				// here.
				if (serverMode) {
						server.iobjectStates[netobj.GetNetworkID()] = netobj.GetNetworkState();
						server.SyncIObjectState(netobj.GetNetworkID());
				} else {
						client.tcpSendQueue.Enqueue(PacketManager.GetIObjectStatePacket(client.connectionID, netobj.GetNetworkID(), netobj.GetNetworkState()));
				}
		}
	}
}
