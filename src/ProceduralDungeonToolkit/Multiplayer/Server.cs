/*
 * Hosts a lobby and game session over TCP and UDP with a fixed array of player slots, slot 0 being
 * the local host. PureServerInit binds the sockets and starts worker threads: one accepts TCP
 * clients, each client then gets a thread-pool reader, one thread drives async UDP receives, and
 * two threads drain the TCP and UDP send queues. Every incoming packet goes through OnDataReceived
 * and ProcessPacket, which write the sender's own NetVar values or handle commands, chat and
 * interactive object states. Update on the main thread copies the host transform into slot 0,
 * moves the remote player objects and periodically queues transform packets. The slot array and
 * the queues are shared by all these threads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace ProceduralDungeonToolkit.Multiplayer
{
    /// <summary>
    /// Exception type whose message defaults to the text below when the caller passes none.
    /// </summary>
    public class PacketSizeTooLarge : Exception
    {
        public PacketSizeTooLarge(string message = "Requested Packet Size Too Large. Increase Server Buffer Size or Split Packets.")
        : base(message)
        {

        }
    }

    public class InvalidPacketType : Exception
    {
        public InvalidPacketType(string message = "Invalid Packet Type Used With Method.")
        : base(message)
        {

        }
    }

    public class Server : MonoBehaviour
    {
        /// <summary>
        /// Read when the sockets are created, for both the UDP bind and the TCP listener, so it
        /// must be set before PureServerInit.
        /// </summary>
        [HideInInspector]
        public int SERVER_PORT = 27000;
        /// <summary>
        /// Number of slots, the host included; remote clients use slots 1 to MAX_USERS - 1.
        /// CommunicatePlayerList addresses slots 0 to 3 directly, and UpdateClientTransforms drives
        /// player2 to player4, so this value and those members go together.
        /// </summary>
        [HideInInspector]
        public const int MAX_USERS = 4;
        [HideInInspector]
        public const int CHAT_CHARACTERLIMIT = 200;

        int hostID;
        /// <summary>
        /// Seconds between transform syncs, about 0.0333. Update resets its timer to zero rather
        /// than subtracting, so frame length shapes the real rate: at 60 fps (0.0167 s frames) the
        /// timer crosses on every second frame, giving 30 syncs a second, but at 45 fps (0.0222 s)
        /// it crosses at 0.0444 s, also every second frame, giving about 22.5.
        /// </summary>
        float syncRate = 1 / 30.0f;

        /// <summary>
        /// Every worker loop polls this flag; clearing it is what lets those loops end.
        /// </summary>
        private bool running;
        [HideInInspector]
        public bool randomSeedMode = true;

        private byte error;
        private float syncTimer;
        private byte syncStep;

        private System.Random rng;
        [HideInInspector]
        public int seed;

        /// <summary>
        /// Set by StartGame; until then Update neither moves player objects nor sends transforms.
        /// </summary>
        [HideInInspector]
        public bool gameStarted;

        /// <summary>
        /// player1 is the host's own object, whose transform is sent to clients; player2 to player4
        /// are moved from the transforms of the filled remote slots, in slot order.
        /// </summary>
        public GameObject player1;
        public GameObject player2;
        public GameObject player3;
        public GameObject player4;

        private string remoteAdminPassword = "password";

        /// <summary>
        /// Wrapped as synchronized because the main thread enqueues and udpOutThread dequeues. Each
        /// entry is a Packet whose compiled connection id picks the recipient.
        /// </summary>
        [HideInInspector]
        public System.Collections.Queue udpSendQueue = System.Collections.Queue.Synchronized(new System.Collections.Queue());
        /// <summary>
        /// Enqueued from the main thread, the listener and the TCP readers; only tcpOutThread
        /// dequeues, so each client receives its packets in the order they were queued.
        /// </summary>
        [HideInInspector]
        public System.Collections.Queue tcpSendQueue = System.Collections.Queue.Synchronized(new System.Collections.Queue());
        /// <summary>
        /// Drained by Update, one message per frame.
        /// </summary>
        [HideInInspector]
        public static Queue<string> globalDebugQueue = new Queue<string>();
        [HideInInspector]
        public Queue<string> debugQueue = new Queue<string>();
        /// <summary>
        /// Ids of interactive objects whose state a client changed, queued for main-thread code to
        /// pick up.
        /// </summary>
        [HideInInspector]
        public Queue<int> updatedIObjectQueue = new Queue<int>();

        [HideInInspector]
        public Thread udpOutThread;
        [HideInInspector]
        public Thread tcpOutThread;
        [HideInInspector]
        public Thread udpInThread;
        [HideInInspector]
        public Thread connectionListenerThread;

        UDPManager udpManager;
        TcpListener tcpListener;

        /// <summary>
        /// Indexed by connection id: slot 0 is the host, and a client's connection id always equals
        /// its slot index. Its SyncRoot guards slot assignment together with currentPlayerCount.
        /// </summary>
        [HideInInspector]
        public ClientConnectionInfo[] connectedClients;
        [HideInInspector]
        public int latestClientID;

        [HideInInspector]
        public AsyncCallback recv;

        [HideInInspector]
        public Vector3 receivedPosition;

        /// <summary>
        /// Running counter in SyncPlayers that numbers the other players for each recipient.
        /// </summary>
        byte otherPlayerSynced;

        /// <summary>
        /// Stays null until PrepareIObjectArray is called, and object states received before then
        /// are dropped.
        /// </summary>
        [HideInInspector]
        public InteractiveObjectState[] iobjectStates;
        /// <summary>
        /// Created in PureNetworkInit; newMessages is raised whenever a line is added, for display
        /// code to poll.
        /// </summary>
        [HideInInspector]
        public List<string> chatMessages;
        [HideInInspector]
        public bool newMessages;

        [HideInInspector]
        public bool lobbyRefresh;

        /// <summary>
        /// Counts filled slots including the host, so it starts at 1; the listener accepts only
        /// while it is below MAX_USERS.
        /// </summary>
        private byte currentPlayerCount;

        void Start()
        {
        }

        void OnApplicationQuit()
        {
            // Only tears down when the network was started; otherwise the sockets and threads are
            // still null.
            if (running)
            {
                running = false;
                tcpListener.Stop();
                udpManager.socket.Close();
                udpOutThread.Abort();
                tcpOutThread.Abort();
                udpInThread.Abort();
                connectionListenerThread.Abort();
            }
        }

        void Update()
        {
            if (running && gameStarted)
            {
                // The host transform is refreshed before SyncPlayers runs, so a sync in this frame
                // sends the current host position.
                UpdateHostTransform();
                UpdateClientTransforms();

                if((syncTimer += Time.deltaTime) >= syncRate)
                {
                    SyncPlayers();
                    syncTimer = 0.0f;
                }
            }

            // At most one message from each queue is logged per frame; a backlog drains over the
            // following frames.
            if(debugQueue.Count > 0)
            {
                Debug.Log(debugQueue.Dequeue());
            }

            if(globalDebugQueue.Count > 0)
            {
                Debug.Log(globalDebugQueue.Dequeue());
            }
        }

        void PureNetworkInit()
        {
            // Set before any thread starts, because each worker loop exits as soon as it sees
            // false.
            running = true;

            InitClientInfo();
            // Zero selects random-seed mode, so a fresh random seed is chosen every time hosting
            // starts.
            SetSeed(0);

            chatMessages = new List<string>();

            udpManager = new UDPManager();
            udpManager.Server(SERVER_PORT);
            // Set before the receive thread starts, so the first UDP callback can already reach
            // OnDataReceived.
            udpManager.server = this;
            // Only created here; it is started on the listener thread.
            tcpListener = new TcpListener(IPAddress.Any, SERVER_PORT);
            udpInThread = new Thread(PureUDPReceive);
            udpInThread.Start();
            udpOutThread = new Thread(UDPSendStep);
            udpOutThread.Start();
            tcpOutThread = new Thread(TCPSendStep);
            tcpOutThread.Start();
            connectionListenerThread = new Thread(PureListenForConnections);
            connectionListenerThread.Start();
        }

        /// <summary>
        /// Host messages are tagged with "0", the host's connection id, stored locally and then
        /// sent to the slots whose bits are set in recipients.
        /// </summary>
        public void SendChatMessage(string message, ulong recipients)
        {
            chatMessages.Add("0" + " : " + message);
            newMessages = true;
            RelayChatMessage(new ChatMessage("0" + " : " + message, recipients));
        }

        public void RelayChatMessage(ChatMessage message)
        {
            // Bit i of recipients selects slot i: recipients 6 (binary 110) reaches slots 1 and 2.
            // Slot 0 is never sent to, and Math.Pow(2, i) equals 1 << i for these small indexes.
            for (int i = 1; i < MAX_USERS; ++i)
            {
                if (connectedClients[i].slotFilled && (message.recipients & (ulong)Math.Pow(2, i)) == (ulong)Math.Pow(2, i))
                {
                    tcpSendQueue.Enqueue(message.BuildCustomPacket(i));
                }
            }
        }

        void PureUDPReceive()
        {
            // Receive only posts the first asynchronous read and returns, so this thread ends at
            // once while later datagrams are handled on callback threads.
            udpManager.Receive();
        }

        /// <summary>
        /// Runs on a thread-pool thread, one per client, and treats every full buffer as one
        /// fixed-size packet. It passes a null endpoint to OnDataReceived, so the UDP endpoint
        /// checks do not apply to TCP data.
        /// </summary>
        void PureTCPReceive(object c)
        {
            byte[] buffer = new byte[PacketManager.BUFFERSIZE];
            ClientConnectionInfo cc = (ClientConnectionInfo)c;
            while(running && cc.slotFilled)
            {
                // A packet may arrive over several reads. A closed connection reads nothing, and
                // the buffer still holds the last packet; while the server runs, its slot is freed
                // as /disconnect frees it.
                int read = 0, n;
                while (read < buffer.Length && (n = cc.tcpsocket.Receive(buffer, read, buffer.Length - read, SocketFlags.None)) > 0)
                {
                    read += n;
                }
                if (read < buffer.Length)
                {
                    if (running)
                    {
                        OnCommandReceived(cc.connectionid, hostID, "/disconnect");
                    }
                    break;
                }
                // A packet carrying another slot's connection id is dropped, so a client cannot
                // send on behalf of someone else.
                if (PacketManager.GetCompiledConnectionID(buffer) == cc.connectionid)
                {
                    OnDataReceived(buffer, null);
                }
            }
            cc.tcpsocket.Close();
        }

        /// <summary>
        /// Runs on udpOutThread. A client's UDP endpoint is learned from its first datagram in
        /// OnDataReceived; until then its packets are dropped and only a debug line is queued.
        /// </summary>
        void PureSendFast(int cid, byte[] data)
        {
            if (connectedClients[cid].udphandshake)
            {
                udpManager.SendTo(data, connectedClients[cid].udpep);
            }
            else
            {
                debugQueue.Enqueue("Client ID" + cid + " UDP Handshake has not been performed!");
            }
        }

        void PureSend(int cid, byte[] data)
        {
            // Blocking send on the client's TCP socket, made from tcpOutThread.
            connectedClients[cid].tcpsocket.Send(data);
        }

        void PureListenForConnections()
        {
            tcpListener.Start();
            while (running)
            {
                // While every slot is full the loop keeps polling without accepting anyone, until
                // a /disconnect lowers the count.
                if (currentPlayerCount < MAX_USERS)
                {
                    Socket s = tcpListener.AcceptSocket();
                    ClientConnectionInfo c;
                    // Slot assignment and the increment share this lock with the decrement in
                    // /disconnect, so the count matches the filled slots.
                    lock (connectedClients.SyncRoot)
                    {
                        c = PlayerConnected(s);
                        ++currentPlayerCount;
                    }
                    // The reader starts before the welcome commands are queued. Queue order makes
                    // /setconnectionid go out before /udpinit, so the client knows its id before
                    // it starts UDP.
                    ThreadPool.QueueUserWorkItem(PureTCPReceive, c);
                    tcpSendQueue.Enqueue(PacketManager.BuildCMDPacket(c.connectionid, "/setconnectionid " + c.connectionid));
                    tcpSendQueue.Enqueue(PacketManager.BuildCMDPacket(c.connectionid, "/udpinit"));
                    // Every connected client, the new one included, gets the updated player list
                    // and lobby settings.
                    LobbyUpdate();
                }
            }
            connectionListenerThread.Abort();
            tcpListener.Stop();
        }

        /// <summary>
        /// Public entry point for hosting; PureNetworkInit rebuilds the slot array itself before
        /// starting the threads.
        /// </summary>
        public void PureServerInit()
        {
            InitClientInfo();
            PureNetworkInit();
        }

        public void UDPSendStep()
        {
            Packet p;
            while (running) {
                Queue q = Queue.Synchronized(udpSendQueue);
                if (q.Count > 0) {
                    p = (Packet)q.Dequeue();
                    // Null entries are skipped rather than sent.
                    if (p != null) {
                        PureSendFast(PacketManager.GetCompiledConnectionID(p), p.rawdata);
                    }
                }
            }
            udpOutThread.Abort();
        }

        public void TCPSendStep()
        {
            // Being the only consumer, this thread keeps each client's TCP packets in queue order.
            while (running)
            {
                if (tcpSendQueue.Count > 0)
                {
                    Packet p = (Packet)tcpSendQueue.Dequeue();
                    PureSend(PacketManager.GetCompiledConnectionID(p), p.rawdata);
                }
            }
            tcpOutThread.Abort();
        }

        public void SyncStep()
        {
            while (running)
            {
                if (gameStarted)
                {
                    SyncPlayers();
                }
            }
        }

        /// <summary>
        /// Resets every slot: slot 0 becomes the host at the loopback address with id 0, the rest
        /// are empty, and the player count goes back to 1.
        /// </summary>
        void InitClientInfo()
        {
            connectedClients = new ClientConnectionInfo[MAX_USERS];
            ClientConnectionInfo info = new ClientConnectionInfo();
            info.address = "127.0.0.1";
            info.username = "Host";
            info.port = SERVER_PORT;
            info.slotFilled = true;
            info.netvars = new NetVar();
            info.connectionid = 0;
            connectedClients[0] = info;
            currentPlayerCount = 1;

            for (int i = 1; i < MAX_USERS; i++)
            {
                info = new ClientConnectionInfo();
                info.slotFilled = false;
                connectedClients[i] = info;
            }
        }

        public void LobbyUpdate()
        {
            CommunicatePlayerList();
            CommunicateLobbyParams();
        }

        public void CommunicateLobbyParams()
        {
            Packet iseed = new Packet();
            Packet randommode = new Packet();
            // For each client, the seed and the random-mode flag are built as packets, decoded
            // back into Packet objects and bundled into one varpack, so both values arrive
            // together.
            for (int i = 1; i < MAX_USERS; ++i)
            {
                if (connectedClients[i].slotFilled)
                {
                    iseed = PacketManager.DecompilePacket(PacketManager.GetIntPacket(connectedClients[i].connectionid, NetVar.INT_GAMESEED, seed));
                    randommode = PacketManager.DecompilePacket(PacketManager.GetBoolPacket(connectedClients[i].connectionid, NetVar.BOOL_RANDOMSEEDMODE, randomSeedMode));
                    tcpSendQueue.Enqueue(PacketManager.GetVarpackPacket(connectedClients[i].connectionid, new Packet[] { iseed, randommode }));
                }
            }
        }

        public void Stop()
        {
            // Cleared before teardown, so the worker loops stop instead of using the sockets being
            // closed.
            running = false;
            StopServer();
            Debug.Log("Server Stopped");
        }

        /// <summary>
        /// Each filled remote slot gets one transform packet for every other filled slot that has a
        /// position, numbered from 1 upward by otherPlayerSynced. With slots 0, 1 and 3 filled,
        /// client 1 receives the host as 1 and slot 3 as 2, and client 3 receives the host as 1 and
        /// slot 1 as 2. The number is the recipient's local index, not a slot id.
        /// </summary>
        void SyncPlayers()
        {
            otherPlayerSynced = 0;

            for (int currentClient = 1; currentClient < MAX_USERS; ++currentClient)
            {
                if (connectedClients[currentClient].slotFilled)
                {
                    otherPlayerSynced = 0;
                    for (int playerToSync = 0; playerToSync < MAX_USERS; ++playerToSync)
                    {
                        if (connectedClients[playerToSync].slotFilled && currentClient != playerToSync && connectedClients[playerToSync].netvars.NVAR_TRANSFORM[NetVar.TRANSFORM_SELFPOSITION] != null)
                        {
                            udpSendQueue.Enqueue(PacketManager.GetTransformPacket(connectedClients[currentClient].connectionid, ++otherPlayerSynced, connectedClients[playerToSync].netvars.NVAR_TRANSFORM[NetVar.TRANSFORM_SELFPOSITION]));
                        }
                    }
                }
            }
        }

        public void UpdateHostTransform()
        {
            // A fresh snapshot of player1 goes into slot 0, so SyncPlayers sends the host like any
            // other player.
            connectedClients[0].netvars.NVAR_TRANSFORM[NetVar.TRANSFORM_SELFPOSITION] = new NetTransform(player1.transform);
        }

        /// <summary>
        /// The nth filled remote slot drives the (n+1)th player object: with slots 1 and 3 filled,
        /// slot 1 moves player2 and slot 3 moves player3. Only the yaw of the received rotation is
        /// applied.
        /// </summary>
        public void UpdateClientTransforms()
        {
            int clientsUpdated = 0;
            for (int i = 1; i < MAX_USERS; ++i)
            {
                if(connectedClients[i].slotFilled)
                {
                    ++clientsUpdated;
                    if(clientsUpdated == 1)
                    {
                        player2.transform.position = connectedClients[i].netvars.NVAR_TRANSFORM[NetVar.TRANSFORM_SELFPOSITION].position;
                        player2.transform.rotation = Quaternion.Euler(0, connectedClients[i].netvars.NVAR_TRANSFORM[NetVar.TRANSFORM_SELFPOSITION].localEulerAngles.y, 0);
                        player2.transform.localScale = connectedClients[i].netvars.NVAR_TRANSFORM[NetVar.TRANSFORM_SELFPOSITION].localScale;
                    }
                    if (clientsUpdated == 2)
                    {
                        player3.transform.position = connectedClients[i].netvars.NVAR_TRANSFORM[NetVar.TRANSFORM_SELFPOSITION].position;
                        player3.transform.rotation = Quaternion.Euler(0, connectedClients[i].netvars.NVAR_TRANSFORM[NetVar.TRANSFORM_SELFPOSITION].localEulerAngles.y, 0);
                        player3.transform.localScale = connectedClients[i].netvars.NVAR_TRANSFORM[NetVar.TRANSFORM_SELFPOSITION].localScale;
                    }
                    if (clientsUpdated == 3)
                    {
                        player4.transform.position = connectedClients[i].netvars.NVAR_TRANSFORM[NetVar.TRANSFORM_SELFPOSITION].position;
                        player4.transform.rotation = Quaternion.Euler(0, connectedClients[i].netvars.NVAR_TRANSFORM[NetVar.TRANSFORM_SELFPOSITION].localEulerAngles.y, 0);
                        player4.transform.localScale = connectedClients[i].netvars.NVAR_TRANSFORM[NetVar.TRANSFORM_SELFPOSITION].localScale;
                    }
                }
            }
        }

        public void StartGame()
        {
            // The flag is set before the commands are queued, so transform syncing starts on the
            // host's next frame.
            gameStarted = true;
            for (int i = 1; i < MAX_USERS; ++i)
            {
                if (connectedClients[i].slotFilled)
                {
                    tcpSendQueue.Enqueue(PacketManager.BuildCMDPacket(connectedClients[i].connectionid, "/startgame"));
                }
            }
        }

        public void ProcessVARPACK(Packet[] varpack)
        {
            foreach (Packet p in varpack)
            {
                ProcessPacket(p);
            }
        }

        public void ProcessPacket(Packet latestPacket)
        {
            // Packets claiming the host id 0, an id outside the array or an empty slot are
            // dropped.
            if (!IsRemoteClient(latestPacket.connectionID))
            {
                return;
            }
            // Values always go into the sender's own NetVar set, so a client can only change its
            // own variables.
            NetVar vars = connectedClients[latestPacket.connectionID].netvars;
            switch (latestPacket.type)
            {
                case PacketManager.TYPE_CMD:
                    /*CommandPacket*/
                    OnCommandReceived(latestPacket.connectionID, hostID, latestPacket.CMD_String);
                    break;
                case PacketManager.TYPE_BOOL:
                    /*BoolVarPacket*/
                    if (IsIndexInRange(vars.NVAR_BOOL, latestPacket.BOOL_ValueID))
                        vars.NVAR_BOOL[latestPacket.BOOL_ValueID] = latestPacket.BOOL_Value;
                    break;
                case PacketManager.TYPE_FLOAT:
                    /*FloatVarPacket*/
                    if (IsIndexInRange(vars.NVAR_FLOAT, latestPacket.FLOAT_ValueID))
                        vars.NVAR_FLOAT[latestPacket.FLOAT_ValueID] = latestPacket.FLOAT_Value;
                    break;
                case PacketManager.TYPE_INT:
                    /*IntVarPacket*/
                    if (IsIndexInRange(vars.NVAR_INT, latestPacket.INT_ValueID))
                        vars.NVAR_INT[latestPacket.INT_ValueID] = latestPacket.INT_Value;
                    break;
                case PacketManager.TYPE_LONG:
                    /*LongVarPacket*/
                    if (IsIndexInRange(vars.NVAR_LONG, latestPacket.LONG_ValueID))
                        vars.NVAR_LONG[latestPacket.LONG_ValueID] = latestPacket.LONG_Value;
                    break;
                case PacketManager.TYPE_SHORT:
                    /*ShortVarPacket*/
                    if (IsIndexInRange(vars.NVAR_SHORT, latestPacket.SHORT_ValueID))
                        vars.NVAR_SHORT[latestPacket.SHORT_ValueID] = latestPacket.SHORT_Value;
                    break;
                case PacketManager.TYPE_VECTOR:
                    /*V3VarPacket*/
                    if (IsIndexInRange(vars.NVAR_VECTOR, latestPacket.VEC3_ValueID))
                        vars.NVAR_VECTOR[latestPacket.VEC3_ValueID] = latestPacket.VEC3_Value;
                    break;
                case PacketManager.TYPE_TRANSFORM:
                    /*TransformPacket*/
                    if (IsIndexInRange(vars.NVAR_TRANSFORM, latestPacket.TRANSFORM_ValueID))
                        vars.NVAR_TRANSFORM[latestPacket.TRANSFORM_ValueID] = latestPacket.TRANSFORM_Value;
                    break;
                case PacketManager.TYPE_STRING:
                    /*StringVarPacket*/
                    if (IsIndexInRange(vars.NVAR_STRING, latestPacket.STRING_ValueID))
                        vars.NVAR_STRING[latestPacket.STRING_ValueID] = latestPacket.STRING_Value;
                    break;
                case PacketManager.TYPE_IOBJECTSTATE:
                    /*InteractiveObjectStatePacket*/
                    OnIObjectStateReceived(latestPacket.connectionID, latestPacket.IOBJSTATE_ID, latestPacket.IOBJSTATE_STATE);
                    break;
                case PacketManager.TYPE_IPACKETABLE:
                    /*CustomPacket*/
                    OnCustomPacketReceived(latestPacket);
                    break;
                case PacketManager.TYPE_ARRAY:
                    /*ArrayPacket*/
                    OnArrayReceived(latestPacket);
                    break;
            }
        }

        public void OnArrayReceived(Packet p)
        {

        }

        private bool IsRemoteClient(int cid)
        {
            // Worked cases with four slots: cid 0 is rejected because it is the host, cid 4 is
            // past the array, and cid 2 passes only while slot 2 is filled.
            return cid >= 1 && cid < connectedClients.Length && connectedClients[cid].slotFilled;
        }

        private static bool IsIndexInRange(ICollection values, int index)
        {
            // A null collection counts as out of range, so a missing array is skipped rather than
            // dereferenced.
            return values != null && index >= 0 && index < values.Count;
        }

        /// <summary>
        /// UDP callbacks pass the sender's endpoint, while TCP readers pass null. The connection id
        /// is read from the raw bytes before any decoding, and data for a host id or empty slot is
        /// dropped.
        /// </summary>
        public void OnDataReceived(byte[] rawData, IPEndPoint cep)
        {
            if (rawData == null || rawData.Length == 0)
            {
                return;
            }
            int cid = PacketManager.GetCompiledConnectionID(rawData);
            if (!IsRemoteClient(cid))
            {
                return;
            }
            // The first datagram from a slot fixes its UDP endpoint and completes the handshake.
            // Later datagrams claiming that id from any other endpoint are dropped.
            if(!connectedClients[cid].udphandshake && cep != null)
            {
                connectedClients[cid].udpep = cep;
                connectedClients[cid].udphandshake = true;
            }
            else if (cep != null && !cep.Equals(connectedClients[cid].udpep))
            {
                return;
            }
            // The first byte holds the packet type. A varpack is split into its inner packets, and
            // each one must carry the same connection id as the outer bytes.
            if(rawData[0] == PacketManager.TYPE_VARPACK)
            {
                foreach (Packet p in PacketManager.DecompileVARPACK(new Packet(rawData)))
                {
                    if (p.connectionID == cid)
                    {
                        ProcessPacket(p);
                    }
                }
            }
            else
            {
                Packet p = PacketManager.DecompilePacket(new Packet(rawData));
                if (p.connectionID == cid)
                {
                    ProcessPacket(p);
                }
            }
        }

        public void OnCustomPacketReceived(Packet packet)
        {
            switch(packet.CUSTOM_TYPE)
            {
                case PacketManager.CUSTOMTYPE_CHATMESSAGE:
                    //ChatMessage
                    chatMessages.Add(((ChatMessage)packet.CUSTOM_VALUE).message);
                    RelayChatMessage(((ChatMessage)packet.CUSTOM_VALUE));
                    newMessages = true;
                    break;
                default:
                    break;
            }
        }

        void OnIObjectStateReceived(int cid, int oid, InteractiveObjectState state)
        {
            // States are dropped until an array has been provided and when the object id falls
            // outside it.
            if (iobjectStates == null || oid < 0 || oid >= iobjectStates.Length)
            {
                return;
            }
            iobjectStates[oid] = state;
            // The new state is stored before broadcasting, so every filled remote slot, the sender
            // included, receives the stored value; the id is then queued for the main thread.
            SyncIObjectState(oid);
            updatedIObjectQueue.Enqueue(oid);
        }

        public void SyncIObjectState(int oid)
        {
            for(int i = 1; i < connectedClients.Length; ++i)
            {
                if(connectedClients[i].slotFilled)
                {
                    tcpSendQueue.Enqueue(PacketManager.GetIObjectStatePacket(connectedClients[i].connectionid, oid, iobjectStates[oid]));
                }
            }
        }

        public void PrepareIObjectArray(InteractiveObjectState[] states)
        {
            // Only the reference is kept, so the array's length fixes which object ids are
            // accepted.
            iobjectStates = states;
        }

        void OnCommandReceived(int cid, int hid, string command)
        {
            // Commands are matched by substring, and each check is a separate if, so one string
            // can set off more than one branch.
            if(command.Contains("/getseed"))
            {
                tcpSendQueue.Enqueue(PacketManager.BuildCMDPacket(cid, "/setseed " + seed));
            }
            if(command.Contains("/setname"))
            {
                ClientConnectionInfo info = connectedClients[cid];
                // Every occurrence of the "/setname " prefix is removed and the rest becomes the
                // name: "/setname Ann" gives "Ann".
                info.username = command.Replace("/setname ", "");
                connectedClients[cid] = info;
                CommunicatePlayerList();
            }

            if(command.Contains("/test"))
            {
                tcpSendQueue.Enqueue(PacketManager.GetBoolPacket(cid, 0, true));
            }

            if(command.Contains("/disconnect"))
            {
                // The slot is cleared before the socket closes, so the client's reader loop ends
                // at its next check. The count is decremented under the same lock the listener
                // uses to increment it.
                connectedClients[cid].slotFilled = false;
                connectedClients[cid].tcpsocket.Close();
                lock (connectedClients.SyncRoot)
                {
                    --currentPlayerCount;
                }
                CommunicatePlayerList();
            }
        }

        /// <summary>
        /// Takes the first empty slot from 1 upward; the listener calls it only while fewer than
        /// MAX_USERS players are counted. A fresh NetVar makes a reused slot start without the
        /// previous player's values, and the name stays "Player" until /setname arrives.
        /// </summary>
        public ClientConnectionInfo PlayerConnected(Socket tsock)
        {
            ClientConnectionInfo info = new ClientConnectionInfo();
            info.tcpsocket = tsock;
            info.username = "Player";

            int cid;
            for(cid = 1; cid < MAX_USERS; ++cid)
            {
                if(!connectedClients[cid].slotFilled)
                {
                    break;
                }
            }

            info.connectionid = cid;

            info.slotFilled = true;
            info.netvars = new NetVar();
            connectedClients[cid] = info;
            return info;
        }

        // The main thread and the receive threads call this; one call at a time reads the names
        // and queues them, so the last list sent holds the last names.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void CommunicatePlayerList()
        {
            ClientConnectionInfo player;
            // Each filled remote slot receives one name packet per filled slot, slot n mapping to
            // the SLOT(n+1)NAME index, then /lobbyRefresh. With three players, both remote clients
            // get three names and the refresh, four packets each.
            for (int i = 1; i < MAX_USERS; i++)
            {
                if (connectedClients[i].slotFilled == false)
                {
                    continue;
                }
                player = connectedClients[i];

                if (connectedClients[0].slotFilled)
                {
                    tcpSendQueue.Enqueue(PacketManager.GetStringPacket(player.connectionid, NetVar.STRING_SLOT1NAME, connectedClients[0].username));
                }
                if (connectedClients[1].slotFilled)
                {
                    tcpSendQueue.Enqueue(PacketManager.GetStringPacket(player.connectionid, NetVar.STRING_SLOT2NAME, connectedClients[1].username));
                }
                if (connectedClients[2].slotFilled)
                {
                    tcpSendQueue.Enqueue(PacketManager.GetStringPacket(player.connectionid, NetVar.STRING_SLOT3NAME, connectedClients[2].username));
                }
                if (connectedClients[3].slotFilled)
                {
                    tcpSendQueue.Enqueue(PacketManager.GetStringPacket(player.connectionid, NetVar.STRING_SLOT4NAME, connectedClients[3].username));
                }
                tcpSendQueue.Enqueue(PacketManager.BuildCMDPacket(player.connectionid, "/lobbyRefresh"));
                lobbyRefresh = true;
            }
        }

        void StopServer()
        {
            running = false;
            // Stopping the listener and closing the UDP socket ends the blocked accept and the
            // pending receive before the threads are aborted.
            tcpListener.Stop();
            udpManager.socket.Close();
            udpOutThread.Abort();
            tcpOutThread.Abort();
            udpInThread.Abort();
            connectionListenerThread.Abort();
            // A shut connection ends its client's blocked receive, which then closes the socket.
            for (int i = 1; i < MAX_USERS; ++i)
            {
                if (connectedClients[i].slotFilled)
                {
                    connectedClients[i].tcpsocket.Shutdown(SocketShutdown.Both);
                }
            }
        }

        public void SetSeed(int seed)
        {
            // Zero means pick a random seed; any other value is used as given and turns random
            // mode off, so SetSeed(42) stores 42 with randomSeedMode false.
            randomSeedMode = seed == 0;
            if (randomSeedMode)
            {
                // The random seed is reached by chaining three Random instances, the first seeded
                // from the tick count, each seeded from the previous one's output.
                rng = new System.Random(System.Environment.TickCount);
                seed = rng.Next();
                rng = new System.Random(seed);
                seed = rng.Next();
                rng = new System.Random(seed);
                seed = rng.Next();
            }
            this.seed = seed;
        }
    }

    /// <summary>
    /// Wraps one UDP socket in one of two modes: server mode binds to a port, accepts datagrams
    /// from any sender and replies with SendTo, while client mode connects to one address and uses
    /// Send. Received datagrams go to the server or the client object, depending on serverMode.
    /// </summary>
    public class UDPManager
    {
        public Socket socket;
        System.AsyncCallback recv;

        public bool serverMode;

        public Server server;
        public Client client;

        public class State
        {
            /// <summary>
            /// One buffer is used by every receive and travels as the async state.
            /// </summary>
            public byte[] buffer = new byte[PacketManager.BUFFERSIZE];
        }

        State state = new State();
        /// <summary>
        /// Overwritten by each completed receive with the sender's address.
        /// </summary>
        EndPoint epFrom = new IPEndPoint(IPAddress.Any, 0);

        public void Server(int port)
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Address reuse is set before Bind, the only point where it has effect.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Ttl = 255;
            socket.ReceiveTimeout = 1000;
            socket.SendTimeout = 1000;
            socket.Bind(new IPEndPoint(IPAddress.Any, port));
            serverMode = true;
        }

        public void Client(string address, int port)
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Ttl = 255;
            socket.ReceiveTimeout = 1000;
            socket.SendTimeout = 1000;
            // Connecting a UDP socket fixes the default remote end, so Send needs no endpoint.
            // IPAddress.Parse accepts only a literal IP address, not a host name.
            socket.Connect(IPAddress.Parse(address), port);
            serverMode = false;
        }

        public void Send(byte[] data)
        {
            socket.BeginSend(data, 0, data.Length, SocketFlags.None, (ar) => {
                socket.EndSend(ar);
            }, state);
        }

        public void SendTo(byte[] data, IPEndPoint endpoint)
        {
            socket.BeginSendTo(data, 0, data.Length, SocketFlags.None, endpoint, (ar) => {
                socket.EndSendTo(ar);
            }, state);
        }

        public void Receive()
        {
            byte[] received;
            epFrom = new IPEndPoint(IPAddress.Any, 0);

            // Each completion posts the next receive once it has handed its datagram on, so a
            // single call keeps receiving until the socket is closed, and the next datagram cannot
            // overwrite the buffer or epFrom first. Datagrams are read into a 256-byte buffer.
            socket.BeginReceiveFrom(state.buffer, 0, PacketManager.BUFFERSIZE, SocketFlags.None, ref epFrom, recv = (ar) =>
            {
                State so = (State)ar.AsyncState;
                int bytes = socket.EndReceiveFrom(ar, ref epFrom);
                // The exact byte count is copied into a new array, so the handler never shares the
                // buffer that the next receive reuses; a 40-byte datagram gives a 40-byte array.
                received = new byte[bytes];
                Array.ConstrainedCopy(so.buffer, 0, received, 0, bytes);
                if (serverMode)
                {
                    server.OnDataReceived(received, (IPEndPoint)epFrom);
                }
                else
                {
                    client.OnDataReceived(received);
                }
                socket.BeginReceiveFrom(so.buffer, 0, PacketManager.BUFFERSIZE, SocketFlags.None, ref epFrom, recv, so);
            }, state);
        }
    }
}
