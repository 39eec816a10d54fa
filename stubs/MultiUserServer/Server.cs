// Stand-in for the game's multi-user servers (the entrance server and the runtime server), which are not in this
// code: a plain server on this machine that speaks the client's framing (NetworkManager's) and the main assembly's
// messages. The entrance server answers RuntimeServerRequest with the runtime server's address; the runtime server
// takes UserJoin, tells the other users, keeps each user's last update and sends UpdateRuntime with all users to
// everyone at TICK_RATE, passes on avatar changes and tells the others when a user disconnects or drops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Daltavio.VRWeb.MultiUser;
using Daltavio.VRWeb.NetworkMessages;

namespace MultiUserServer
{
    public sealed class Server : IDisposable
    {
        public const string DEFAULT_HOST = "127.0.0.1";
        public const int DEFAULT_ENTRANCE_PORT = 8080; // MockUser's entrance port
        public const int DEFAULT_RUNTIME_PORT = 8090;
        public const int TICK_RATE = 20;
        private const int MAX_PACKET_SIZE = 65536; // the client's receive buffer

        // The client's framing: [start magic][int size][message][end magic], its constants read from NetworkManager.
        private static readonly uint START_MAGIC_NUMBER = ClientConstant("START_MAGIC_NUMBER");
        private static readonly uint END_MAGIC_NUMBER = ClientConstant("END_MAGIC_NUMBER");

        private readonly string m_Host;
        private readonly TcpListener m_EntranceListener;
        private readonly TcpListener m_RuntimeListener;
        private readonly Action<string> m_Log;
        private readonly object m_Lock = new object();
        private readonly List<User> m_Connections = new List<User>();
        private readonly List<User> m_Users = new List<User>();
        private readonly List<Thread> m_Threads = new List<Thread>();
        private volatile bool m_Running;

        public int EntrancePort => ((IPEndPoint)m_EntranceListener.LocalEndpoint).Port;
        public int RuntimePort => ((IPEndPoint)m_RuntimeListener.LocalEndpoint).Port;
        public string RuntimeServerUrl => $"tcp://{m_Host}:{RuntimePort}";

        /// <summary>Port 0 picks a free port. The host must name this machine (127.0.0.1 or localhost).</summary>
        public Server(int entrancePort, int runtimePort, string host = DEFAULT_HOST, Action<string> log = null)
        {
            m_Host = host;
            var address = IPAddress.TryParse(host, out var parsed) ? parsed : IPAddress.Loopback;
            m_EntranceListener = new TcpListener(address, entrancePort);
            m_RuntimeListener = new TcpListener(address, runtimePort);
            m_Log = log ?? Console.WriteLine;
        }

        public void Start()
        {
            m_Running = true;
            m_EntranceListener.Start();
            m_RuntimeListener.Start();
            StartThread(() => Accept(m_EntranceListener, ServeEntranceClient));
            StartThread(() => Accept(m_RuntimeListener, ServeRuntimeUser));
            StartThread(Tick);
            m_Log($"Entrance server on {m_Host}:{EntrancePort}, runtime server on {RuntimeServerUrl}");
        }

        public void Dispose()
        {
            if (!m_Running)
            {
                return;
            }
            m_Running = false;
            m_EntranceListener.Stop();
            m_RuntimeListener.Stop();
            lock (m_Lock)
            {
                foreach (var connection in m_Connections)
                {
                    connection.Client.Close();
                }
            }
            Thread[] threads;
            lock (m_Threads)
            {
                threads = m_Threads.ToArray();
            }
            foreach (var thread in threads)
            {
                thread.Join(2000);
            }
            m_Log("Servers stopped");
        }

        private void StartThread(ThreadStart work)
        {
            var thread = new Thread(work) { IsBackground = true };
            lock (m_Threads)
            {
                m_Threads.RemoveAll(t => !t.IsAlive);
                m_Threads.Add(thread);
            }
            thread.Start();
        }

        private void Accept(TcpListener listener, Action<User> serve)
        {
            while (m_Running)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                client.NoDelay = true;
                client.SendTimeout = 2000;
                var connection = new User(client);
                lock (m_Lock)
                {
                    if (!m_Running)
                    {
                        client.Close();
                        return;
                    }
                    m_Connections.Add(connection);
                }
                StartThread(() => serve(connection));
            }
        }

        private void ServeEntranceClient(User connection)
        {
            try
            {
                byte[] message;
                while ((message = ReadPacket(connection.Stream)) != null)
                {
                    lock (m_Lock)
                    {
                        if (MessageFactory.GetMessageTypeFromBytes(message) == MessageType.RuntimeServerRequest)
                        {
                            Send(connection, MessageType.RuntimeServerRequestResponse, new RuntimeServerRequestResponse { Url = RuntimeServerUrl });
                        }
                        else
                        {
                            Send(connection, MessageType.Error, new Error { ErrorMessage = "The entrance server answers RuntimeServerRequest only" });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (m_Running)
                {
                    m_Log($"Entrance connection failed: {e.Message}");
                }
            }
            lock (m_Lock)
            {
                m_Connections.Remove(connection);
            }
            connection.Client.Close();
        }

        private void ServeRuntimeUser(User user)
        {
            string reason = "dropped its connection";
            try
            {
                byte[] message;
                while ((message = ReadPacket(user.Stream)) != null)
                {
                    lock (m_Lock)
                    {
                        if (!HandleRuntimeMessage(user, message))
                        {
                            reason = "disconnected";
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                reason = $"dropped its connection ({e.Message})";
            }
            lock (m_Lock)
            {
                m_Connections.Remove(user);
                if (m_Users.Remove(user))
                {
                    m_Log($"User {user.Join.Guid} {reason}");
                    foreach (var other in m_Users)
                    {
                        Send(other, MessageType.UserDisconnect, new UserDisconnectMessage { Guid = user.Join.Guid });
                    }
                }
            }
            user.Client.Close();
        }

        /// <summary>Handles one message of a runtime server user (under the lock); false when the user disconnects.</summary>
        private bool HandleRuntimeMessage(User user, byte[] message)
        {
            var messageType = MessageFactory.GetMessageTypeFromBytes(message);
            if (messageType == MessageType.UserJoin)
            {
                var join = Read<UserJoinMessage>(message);
                if (user.Join != null)
                {
                    Send(user, MessageType.Error, new Error { ErrorMessage = "Already joined" });
                    return true;
                }
                user.Join = join;
                m_Log($"User {join.Guid} joined (avatar '{join.AvatarModel}')");
                Send(user, MessageType.UserJoined, new UserJoinedMessage { Guid = join.Guid });
                foreach (var other in m_Users)
                {
                    Send(user, MessageType.UserJoin, other.Join);
                    Send(other, MessageType.UserJoin, join);
                }
                m_Users.Add(user);
                return true;
            }
            if (user.Join == null)
            {
                Send(user, MessageType.Error, new Error { ErrorMessage = $"Join before sending {messageType}" });
                return true;
            }
            switch (messageType)
            {
                case MessageType.UserVrUpdate:
                    user.LastUpdate = Read<UserVrUpdateMessage>(message);
                    return true;
                case MessageType.UserNonVrUpdate:
                    user.LastUpdate = Read<UserNonVrUpdateMessage>(message);
                    return true;
                case MessageType.UserChangeAvatarMessage:
                    var change = Read<UserChangeAvatarMessage>(message);
                    user.Join.AvatarLink = change.AvatarLink;
                    user.Join.AvatarModel = change.AvatarModel;
                    m_Log($"User {user.Join.Guid} changed avatar to '{change.AvatarModel}'");
                    foreach (var other in m_Users)
                    {
                        if (other != user)
                        {
                            Send(other, MessageType.UserChangeAvatarMessage, change);
                        }
                    }
                    return true;
                case MessageType.UserDisconnect:
                    return false;
                default:
                    Send(user, MessageType.Error, new Error { ErrorMessage = $"The runtime server does not take {messageType}" });
                    return true;
            }
        }

        private void Tick()
        {
            while (m_Running)
            {
                Thread.Sleep(1000 / TICK_RATE);
                lock (m_Lock)
                {
                    if (m_Users.Count == 0)
                    {
                        continue;
                    }
                    var update = new UpdateRuntimeMessage { TickRate = TICK_RATE };
                    foreach (var user in m_Users)
                    {
                        if (user.LastUpdate is UserVrUpdateMessage vrUpdate)
                        {
                            update.VrUsers.Add(vrUpdate);
                        }
                        else if (user.LastUpdate is UserNonVrUpdateMessage nonVrUpdate)
                        {
                            update.NonVrUsers.Add(nonVrUpdate);
                        }
                    }
                    var packet = Frame(new BinaryMessage<UpdateRuntimeMessage>(MessageType.UpdateRuntime, update).Serialize());
                    foreach (var user in m_Users)
                    {
                        SendPacket(user, packet);
                    }
                }
            }
        }

        private static T Read<T>(byte[] message) where T : BinaryData, new()
        {
            var offset = 0;
            var binaryMessage = new BinaryMessage<T>(MessageFactory.GetMessageTypeFromBytes(message), new T());
            binaryMessage.Deserialize(message, ref offset);
            return binaryMessage.MessagePayload;
        }

        private void Send<T>(User connection, MessageType messageType, T payload) where T : BinaryData, new()
        {
            SendPacket(connection, Frame(new BinaryMessage<T>(messageType, payload).Serialize()));
        }

        private void SendPacket(User connection, byte[] packet)
        {
            try
            {
                connection.Stream.Write(packet, 0, packet.Length);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // Its reading thread sees the closed connection and tells the others.
                connection.Client.Close();
            }
        }

        private static byte[] Frame(byte[] message)
        {
            var packet = new List<byte>();
            BinaryData.AppendBytes(packet, START_MAGIC_NUMBER);
            BinaryData.AppendBytes(packet, message.Length);
            BinaryData.AppendBytes(packet, message);
            BinaryData.AppendBytes(packet, END_MAGIC_NUMBER);
            return packet.ToArray();
        }

        /// <summary>The message of the next packet; null when the other side closed the connection between packets.</summary>
        private static byte[] ReadPacket(NetworkStream stream)
        {
            var header = new byte[8];
            if (stream.ReadAtLeast(header, header.Length, false) < header.Length)
            {
                return null;
            }
            if (BitConverter.ToUInt32(header, 0) != START_MAGIC_NUMBER)
            {
                throw new IOException("Invalid start magic number");
            }
            int size = BitConverter.ToInt32(header, 4);
            if (size < 2 || size > MAX_PACKET_SIZE)
            {
                throw new IOException($"Invalid packet size: {size}");
            }
            var message = new byte[size];
            stream.ReadExactly(message, 0, size);
            var endMagic = new byte[4];
            stream.ReadExactly(endMagic, 0, endMagic.Length);
            if (BitConverter.ToUInt32(endMagic, 0) != END_MAGIC_NUMBER)
            {
                throw new IOException("Invalid end magic number");
            }
            return message;
        }

        private static uint ClientConstant(string name)
        {
            return (uint)typeof(NetworkManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
        }

        /// <summary>A connection; on the runtime server, a user once it joined.</summary>
        private sealed class User
        {
            public readonly TcpClient Client;
            public readonly NetworkStream Stream;
            public UserJoinMessage Join;
            public BinaryData LastUpdate;

            public User(TcpClient client)
            {
                Client = client;
                Stream = client.GetStream();
            }
        }
    }
}
