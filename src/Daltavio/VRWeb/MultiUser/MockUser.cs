/*
 * Simulates one networked user for testing a multi-user server. On Start it asks an entrance
 * server over TCP for a runtime server address, closes that connection, then connects to the
 * runtime server, announces itself with a join message and starts a background thread that reads
 * incoming frames. While connected, Update moves the object randomly and sends a
 * transform-and-animation update about 30 times a second. Every outgoing message goes through
 * SendPacket, which wraps a serialized BinaryMessage in a frame of start marker, 4-byte length,
 * body and end marker; the handshake and the receive thread read frames in the same layout. The
 * main thread and the receive thread share m_Stream and the volatile m_IsConnected flag, and
 * CleanUp, run on disable and on quit, sends a disconnect message before closing the socket.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Daltavio.VRWeb.NetworkMessages;
using System.Collections.Generic;

namespace Daltavio.VRWeb.MultiUser
{
    /// <summary>
    /// MockUser class that simulates a client connecting to a server and receiving updates.
    /// </summary>
    public class MockUser : MonoBehaviour
    {
        #region Configuration
        /// <summary>
        /// Entrance server address and port, editable in the Inspector; they are used when
        /// ConnectToEntranceServer runs, which happens once from Start unless it is called again.
        /// </summary>
        [SerializeField] private string m_EntranceServerIp = "127.0.0.1";
        [SerializeField] private int m_EntranceServerPort = 8080;
        /// <summary>
        /// Placeholder avatar values that ConnectToRuntimeServer copies into the join message.
        /// </summary>
        private string m_AvatarLink = "mock_avatar_link";
        private string m_AvatarModel = "mock_avatar_model";

        // Packet structure constants
        private const uint START_MAGIC_NUMBER = 0xDEADBEEF;
        /// <summary>
        /// Every frame begins with START_MAGIC_NUMBER and ends with END_MAGIC_NUMBER, both written
        /// and read with BitConverter in the machine's byte order; a reader that finds any other
        /// value throws and drops the connection.
        /// </summary>
        private const uint END_MAGIC_NUMBER = 0xBEEFD00D;
        #endregion

        /// <summary>
        /// Random GUID created in Start and sent as Guid in the join, update and disconnect
        /// messages so the server can tell this user apart.
        /// </summary>
        private string m_UserId;
        /// <summary>
        /// True only while the entrance handshake socket is open; SendPacket accepts it so the
        /// hello request can go out while m_IsConnected is still false.
        /// </summary>
        private bool m_IsConnectedToEntranceServer = false;
        /// <summary>
        /// Source of the random movement offsets; used only on the main thread.
        /// </summary>
        private System.Random m_Random = new System.Random();

        // Network-related fields
        private TcpClient m_TcpClient;
        /// <summary>
        /// The entrance handshake and the runtime connection use these two fields in turn; the
        /// handshake closes them before ConnectToRuntimeServer opens new ones.
        /// </summary>
        private NetworkStream m_Stream;
        /// <summary>
        /// Length header and body buffer for the handshake reply, used on the main thread only; the
        /// receive thread keeps its own buffers.
        /// </summary>
        private byte[] m_SizeHeader = new byte[4];
        private byte[] m_ReceiveBuffer = new byte[4096];
        private Thread m_ReceiveThread;
        /// <summary>
        /// volatile because both the main thread and the receive thread read and write it; clearing
        /// it stops Update from sending and makes the receive loop exit at its next check.
        /// </summary>
        private volatile bool m_IsConnected = false;
        private string m_LastConnectedRuntimeServer;  // Store the last connected runtime server URL
        private bool m_ShouldReconnect = false;       // Flag to indicate reconnection should be attempted

        #region Animation
        /// <summary>
        /// Animator parameter hashes computed once per type with Animator.StringToHash; the update
        /// message carries these ints rather than parameter names.
        /// </summary>
        static int m_AnimIDSpeed = Animator.StringToHash("Speed");
        static int m_AnimIDGrounded = Animator.StringToHash("Grounded");
        static int m_AnimIDJump = Animator.StringToHash("Jump");
        static int m_AnimIDFreeFall = Animator.StringToHash("FreeFall");
        static int m_AnimIDMotionSpeed = Animator.StringToHash("MotionSpeed");
        static int m_AnimIDSit = Animator.StringToHash("Sit");
        #endregion

        // Timing control fields
        private float m_LastUpdateTime = 0f;

        /// <summary>
        /// Runs once when the component starts; TcpClient.Connect and the stream reads block, so
        /// this frame waits until the handshake and the runtime connection finish or fail.
        /// </summary>
        void Start()
        {
            // Generate a random GUID for this avatar
            m_UserId = Guid.NewGuid().ToString();

            // Connect to server
            ConnectToEntranceServer();
        }

        private void Update()
        {
            // Sends only while the runtime connection is up; m_IsConnected turns false on
            // disconnect, on a failed send and on a receive error.
            if (m_IsConnected)
            {
                // Send updates at 30Hz (1 second / 30 = 0.033 seconds)
                if (Time.time - m_LastUpdateTime > (1.0f / 30.0f))
                {
                    // The strict comparison with 1/30 s (about 0.0333 s) keeps sends at or below
                    // 30 per second, and after a long frame only one update goes out, not a
                    // catch-up burst.
                    SendMockUpdate();
                    m_LastUpdateTime = Time.time;
                }
            }
        }

        /// <summary>
        /// Runs the whole entrance handshake: one request frame out, one reply frame in, then
        /// either an error log or a hand-off to ConnectToRuntimeServer with the returned URL. Any
        /// exception, such as a refused connection or a wrong marker, is logged and the entrance
        /// socket closed; nothing retries here.
        /// </summary>
        public void ConnectToEntranceServer()
        {
            try
            {
                // Create TCP client and connect
                m_TcpClient = new TcpClient();
                m_TcpClient.Connect(m_EntranceServerIp, m_EntranceServerPort);
                m_Stream = m_TcpClient.GetStream();
                // Set before SendPacket, whose guard would otherwise drop the hello because
                // m_IsConnected is still false.
                m_IsConnectedToEntranceServer = true;

                // Send RuntimeServerRequest hello message wrapped in BinaryMessage
                var request = new RuntimeServerRequest();
                // RuntimeServerRequest serializes to no bytes, so the message body carries only
                // its type.
                var message = new BinaryMessage<RuntimeServerRequest>(MessageType.RuntimeServerRequest, request);
                var helloMsgBytes = message.Serialize();
                SendPacket(helloMsgBytes);

                // Read and verify start magic number
                byte[] startMagicBytes = new byte[4];
                // ReadExactly returns false if the server closes before 4 bytes arrive; turning
                // that into an exception sends control to the catch below, which closes the
                // socket.
                if (!ReadExactly(startMagicBytes))
                {
                    throw new Exception("Failed to read start magic number");
                }
                uint startMagic = BitConverter.ToUInt32(startMagicBytes, 0);
                if (startMagic != START_MAGIC_NUMBER)
                {
                    throw new Exception("Invalid start magic number");
                }

                // Read packet size header
                if (!ReadExactly(m_SizeHeader))
                {
                    throw new Exception("Failed to read packet size header");
                }
                // Length of the body alone, not counting the markers or this header.
                int messageSize = BitConverter.ToInt32(m_SizeHeader, 0);

                // Read response
                int totalBytesRead = 0;
                // Stream.Read may return fewer bytes than requested, so the loop keeps reading at
                // the current offset until messageSize bytes are in m_ReceiveBuffer; a return of 0
                // means the server closed the socket.
                while (totalBytesRead < messageSize)
                {
                    int bytesRead = m_Stream.Read(m_ReceiveBuffer, totalBytesRead, messageSize - totalBytesRead);
                    if (bytesRead == 0)
                    {
                        throw new Exception("Connection closed by server");
                    }
                    totalBytesRead += bytesRead;
                }
                
                // Read and verify end magic number
                byte[] endMagicBytes = new byte[4];
                if (!ReadExactly(endMagicBytes))
                {
                    throw new Exception("Failed to read end magic number");
                }
                uint endMagic = BitConverter.ToUInt32(endMagicBytes, 0);
                if (endMagic != END_MAGIC_NUMBER)
                {
                    throw new Exception("Invalid end magic number");
                }

                // Process response
                int index = 0;
                // The first two body bytes hold the message type; an Error reply is decoded for
                // its text, logged, and ends the handshake without connecting anywhere.
                if (MessageFactory.GetMessageTypeFromBytes(m_ReceiveBuffer) == MessageType.Error)
                {
                    // Deserialize fills the payload object passed in here, so a fresh Error
                    // instance is supplied; index starts at 0 and advances past the type and the
                    // payload.
                    var errorMessage = new BinaryMessage<Error>(MessageType.Error, new Error());
                    errorMessage.Deserialize(m_ReceiveBuffer, ref index);
                    Error error = errorMessage.MessagePayload;
                    Debug.LogError("Invalid response from entrance server: " + error.ErrorMessage);
                    DisconnectFromEntranceServer();
                    return;
                }

                var responseMessage = new BinaryMessage<RuntimeServerRequestResponse>(MessageType.RuntimeServerRequestResponse, new RuntimeServerRequestResponse());
                responseMessage.Deserialize(m_ReceiveBuffer, ref index);
                string serverUrl = responseMessage.MessagePayload.Url;
                // The entrance socket is closed before ConnectToRuntimeServer puts the runtime
                // connection into the same two fields.
                DisconnectFromEntranceServer();
                ConnectToRuntimeServer(serverUrl, m_AvatarLink, m_AvatarModel);
            }
            catch (Exception e)
            {
                Debug.LogError("Error connecting to entrance server: " + e.Message);
                DisconnectFromEntranceServer();
            }
        }

        /// <summary>
        /// Closes the stream before the client and nulls both, so a second call finds them null and
        /// only clears the flag.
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

        /// <summary>
        /// Opens the runtime connection, sends a UserJoin carrying this object's current position,
        /// and starts the receive thread. Any failure, including a malformed URL, is logged and
        /// sets m_ShouldReconnect.
        /// </summary>
        private void ConnectToRuntimeServer(string serverUrl, string avatarLink, string avatarModel)
        {
            try
            {
                // Clean up existing connection if any
                CleanUpConnection();

                // Parse server URL (format: ws://host:port)
                string[] parts = serverUrl.Split(':');
                if (parts.Length != 3)
                {
                    throw new Exception($"Invalid server URL: {serverUrl}");
                }

                // Drops the two leading slashes, so "//host" becomes "host".
                string host = parts[1].Substring(2); // Remove "//" from host
                // int.Parse throws on a port followed by a path, such as "9000/x", and that
                // exception lands in the catch below.
                int port = int.Parse(parts[2]);

                // Create TCP client and connect
                m_TcpClient = new TcpClient();
                m_TcpClient.Connect(host, port);
                m_Stream = m_TcpClient.GetStream();
                // Set before the join is sent because SendPacket refuses to send while both
                // connection flags are false; it also lets Update start its 30 Hz updates.
                m_IsConnected = true;

                // Send join message
                var joinMessage = new UserJoinMessage();
                joinMessage.Guid = m_UserId;
                joinMessage.AvatarLink = avatarLink;
                joinMessage.AvatarModel = avatarModel;
                joinMessage.StartPosition.X = transform.position.x;
                joinMessage.StartPosition.Y = transform.position.y;
                joinMessage.StartPosition.Z = transform.position.z;
                joinMessage.IsTransferred = false;
                var message = new BinaryMessage<UserJoinMessage>(MessageType.UserJoin, joinMessage);
                SendPacket(message.Serialize());

                m_LastConnectedRuntimeServer = serverUrl;

                // Start receive thread
                m_ReceiveThread = new Thread(ReceiveData);
                // A background thread does not keep the process alive on quit, even if it is still
                // blocked in Read.
                m_ReceiveThread.IsBackground = true;
                m_ReceiveThread.Start();

                Debug.Log($"Connected to runtime server: {serverUrl}");
            }
            catch (Exception e)
            {
                Debug.LogError($"Error connecting to runtime server: {serverUrl}\n{e.Message}");
                m_ShouldReconnect = true;
            }
        }


        /// <summary>
        /// Frames one message as start marker, 4-byte length, body and end marker, and writes it
        /// with a single Write. Example: a 10-byte body gives a 22-byte packet with the length at
        /// offset 4, the body at 8 and the end marker at 18. Does nothing when neither connection
        /// flag is set.
        /// </summary>
        private void SendPacket(byte[] messageBytes)
        {
            if (!m_IsConnected && !m_IsConnectedToEntranceServer)
            {
                return;
            }

            try
            {
                // Prepare packet: [START_MAGIC][SIZE][MESSAGE][END_MAGIC]
                byte[] startMagicBytes = BitConverter.GetBytes(START_MAGIC_NUMBER);
                // The length counts only the body, matching what the readers use as messageSize.
                byte[] sizeBytes = BitConverter.GetBytes(messageBytes.Length);
                byte[] endMagicBytes = BitConverter.GetBytes(END_MAGIC_NUMBER);
                
                byte[] packet = new byte[startMagicBytes.Length + sizeBytes.Length + messageBytes.Length + endMagicBytes.Length];
                Buffer.BlockCopy(startMagicBytes, 0, packet, 0, startMagicBytes.Length);
                Buffer.BlockCopy(sizeBytes, 0, packet, startMagicBytes.Length, sizeBytes.Length);
                Buffer.BlockCopy(messageBytes, 0, packet, startMagicBytes.Length + sizeBytes.Length, messageBytes.Length);
                Buffer.BlockCopy(endMagicBytes, 0, packet, startMagicBytes.Length + sizeBytes.Length + messageBytes.Length, endMagicBytes.Length);

                // Send packet
                m_Stream.Write(packet, 0, packet.Length);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error sending data: {e.Message}");
                m_IsConnected = false; // If sending fails, assume connection is lost
            }
        }

        /// <summary>
        /// Called from Update on the main thread: nudges the object by a random horizontal step,
        /// then sends its new position, its rotation and six animation parameters, all 0, as a
        /// UserNonVrUpdate.
        /// </summary>
        private void SendMockUpdate()
        {
            // Simulate random movement in -0.05 to 0.05 range on the horizontal axes
            Debug.Log("HELLO WORLD");
            // NextDouble returns r in [0, 1), so each axis moves by (r - 0.5) * 0.1; r = 0.8 gives
            // 0.03 and r = 0 gives -0.05, while Y stays 0 so the height never changes.
            UnityEngine.Vector3 mockMovement = new UnityEngine.Vector3(
                (float)(m_Random.NextDouble() - 0.5) * 0.1f,
                0,
                (float)(m_Random.NextDouble() - 0.5) * 0.1f
            );
            // Steps accumulate, so the object drifts in a random walk instead of returning to
            // where it started.
            transform.position += mockMovement;

            UserTransform transformUpdate = new UserTransform();
            transformUpdate.Position = NetworkMessages.Vector3.FromUnityVector(transform.position);
            transformUpdate.Rotation = NetworkMessages.Quaternion.FromUnityQuaternion(transform.rotation);
            // The queue is copied into the message list in enqueue order, so receivers see Speed,
            // MotionSpeed, Grounded, Jump, FreeFall and Sit in that order.
            Queue<AnimationInformation> animationInfoQueue = new Queue<AnimationInformation>();
            animationInfoQueue.Enqueue(new AnimationInformation(m_AnimIDSpeed, 0f));
            animationInfoQueue.Enqueue(new AnimationInformation(m_AnimIDMotionSpeed, 0f));
            animationInfoQueue.Enqueue(new AnimationInformation(m_AnimIDGrounded, 0f));
            animationInfoQueue.Enqueue(new AnimationInformation(m_AnimIDJump, 0f));
            animationInfoQueue.Enqueue(new AnimationInformation(m_AnimIDFreeFall, 0f));
            animationInfoQueue.Enqueue(new AnimationInformation(m_AnimIDSit, 0f));
            UserNonVrUpdateMessage update = new UserNonVrUpdateMessage
            {
                Guid = m_UserId,
                Transform = transformUpdate,
                AnimationInfoQueue = new List<AnimationInformation>(animationInfoQueue)
            };
            var wrapper = new BinaryMessage<UserNonVrUpdateMessage>(MessageType.UserNonVrUpdate, update);
            SendPacket(wrapper.Serialize());

        }

        /// <summary>
        /// Runs on the background thread for the life of one runtime connection and reads frames
        /// one after another with the same checks as the handshake. It uses its own header and
        /// buffer, so it shares only m_Stream and m_IsConnected with the main thread. Any read
        /// failure ends the loop and clears m_IsConnected, which also stops Update from sending.
        /// </summary>
        private void ReceiveData()
        {
            byte[] sizeHeader = new byte[4];
            byte[] buffer = new byte[65536]; // as large as NetworkManager's: an update of many users is larger than 4096 bytes

            try
            {
                // The flag is checked only between frames; a thread blocked in Read is released
                // when CleanUpConnection or DisconnectFromServer closes the stream, which makes
                // Read throw or return 0.
                while (m_IsConnected)
                {
                    // Read start magic number
                    byte[] startMagicBytes = new byte[4];
                    if (!ReadExactly(startMagicBytes))
                    {
                        throw new Exception("Failed to read start magic number");
                    }
                    uint startMagic = BitConverter.ToUInt32(startMagicBytes, 0);
                    if (startMagic != START_MAGIC_NUMBER)
                    {
                        throw new Exception("Invalid start magic number");
                    }

                    // Read packet size header
                    if (!ReadExactly(sizeHeader))
                    {
                        throw new Exception("Failed to read packet size header");
                    }
                    int messageSize = BitConverter.ToInt32(sizeHeader, 0);
                    // Rejects a negative length from a corrupt header, or one too large for the
                    // 65536-byte buffer such as 70000, before any body bytes are read.
                    if (messageSize < 0 || messageSize > buffer.Length)
                    {
                        throw new Exception($"Invalid packet size: {messageSize}");
                    }

                    // Read message
                    int totalBytesRead = 0;
                    // Reading the whole body and then the end marker leaves the stream at the
                    // start of the next frame for the next pass.
                    while (totalBytesRead < messageSize)
                    {
                        int bytesRead = m_Stream.Read(buffer, totalBytesRead, messageSize - totalBytesRead);
                        if (bytesRead == 0)
                        {
                            throw new Exception("Connection closed by server");
                        }
                        totalBytesRead += bytesRead;
                    }
                    
                    // Read end magic number
                    byte[] endMagicBytes = new byte[4];
                    if (!ReadExactly(endMagicBytes))
                    {
                        throw new Exception("Failed to read end magic number");
                    }
                    uint endMagic = BitConverter.ToUInt32(endMagicBytes, 0);
                    if (endMagic != END_MAGIC_NUMBER)
                    {
                        throw new Exception("Invalid end magic number");
                    }
                }
            }
            catch (Exception e)
            {
                if (m_IsConnected) // a connection closed by this mock user itself is no error
                {
                    Debug.LogError($"MockUser {m_UserId} error receiving data: {e.Message}");
                }
                m_IsConnected = false;
            }
        }

        // Reads exactly buffer.Length bytes, which TCP may deliver in several pieces; false when the stream ends first.
        private bool ReadExactly(byte[] buffer)
        {
            int totalBytesRead = 0;
            while (totalBytesRead < buffer.Length)
            {
                // Each Read asks only for the bytes still missing; a 4-byte header that arrives as
                // 1 + 3 bytes fills position 0 first and then positions 1 to 3.
                int bytesRead = m_Stream.Read(buffer, totalBytesRead, buffer.Length - totalBytesRead);
                if (bytesRead == 0)
                {
                    return false;
                }
                totalBytesRead += bytesRead;
            }
            return true;
        }

        /// <summary>
        /// Clears m_IsConnected first, so Update stops sending and the receive thread's catch
        /// treats the coming stream close as a shutdown rather than an error. Closing the stream
        /// releases that thread, and Join waits at most 100 ms for it, so it may still be running
        /// when this returns.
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
            if (m_ReceiveThread != null && m_ReceiveThread.IsAlive)
            {
                m_ReceiveThread.Join(100);
            }
        }

        /// <summary>
        /// Public teardown, also run from OnDisable and OnApplicationQuit; when both run, the
        /// second call finds m_Stream null, skips the disconnect message and repeats only the
        /// cleanup, which tolerates null fields.
        /// </summary>
        public void CleanUp()
        {
            // Send disconnect message if connected
            if (m_Stream != null && m_Stream.CanWrite)
            {
                try
                {
                    // DisconnectFromServer closes and nulls the stream and client itself, so the
                    // CleanUpConnection call below finds nothing left to close.
                    DisconnectFromServer();
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error sending disconnect message: {e.Message}");
                }
            }
            CleanUpConnection();
        }

        /// <summary>
        /// Sends a disconnect message to the server and closes the connection.
        /// This method should be called when you want to stop sending updates.
        /// </summary>
        private void DisconnectFromServer()
        {
            // The message goes out while m_IsConnected is still true; clearing the flag first
            // would make SendPacket return without sending.
            if (m_Stream != null && m_Stream.CanWrite)
            {
                try
                {
                    var message = new UserDisconnectMessage();
                    message.Guid = m_UserId;
                    var wrapper = new BinaryMessage<UserDisconnectMessage>(MessageType.UserDisconnect, message);
                    SendPacket(wrapper.Serialize());
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error sending disconnect message: {e.Message}");
                }
            }

            m_IsConnected = false; // the receive thread ends when the server closes
            if (m_ReceiveThread != null && m_ReceiveThread.IsAlive)
            {
                m_ReceiveThread.Join(100); // Wait for thread to finish with timeout
            }

            // Close network connection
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
            m_ShouldReconnect = false;
        }

        /// <summary>
        /// Unity also calls OnDisable when the object is destroyed, so removing it sends a
        /// UserDisconnect before the socket closes.
        /// </summary>
        private void OnDisable()
        {
            CleanUp();
        }
        private void OnApplicationQuit()
        {
            // Ensure cleanup occurs when the application quits
            CleanUp();
        }
    }
}
