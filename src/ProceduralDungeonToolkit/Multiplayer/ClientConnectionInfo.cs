using System.Net;
using System.Net.Sockets;

namespace ProceduralDungeonToolkit.Multiplayer
{
    /// <summary>
    /// One slot of the server's connection table. A class, so the receive loop of a client sees
    /// the slot being emptied.
    /// </summary>
    public class ClientConnectionInfo
    {
        public string address;
        public string username;
        public int port;
        public int connectionid;
        public bool slotFilled;
        public bool udphandshake;
        public NetVar netvars;
        public Socket tcpsocket;
        public IPEndPoint udpep;
    }
}
