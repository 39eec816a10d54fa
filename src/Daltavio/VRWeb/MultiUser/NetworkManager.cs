/*
 * Connects a Unity client to a multi-user server in two stages: a coroutine asks an entrance
 * server for a runtime server address in one framed request and reply, then opens a TCP connection
 * to that runtime server, sends a join message and starts a background thread that reads packets.
 * Every packet in both directions is a start marker, a four-byte length, the payload and an end
 * marker. The receive thread decodes each payload through a handler table keyed by MessageType and
 * queues the matching event, which Update runs on the main thread within a per-frame time budget.
 * Failures set a flag that Update turns into delayed reconnect attempts, capped at five, and
 * CleanUp sends a disconnect and closes everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Daltavio.VRWeb.NetworkMessages;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace Daltavio.VRWeb.MultiUser
{
    /// <summary>
    /// Its GameObject's position becomes the join start position, and Awake must have run before
    /// any packet arrives, as it builds the handler table.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        /// <summary>
        /// Markers written around every sent packet and checked on every received one; BitConverter
        /// handles them in the machine's byte order on both sides.
        /// </summary>
        private const uint START_MAGIC_NUMBER = 0xDEADBEEF;
        private const uint END_MAGIC_NUMBER = 0xBEEFD00D;

        /// <summary>
        /// Shared by the entrance exchange and the runtime connection, which open them one after
        /// the other; set to null whenever closed.
        /// </summary>
        private TcpClient m_TcpClient;
        private NetworkStream m_Stream;
        /// <summary>
        /// Background reader for the runtime connection, started only after the join message has
        /// been sent.
        /// </summary>
        private Thread m_ReceiveThread;
        /// <summary>
        /// Written on the main thread and read by the receive thread as its loop condition, hence
        /// volatile; clearing it before the socket closes tells the receive thread the close is
        /// intended.
        /// </summary>
        private volatile bool m_IsConnected;
        /// <summary>
        /// Lets SendPacket write the entrance request while m_IsConnected is still false.
        /// </summary>
        private volatile bool m_IsConnectedToEntranceServer;
        
        /// <summary>
        /// Time.time of the last avatar update sent; the VR and non-VR senders share it, so
        /// together they send at most about 30 updates per second.
        /// </summary>
        private float m_LastUpdateTime;
        
        /// <summary>
        /// Defaults replaced by ConnectToEntranceServerCoroutine and kept for
        /// ReconnectToRuntimeServer when no runtime server address is known.
        /// </summary>
        private string m_EntranceServerIp = "127.0.0.1";
        private int m_EntranceServerPort = 8081;
        /// <summary>
        /// Holds the latest avatar, updated by SendChangeAvatarMessage even while offline, so a
        /// reconnect joins with the current avatar.
        /// </summary>
        private string m_AvatarLink = "";
        private string m_AvatarModel = "";
        
        public delegate void ErrorHandler(Error error);
        public delegate void UserJoinedHandler(UserJoinedMessage message);
        public delegate void UserJoinHandler(UserJoinMessage message);
        public delegate void UserChangeAvatarHandler(UserChangeAvatarMessage message);
        public delegate void UpdateRuntimeHandler(UpdateRuntimeMessage message);
        public delegate void UserDisconnectHandler(UserDisconnectMessage message);
        
        /// <summary>
        /// These events are invoked only from Update on the main thread, and a null delegate is
        /// skipped.
        /// </summary>
        public ErrorHandler OnError;
        public UserJoinedHandler OnUserJoined;
        public UserJoinHandler OnUserJoin;
        public UserChangeAvatarHandler OnUserChangeAvatar;
        public UpdateRuntimeHandler OnUpdateRuntime;
        public UserDisconnectHandler OnUserDisconnect;
        
        private string m_UserId = "";
        /// <summary>
        /// Events from the receive thread waiting for the main thread; the queue is also the lock
        /// object both threads take around it.
        /// </summary>
        private readonly Queue<Action> m_ExecuteOnMainThread = new Queue<Action>();
        /// <summary>
        /// Reused for every packet, and a payload above 65536 bytes is refused; both the entrance
        /// reply reader and the receive thread fill these buffers.
        /// </summary>
        private readonly byte[] m_SizeHeader = new byte[4];
        private readonly byte[] m_ReceiveBuffer = new byte[65536];

        /// <summary>
        /// Built in Awake and only read afterwards, so the receive thread uses it without a lock;
        /// types with no entry, such as UserVrUpdate, are logged and dropped.
        /// </summary>
        private Dictionary<MessageType, Action<byte[], int>> m_MessageHandlers;
        
        /// <summary>
        /// Set on failures from either thread; Update acts on it once m_ReconnectDelay has run out.
        /// </summary>
        private volatile bool m_ShouldReconnect = false;
        /// <summary>
        /// Counts attempts since the last successful connect; Update stops trying at 5, and a
        /// successful TCP connect resets it to 0.
        /// </summary>
        private int m_ReconnectCount = 0;
        private float m_ReconnectDelay = 5.0f;
        /// <summary>
        /// Set only after a runtime connect succeeds; while it is empty, reconnects go back through
        /// the entrance server.
        /// </summary>
        private string m_LastConnectedRuntimeServer = "";
        
        public bool IsConnected => m_IsConnected;

        private void Awake()
        {
            InitializeMessageHandlers();
        }

        private void InitializeMessageHandlers()
        {
            m_MessageHandlers = new Dictionary<MessageType, System.Action<byte[], int>>
            {
                { MessageType.Error, HandleError },
                { MessageType.UserJoined, HandleUserJoined },
                { MessageType.UserJoin, HandleUserJoin },
                { MessageType.UserChangeAvatarMessage, HandleUserChangeAvatar },
                { MessageType.UpdateRuntime, HandleUpdateRuntime },
                { MessageType.UserDisconnect, HandleUserDisconnect }
            };
        }

        private void Update()
        {
            // Each round waits 5 seconds of frame time, about 300 frames at 60 fps; after five
            // failed attempts the flag stays set but no further attempt is made.
            if (m_ShouldReconnect)
            {
                m_ReconnectDelay -= Time.deltaTime;
                if (m_ReconnectDelay <= 0f && m_ReconnectCount < 5)
                {
                    m_ReconnectCount++;
                    m_ReconnectDelay = 5.0f;
                    // Cleared before the attempt so that a failure inside it can set the flag
                    // again for the next round.
                    m_ShouldReconnect = false;
                    ReconnectToRuntimeServer();
                }
            }
            
            // Callbacks run until 0.016 s have passed since this point, about one frame at 60 fps,
            // and the rest wait for the next frame; the check comes before each one, so with 5 ms
            // callbacks the ones starting at 0, 5, 10 and 15 ms run and the fifth waits.
            var frameStartTime = Time.realtimeSinceStartup; 
            var maxFrameTime = 0.016f; 
            
            // The lock is held while callbacks run, so the receive thread waits to enqueue until
            // this batch ends.
            lock (m_ExecuteOnMainThread)
            {
                while (m_ExecuteOnMainThread.Count > 0 && (Time.realtimeSinceStartup - frameStartTime) < maxFrameTime)
                {
                    var action = m_ExecuteOnMainThread.Dequeue();
                    action.Invoke();
                }
            }
        }

        /// <summary>
        /// Starts the two-stage connect without blocking the caller; outcomes appear only as log
        /// messages and the On* events.
        /// </summary>
        public void ConnectToEntranceServer(string userId, string entranceServerIp, int entranceServerPort, string avatarLink, string avatarModel)
        {
            StartCoroutine(ConnectToEntranceServerCoroutine(userId, entranceServerIp, entranceServerPort, avatarLink, avatarModel));
        }
        
        /// <summary>
        /// Stores the arguments for later reconnects, connects, sends one RuntimeServerRequest and
        /// reads one framed reply here on the main thread, then hands the returned Url to
        /// ConnectToRuntimeServer.
        /// </summary>
        public IEnumerator ConnectToEntranceServerCoroutine(string userId, string entranceServerIp, int entranceServerPort, string avatarLink, string avatarModel)
        {
            m_AvatarLink = avatarLink;
            m_AvatarModel = avatarModel;
            
            m_UserId = userId;
            m_EntranceServerIp = entranceServerIp;
            m_EntranceServerPort = entranceServerPort;
            
            // A new TcpClient per attempt, since one that has been closed cannot be connected
            // again.
            m_TcpClient = new TcpClient();

            yield return StartCoroutine(ConnectTcpClientAsync(entranceServerIp, entranceServerPort));

            // ConnectTcpClientAsync only logs a failed connect, so the outcome is checked through
            // Connected here.
            if (!m_TcpClient.Connected)
            {
                Debug.LogError($"Could not connect to entrance server! Address: '{entranceServerIp}:{entranceServerPort}'");
                m_TcpClient.Close();
                m_ShouldReconnect = true;
                yield break;
            }
            
            // Reset only after a successful TCP connect, so failed connects count toward the limit
            // of 5 in Update.
            m_ReconnectCount = 0;
            
            m_Stream = m_TcpClient.GetStream();
            // Must be set before SendPacket, which drops messages while neither connection flag is
            // set.
            m_IsConnectedToEntranceServer = true;
            
            var runtimeServerRequest = new RuntimeServerRequest();
            var message = new BinaryMessage<RuntimeServerRequest>(MessageType.RuntimeServerRequest, runtimeServerRequest);
            
            var messageBytes = message.Serialize();
            
            SendPacket(messageBytes);
            
            // The game goes on while the entrance server takes its time: read once its reply (or its close) is there.
            yield return new WaitUntil(() => m_TcpClient.Client.Poll(0, SelectMode.SelectRead));
            
            // The reply uses the same framing as ReceiveData; any bad part is logged and the
            // coroutine stops without requesting a reconnect.
            var magicNumber = new byte[4];
            if (!ReadExactly(magicNumber))
            {
                Debug.LogError("Failed to read start magic number");
                yield break;
            }
            
            // Read in the machine's byte order, matching how SendPacket writes the marker.
            var startMagic = BitConverter.ToUInt32(magicNumber, 0);
            if (startMagic != START_MAGIC_NUMBER)
            {
                Debug.LogError("Invalid start magic number");
                yield break;
            }
            
            if (!ReadExactly(m_SizeHeader))
            {
                Debug.LogError("Failed to read packet size header");
                yield break;
            }
            
            // Length of the payload alone, without markers; 0 to 65536 is accepted.
            var packetSize = BitConverter.ToInt32(m_SizeHeader, 0);
            if (packetSize < 0 || packetSize > m_ReceiveBuffer.Length)
            {
                Debug.LogError($"Invalid packet size: {packetSize}");
                yield break;
            }
            
            // Read may return fewer bytes than asked, so it loops until the whole payload is in
            // the buffer.
            var receivedBytes = 0;
            while (receivedBytes < packetSize)
            {
                var read = m_Stream.Read(m_ReceiveBuffer, receivedBytes, packetSize - receivedBytes);
                if (read == 0)
                {
                    Debug.LogError("Connection closed by server");
                    yield break;
                }
                receivedBytes += read;
            }
            
            var endMagicNumber = new byte[4];
            if (!ReadExactly(endMagicNumber))
            {
                Debug.LogError("Failed to read end magic number");
                yield break;
            }
            
            var endMagic = BitConverter.ToUInt32(endMagicNumber, 0);
            if (endMagic != END_MAGIC_NUMBER)
            {
                Debug.LogError("Invalid end magic number");
                yield break;
            }
            
            // Either reply is decoded from the start of the reused buffer.
            var offset = 0;

            // An Error reply closes the entrance connection and ends the attempt with no
            // reconnect.
            if (MessageFactory.GetMessageTypeFromBytes(m_ReceiveBuffer) == MessageType.Error)
            {
                var receivedBinaryMessage = new BinaryMessage<Error>(MessageType.Error, new Error());
                receivedBinaryMessage.Deserialize(m_ReceiveBuffer, ref offset);

                var error = receivedBinaryMessage.MessagePayload;
                
                Debug.LogError($"Invalid response from entrance server: {error.ErrorMessage}");
                
                DisconnectFromEntranceServer();
                
                yield break;
            }
            
            var receivedMessage = new BinaryMessage<RuntimeServerRequestResponse>(MessageType.RuntimeServerRequestResponse, new RuntimeServerRequestResponse());
            receivedMessage.Deserialize(m_ReceiveBuffer, ref offset);

            var url = receivedMessage.MessagePayload.Url;
            
            // The entrance connection closes before the runtime one opens, as both use the same
            // client and stream fields.
            DisconnectFromEntranceServer();
            ConnectToRuntimeServer(url, avatarLink, avatarModel);
        }
        
        /// <summary>
        /// Polls the connect task once per frame instead of blocking the main thread; a faulted
        /// connect is only logged.
        /// </summary>
        private IEnumerator ConnectTcpClientAsync(string host, int port)
        {
            var connectTask = m_TcpClient.ConnectAsync(host, port);

            while (!connectTask.IsCompleted)
            {
                yield return null;
            }
            
            if (connectTask.IsFaulted)
            {
                Debug.LogError(connectTask.Exception);
            }
        }

        /// <summary>
        /// After this, SendPacket no longer writes for the entrance stage because its flag is
        /// cleared.
        /// </summary>
        private void DisconnectFromEntranceServer()
        {
            if (m_Stream != null)
            {
                m_Stream.Close();
                m_Stream = null;
            }

            if (m_TcpClient != null)
            {
                m_TcpClient.Close();
                m_TcpClient = null;
            }

            m_IsConnectedToEntranceServer = false;
        }

        private void ConnectToRuntimeServer(string serverUrl, string avatarLink, string avatarModel)
        {
            StartCoroutine(ConnectToRuntimeServerCoroutine(serverUrl, avatarLink, avatarModel));
        }

        /// <summary>
        /// Closes any earlier runtime connection first; CleanUpConnection clears m_IsConnected
        /// before closing, so the old receive thread ends without asking for a reconnect.
        /// </summary>
        private IEnumerator ConnectToRuntimeServerCoroutine(string serverUrl, string avatarLink, string avatarModel)
        {
            CleanUpConnection();
            
            var split = serverUrl.Split(':');
            if (split.Length != 3)
            {
                Debug.LogError($"Invalid server URL: {serverUrl}");
                yield break;
            }
            
            var host = split[1].Substring(2); // Remove "//" from host
            var port = int.Parse(split[2]);
            
            m_TcpClient = new TcpClient();
            
            yield return StartCoroutine(ConnectTcpClientAsync(host, port));

            if (!m_TcpClient.Connected)
            {
                Debug.LogError($"Could not connect to runtime server! Address: '{host}:{port}'");
                m_TcpClient.Close();
                m_ShouldReconnect = true;
                yield break;
            }
            
            m_ReconnectCount = 0;
            
            m_Stream = m_TcpClient.GetStream();
            // Set before the join is sent, since SendPacket drops messages while both connection
            // flags are false, and before the thread starts, since it is that thread's loop
            // condition.
            m_IsConnected = true;
            
            var userMessage = new UserJoinMessage();
            userMessage.Guid = m_UserId;
            userMessage.AvatarLink = avatarLink;
            userMessage.AvatarModel = avatarModel;
            // The start position is this GameObject's world position at connect time.
            userMessage.StartPosition.X = transform.position.x;
            userMessage.StartPosition.Y = transform.position.y;
            userMessage.StartPosition.Z = transform.position.z;
            userMessage.IsTransferred = false;
            
            var message = new BinaryMessage<UserJoinMessage>(MessageType.UserJoin, userMessage);
            SendPacket(message.Serialize());
            
            // Recorded only after the join is sent, so later reconnects come back here instead of
            // going through the entrance server.
            m_LastConnectedRuntimeServer = serverUrl;
            
            // A background thread does not keep the process alive on quit.
            m_ReceiveThread = new Thread(ReceiveData);
            m_ReceiveThread.IsBackground = true;
            m_ReceiveThread.Start();
            
            Debug.Log($"Connected to runtime server: {serverUrl}");
        }

        /// <summary>
        /// Frames a payload as start marker, Int32 length, payload and end marker; a 10-byte
        /// payload becomes 4 + 4 + 10 + 4 = 22 bytes written in one call.
        /// </summary>
        private void SendPacket(byte[] messageBytes)
        {
            // Returns silently when no connection is marked open.
            if (!m_IsConnected && !m_IsConnectedToEntranceServer)
            {
                return;
            }
            
            try
            {
                var startMagicBytes = BitConverter.GetBytes(START_MAGIC_NUMBER);
                var sizeBytes = BitConverter.GetBytes(messageBytes.Length);
                var endMagic = BitConverter.GetBytes(END_MAGIC_NUMBER);
                
                var fullMessage = new byte[startMagicBytes.Length + sizeBytes.Length + messageBytes.Length + endMagic.Length];
                Buffer.BlockCopy(startMagicBytes, 0, fullMessage, 0, startMagicBytes.Length);
                Buffer.BlockCopy(sizeBytes, 0, fullMessage, startMagicBytes.Length, sizeBytes.Length);
                Buffer.BlockCopy(messageBytes, 0, fullMessage, startMagicBytes.Length + sizeBytes.Length, messageBytes.Length);
                Buffer.BlockCopy(endMagic, 0, fullMessage, startMagicBytes.Length + sizeBytes.Length + messageBytes.Length, endMagic.Length);
                
                m_Stream.Write(fullMessage, 0, fullMessage.Length);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error sending data: {e.Message}");
                // A failed write only clears m_IsConnected; no reconnect is requested, and the
                // receive loop ends without logging when it next checks the flag or a read fails.
                m_IsConnected = false;
            }
        }

        /// <summary>
        /// Runs on m_ReceiveThread, blocking in Read for one framed packet at a time and
        /// dispatching each, until m_IsConnected is cleared or a read or framing check throws.
        /// </summary>
        private void ReceiveData()
        {
            try
            {
                while (m_IsConnected)
                {
                    var magicNumberBytes = new byte[4];
                    if (!ReadExactly(magicNumberBytes))
                    {
                        throw new Exception("Failed to read start magic number");
                    }
                    
                    var receivedStartMagic = BitConverter.ToUInt32(magicNumberBytes, 0);
                    if (receivedStartMagic != START_MAGIC_NUMBER)
                    {
                        throw new Exception("Invalid start magic number");
                    }
                    
                    if (!ReadExactly(m_SizeHeader))
                    {
                        throw new Exception("Failed to read packet size header");
                    }

                    var packetSize = BitConverter.ToInt32(m_SizeHeader, 0);
                    if (packetSize < 0 || packetSize > m_ReceiveBuffer.Length)
                    {
                        throw new Exception($"Invalid packet size: {packetSize}");
                    }
                    
                    var receivedBytes = 0;
                    while (receivedBytes < packetSize)
                    {
                        var read = m_Stream.Read(m_ReceiveBuffer, receivedBytes, packetSize - receivedBytes);
                        if (read == 0)
                        {
                            throw new Exception("Connection closed by server");
                        }
                        receivedBytes += read;
                    }

                    var endMagicNumberBytes = new byte[4];
                    if (!ReadExactly(endMagicNumberBytes))
                    {
                        throw new Exception("Failed to read end magic number");
                    }
                    
                    var receivedEndMagic = BitConverter.ToUInt32(endMagicNumberBytes, 0);
                    if (receivedEndMagic != END_MAGIC_NUMBER)
                    {
                        throw new Exception("Invalid end magic number");
                    }

                    // The whole 64 KB buffer is passed, not packetSize; bytes past the payload are
                    // left over from earlier packets.
                    ProcessMessage(m_ReceiveBuffer);
                }
            }
            catch (Exception e)
            {
                // A connection this client closed itself is no error and is not reconnected.
                if (m_IsConnected)
                {
                    Debug.LogError($"Error receiving data: {e.Message}");
                    m_ShouldReconnect = true;
                }
                // Cleared in both cases so that senders stop writing to this connection.
                m_IsConnected = false;
            }
        }

        // Reads exactly buffer.Length bytes, which TCP may deliver in several pieces; false when the stream ends first.
        private bool ReadExactly(byte[] buffer)
        {
            var received = 0;
            while (received < buffer.Length)
            {
                var read = m_Stream.Read(buffer, received, buffer.Length - received);
                if (read == 0)
                {
                    return false;
                }
                received += read;
            }
            return true;
        }

        private void ProcessMessage(byte[] message)
        {
            // The first two bytes of the payload give the type as an Int16 in the machine's byte
            // order; the handler is still given offset 0, the start of the payload.
            var messageType = (MessageType)BitConverter.ToInt16(message, 0);
            var offset = 0;

            if (m_MessageHandlers.TryGetValue(messageType, out var handler))
            {
                handler.Invoke(message, offset);
            }
            else
            {
                Debug.LogWarning($"Unknown message type: {messageType}");
            }
        }
        
        /// <summary>
        /// Runs on the receive thread: it decodes here and queues only the event call, so
        /// subscribers run on the main thread in Update; the other Handle methods follow the same
        /// pattern.
        /// </summary>
        private void HandleError(byte[] message, int offset)
        {
            var receivedMessage = new BinaryMessage<Error>(MessageType.Error, new Error());
            receivedMessage.Deserialize(message, ref offset);
            
            lock (m_ExecuteOnMainThread)
            {
                m_ExecuteOnMainThread.Enqueue(() =>
                {
                    OnError?.Invoke(receivedMessage.MessagePayload);
                });
            }
        }

        private void HandleUserJoined(byte[] message, int offset)
        {
            var receivedMessage = new BinaryMessage<UserJoinedMessage>(MessageType.UserJoined, new UserJoinedMessage());
            receivedMessage.Deserialize(message, ref offset);
            
            lock (m_ExecuteOnMainThread)
            {
                m_ExecuteOnMainThread.Enqueue(() =>
                {
                    OnUserJoined?.Invoke(receivedMessage.MessagePayload);
                });
            }
        }
        
        private void HandleUserJoin(byte[] message, int offset)
        {
            var receivedMessage = new BinaryMessage<UserJoinMessage>(MessageType.UserJoin, new UserJoinMessage());
            receivedMessage.Deserialize(message, ref offset);
            
            lock (m_ExecuteOnMainThread)
            {
                m_ExecuteOnMainThread.Enqueue(() =>
                {
                    OnUserJoin?.Invoke(receivedMessage.MessagePayload);
                });
            }
        }
        
        private void HandleUserDisconnect(byte[] message, int offset)
        {
            var receivedMessage = new BinaryMessage<UserDisconnectMessage>(MessageType.UserDisconnect, new UserDisconnectMessage());
            receivedMessage.Deserialize(message, ref offset);
            
            lock (m_ExecuteOnMainThread)
            {
                m_ExecuteOnMainThread.Enqueue(() =>
                {
                    OnUserDisconnect?.Invoke(receivedMessage.MessagePayload);
                });
            }
        }
        
        private void HandleUserChangeAvatar(byte[] message, int offset)
        {
            var receivedMessage = new BinaryMessage<UserChangeAvatarMessage>(MessageType.UserChangeAvatarMessage, new UserChangeAvatarMessage());
            receivedMessage.Deserialize(message, ref offset);
            
            lock (m_ExecuteOnMainThread)
            {
                m_ExecuteOnMainThread.Enqueue(() =>
                {
                    OnUserChangeAvatar?.Invoke(receivedMessage.MessagePayload);
                });
            }
        }
        
        private void HandleUpdateRuntime(byte[] message, int offset)
        {
            var receivedMessage = new BinaryMessage<UpdateRuntimeMessage>(MessageType.UpdateRuntime, new UpdateRuntimeMessage());
            receivedMessage.Deserialize(message, ref offset);
            
            lock (m_ExecuteOnMainThread)
            {
                m_ExecuteOnMainThread.Enqueue(() =>
                {
                    OnUpdateRuntime?.Invoke(receivedMessage.MessagePayload);
                });
            }
        }

        /// <summary>
        /// The avatar is stored even when offline, so the next join or reconnect uses it; it is
        /// sent only while connected to a runtime server.
        /// </summary>
        public void SendChangeAvatarMessage(string avatarLink, string avatarModel)
        {
            m_AvatarLink = avatarLink;
            m_AvatarModel = avatarModel;
            
            if (!m_IsConnected)
            {
                return;
            }
            
            var userChangeAvatarMessage = new UserChangeAvatarMessage();
            userChangeAvatarMessage.Guid = m_UserId;
            userChangeAvatarMessage.AvatarLink = avatarLink;
            userChangeAvatarMessage.AvatarModel = avatarModel;
            
            var message = new BinaryMessage<UserChangeAvatarMessage>(MessageType.UserChangeAvatarMessage, userChangeAvatarMessage);
            
            SendPacket(message.Serialize());
        }
        
        public void SendUserDataVr(AvatarStateVr avatarState)
        {
            if (!m_IsConnected)
            {
                return;
            }
            
            // 1/30 s is about 0.033 s of Time.time, which follows Unity's scaled clock; calls
            // sooner than that after the last send of either kind are dropped, not queued.
            if (Time.time - m_LastUpdateTime < 1.0f/30.0f)
            {
                return;
            }

            var userVrUpdateMessage = new UserVrUpdateMessage()
            {
                Guid = m_UserId,
                Transform = new UserTransform(avatarState.Position, avatarState.Rotation),
                HeadTransform = new UserTransform(avatarState.HeadPosition, avatarState.HeadRotation),
                LeftHandTransform = new UserTransform(avatarState.LeftHandPosition, avatarState.LeftHandRotation),
                RightHandTransform = new UserTransform(avatarState.RightHandPosition, avatarState.RightHandRotation),
                LeftFeetTransform = new UserTransform(avatarState.LeftFootPosition, avatarState.LeftFootRotation),
                RightFeetTransform = new UserTransform(avatarState.RightFootPosition, avatarState.RightFootRotation)
            };

            var message = new BinaryMessage<UserVrUpdateMessage>(MessageType.UserVrUpdate, userVrUpdateMessage);
            
            SendPacket(message.Serialize());
            
            // Stamped only after a send, so dropped calls don't push back the next allowed one.
            m_LastUpdateTime = Time.time;
        }
        
        public void SendUserDataNonVr(AvatarStateNonVr avatarState)
        {
            if (!m_IsConnected)
            {
                return;
            }
            
            if (Time.time - m_LastUpdateTime < 1.0f/30.0f)
            {
                return;
            }
            
            var userTransform = new UserTransform();
            userTransform.Position = Daltavio.VRWeb.NetworkMessages.Vector3.FromUnityVector(avatarState.Position);
            userTransform.Rotation = Daltavio.VRWeb.NetworkMessages.Quaternion.FromUnityQuaternion(avatarState.Rotation);

            // The animation queue is enumerated into a new list in queue order, leaving the
            // caller's queue as it is.
            var userNonVrUpdateMessage = new UserNonVrUpdateMessage()
            {
                Guid = m_UserId,
                Transform = userTransform,
                AnimationInfoQueue = new List<AnimationInformation>(avatarState.AnimationInformations)
            };
            
            var message = new BinaryMessage<UserNonVrUpdateMessage>(MessageType.UserNonVrUpdate, userNonVrUpdateMessage);
            
            SendPacket(message.Serialize());
            
            m_LastUpdateTime = Time.time;
        }
        
        /// <summary>
        /// Called only from Update; it prefers the last runtime server and, with none recorded,
        /// goes back through the entrance server with the stored user id, address and avatar.
        /// </summary>
        private void ReconnectToRuntimeServer()
        {
            if (!string.IsNullOrEmpty(m_LastConnectedRuntimeServer))
            {
                Debug.Log($"Attempting to reconnect to runtime server: {m_LastConnectedRuntimeServer}");
                ConnectToRuntimeServer(m_LastConnectedRuntimeServer, m_AvatarLink, m_AvatarModel);
            }
            else
            {
                Debug.Log("No previous runtime server information. Reconnecting to entrance server.");
                ConnectToEntranceServer(m_UserId, m_EntranceServerIp, m_EntranceServerPort, m_AvatarLink, m_AvatarModel);
            }
        }

        /// <summary>
        /// Sends a disconnect message when the stream is writable, then closes everything;
        /// OnDisable and OnApplicationQuit both call it, and a second run finds the fields already
        /// null.
        /// </summary>
        public void CleanUp()
        {
            if (m_Stream != null && m_Stream.CanWrite)
            {
                try
                {
                    DisconnectFromServer();
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error sending disconnect message: {e.Message}");
                }
            }
            
            CleanUpConnection();
        }
        
        private void DisconnectFromServer()
        {
            if (m_Stream != null && m_Stream.CanWrite)
            {
                try
                {
                    // m_IsConnected is still true at this point, which SendPacket needs; it is
                    // cleared only after the send.
                    var disconnectMessage = new UserDisconnectMessage();
                    disconnectMessage.Guid = m_UserId;
                    
                    var message = new BinaryMessage<UserDisconnectMessage>(MessageType.UserDisconnect, disconnectMessage);
                    
                    SendPacket(message.Serialize());
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error sending disconnect message: {e.Message}");
                }
            }
            
            m_IsConnected = false; // the receive thread ends when the server closes, with no reconnect
            if (m_ReceiveThread is {IsAlive: true})
            {
                // Waits at most 100 ms, as the thread may be blocked in Read; closing the stream
                // below ends that Read.
                m_ReceiveThread.Join(100);
            }

            if (m_Stream != null)
            {
                m_Stream.Close();
                m_Stream = null;
            }

            if (m_TcpClient != null)
            {
                m_TcpClient.Close();
                m_TcpClient = null;
            }

            m_IsConnected = false;
            // Cancels any pending reconnect, so a connection closed here stays closed.
            m_ShouldReconnect = false;
        }

        private void OnDisable()
        {
            CleanUp();
        }
        
        private void OnApplicationQuit()
        {
            CleanUp();
        }
        
        /// <summary>
        /// Closes without sending a disconnect; clearing m_IsConnected first makes the receive
        /// thread treat the close as intended, and m_ShouldReconnect is left as it is.
        /// </summary>
        private void CleanUpConnection()
        {
            m_IsConnected = false;
            
            if (m_Stream != null)
            {
                m_Stream.Close();
                m_Stream = null;
            }

            if (m_TcpClient != null)
            {
                m_TcpClient.Close();
                m_TcpClient = null;
            }

            if (m_ReceiveThread is {IsAlive: true})
            {
                m_ReceiveThread.Join(100);
            }
        }

        /// <summary>
        /// Avatar pose in Unity types; SendUserDataVr turns each position and rotation pair into
        /// one UserTransform of the update.
        /// </summary>
        public class AvatarStateVr
        {
            public Vector3 Position;
            public UnityEngine.Quaternion Rotation;
            
            public Vector3 HeadPosition;
            public UnityEngine.Quaternion HeadRotation;
            
            public Vector3 LeftHandPosition;
            public UnityEngine.Quaternion LeftHandRotation;
            
            public Vector3 LeftFootPosition;
            public UnityEngine.Quaternion LeftFootRotation;
            
            public Vector3 RightHandPosition;
            public UnityEngine.Quaternion RightHandRotation;
            
            public Vector3 RightFootPosition;
            public UnityEngine.Quaternion RightFootRotation;
        }
        /// <summary>
        /// Pose plus the animation entries sent in a non-VR update; AnimationInformations must be
        /// set, as SendUserDataNonVr builds a list from it.
        /// </summary>
        public class AvatarStateNonVr
        {
            public Vector3 Position;
            public UnityEngine.Quaternion Rotation;
            
            public Queue<AnimationInformation> AnimationInformations;
        }
    }
}
