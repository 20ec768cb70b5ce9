using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Example;
using ProceduralDungeonToolkit.Multiplayer;
using ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts;
using ProceduralDungeonToolkit.Scripts;
using UnityEngine;
using Xunit;
using static Tests.TestHost;

namespace Tests
{
    // Host and clients on 127.0.0.1, each test on a port of its own. The network threads write the
    // clients' net vars themselves, so the tests wait on those.
    public class MultiplayerTests
    {
        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Runs engine frames too when asked, for what the peers hand to the main thread in Update.
        static void WaitFor(Func<bool> done, bool frames = false)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (!done() && DateTime.UtcNow < end)
            {
                Thread.Sleep(10);
                if (frames)
                {
                    StandIn.Frame();
                }
            }
            Assert.True(done());
        }

        static Server Host(int port)
        {
            Server server = new Server();
            server.SERVER_PORT = port;
            server.PureServerInit();
            Listening(port);
            return server;
        }

        // The server's listener starts on its own thread.
        static void Listening(int port)
        {
            WaitFor(() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == port));
        }

        // Waits until the lobby update the join sends, last to the new slot, has reached it.
        static Client Join(int port, int slot)
        {
            Client client = new Client();
            client.ConnectToServer("127.0.0.1", port);
            WaitFor(() => client.connectionID == slot && client.netvars.NVAR_BOOL[NetVar.BOOL_RANDOMSEEDMODE]);
            return client;
        }

        // Client.StopClient and Server.Stop close sockets under the threads blocked on them and
        // abort them; Unity's runtime only logs what that raises, a plain Mono process ends. So
        // the tests end the loops as those threads check them: running off, then the client's
        // /disconnect, on which the server closes the connection and both receive loops return.
        static void Off(object side)
        {
            side.GetType().GetField("running", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(side, false);
        }

        static void Leave(Client client)
        {
            Off(client);
            client.PureSend(PacketManager.BuildCMDPacket(client.connectionID, "/disconnect").rawdata);
            client.tcpInThread.Join();
            client.outThread.Join();
        }

        static void Stop(Server server)
        {
            Off(server);
            server.udpOutThread.Join();
            server.tcpOutThread.Join();
            server.connectionListenerThread.IsBackground = true;
        }

        [Fact]
        public void ClientGetsTheSeedItAsksFor()
        {
            int port = FreePort();
            Server server = Host(port);
            Client client = Join(port, 1);
            try
            {
                server.SetSeed(4242);
                client.QuerySeed();
                WaitFor(() => client.netvars.NVAR_INT[NetVar.INT_GAMESEED] == 4242);
            }
            finally
            {
                Leave(client);
                Stop(server);
            }
        }

        // A client whose connection closes without /disconnect: its last packet is handled once,
        // and its slot is freed.
        [Fact]
        public void ClosedConnectionsLastChatMessageArrivesOnceAndItsSlotIsFreed()
        {
            int port = FreePort();
            Server server = Host(port);
            Client client = Join(port, 1);
            try
            {
                client.SendChatMessage("bye", 1);
                WaitFor(() => server.chatMessages.Count > 0);
                client.tcpInThread.IsBackground = true;
                client.ptcp.Client.Shutdown(SocketShutdown.Send);
                Thread.Sleep(200);
                Assert.Single(server.chatMessages, "1 : bye");
                WaitFor(() => !server.connectedClients[1].slotFilled);
            }
            finally
            {
                Off(client);
                Stop(server);
            }
        }

        // A packet the server sends in two parts is read whole; once the server closes the
        // connection, the client's receive thread ends.
        [Fact]
        public void ClientReadsASplitPacketWholeAndStopsOnAClosedConnection()
        {
            int port = FreePort();
            TcpListener server = new TcpListener(IPAddress.Loopback, port);
            server.Start();
            Client client = new Client();
            client.ConnectToServer("127.0.0.1", port);
            try
            {
                using (Socket s = server.AcceptSocket())
                {
                    byte[] name = PacketManager.GetStringPacket(0, NetVar.STRING_SLOT2NAME, "Alice").rawdata;
                    s.Send(name, 0, 8, SocketFlags.None);
                    Thread.Sleep(200);
                    s.Send(name, 8, name.Length - 8, SocketFlags.None);
                    WaitFor(() => client.netvars.NVAR_STRING[NetVar.STRING_SLOT2NAME] == "Alice");
                }
                Assert.True(client.tcpInThread.Join(TimeSpan.FromSeconds(20)));
            }
            finally
            {
                Off(client);
                server.Stop();
            }
        }

        // A packet a client sends in two parts is read whole by the server.
        [Fact]
        public void ServerReadsASplitPacketWhole()
        {
            int port = FreePort();
            Server server = Host(port);
            using (TcpClient raw = new TcpClient("127.0.0.1", port))
            {
                try
                {
                    WaitFor(() => server.connectedClients[1].slotFilled);
                    byte[] name = PacketManager.BuildCMDPacket(1, "/setname Alice").rawdata;
                    raw.Client.Send(name, 0, 8, SocketFlags.None);
                    Thread.Sleep(200);
                    raw.Client.Send(name, 8, name.Length - 8, SocketFlags.None);
                    WaitFor(() => server.connectedClients[1].username == "Alice");
                }
                finally
                {
                    Stop(server);
                }
            }
        }

        // Datagrams the server sends in bursts each reach the client, none overwritten by the next.
        [Fact]
        public void ClientGetsEachDatagramOfABurst()
        {
            int port = FreePort();
            Server server = Host(port);
            Client client = Join(port, 1);
            try
            {
                WaitFor(() => server.connectedClients[1].udphandshake);
                for (int round = 1; round <= 20; round++)
                {
                    for (int k = 1; k < 100; k++)
                    {
                        server.udpSendQueue.Enqueue(PacketManager.GetIntPacket(1, (byte)k, round * 1000 + k));
                    }
                    WaitFor(() => Enumerable.Range(1, 99).All(k => client.netvars.NVAR_INT[k] == round * 1000 + k));
                }
            }
            finally
            {
                Leave(client);
                Stop(server);
            }
        }

        [Fact]
        public void PlayerListStillReachesSlot2AfterSlot1Leaves()
        {
            int port = FreePort();
            Server server = Host(port);
            Client first = Join(port, 1);
            Client second = Join(port, 2);
            try
            {
                Leave(first);
                Assert.False(server.connectedClients[1].slotFilled);

                second.tcpSendQueue.Enqueue(PacketManager.BuildCMDPacket(second.connectionID, "/setname Bea"));
                WaitFor(() => second.netvars.NVAR_STRING[NetVar.STRING_SLOT3NAME] == "Bea");
            }
            finally
            {
                Leave(second);
                Stop(server);
            }
        }

        // Job 13: the host clicks Host and Start Game in the dungeon scene and generates; a client
        // opens the same door (same prefab, same network id) and its GeneratorMPLink sends that.
        [Fact]
        public void ClientsDoorOpeningReachesTheHostsDoor()
        {
            int port = FreePort();
            Scene();
            Do("type ServerPortField " + port);
            Do("click Map GeneratorMPLink.Host");
            Server server = GameObject.Find("Server").GetComponent<Server>();
            GameObject peer = new GameObject("ClientPeer");
            Client client = peer.AddComponent<Client>();
            client.player1 = client.player2 = client.player3 = client.player4 = new GameObject("Avatar");
            GeneratorMPLink link = peer.AddComponent<GeneratorMPLink>();
            link.client = client;
            try
            {
                Listening(port);
                client.ConnectToServer("127.0.0.1", port);
                WaitFor(() => client.connectionID == 1);
                Do("type LobbySeedField 5");
                Do("click Map GeneratorMPLink.SetSeed");
                Do("click Map GeneratorMPLink.StartGame");
                DungeonGenerator gen = GameObject.Find("Map").GetComponent<DungeonGenerator>();
                WaitFor(() => server.iobjectStates != null, true);

                DoorOpener hostDoor = gen.iobjects.OfType<DoorOpener>().First(d => !d.IsLocked && !d.IsOpen);
                DoorOpener clientDoor = UnityEngine.Object.Instantiate(hostDoor.gameObject).GetComponent<DoorOpener>();
                clientDoor.ForceOpenDoor();
                link.PerformNetworkedAction(clientDoor);
                WaitFor(() => hostDoor.IsOpen, true);
            }
            finally
            {
                if (client.isConnected)
                {
                    Leave(client);
                }
                Stop(server);
            }
        }
    }
}
