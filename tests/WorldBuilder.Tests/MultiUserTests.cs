/*
 * Runs the multi-user client end to end against a running MultiUserServer and against hand-made
 * TCP listeners that answer late and in pieces, and checks the binary layout of each message type.
 * The network works on background threads in wall-clock time, so each test steps FrameLoop in a
 * timed loop and polls a condition. A ThreadSafeLog gathers Unity log lines so the asserts can
 * look for what the client and RemoteUsers report. Serve and SendInPieces make a listener answer
 * each connection once, with a framed reply written two bytes at a time. RoundTrip writes a
 * message, reads it back and checks that every byte was consumed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Daltavio.VRWeb.MultiUser;
using Daltavio.VRWeb.NetworkMessages;
using Player;
using UnityEngine;
using VRWeb;
using Xunit;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;

namespace WorldBuilder.Tests
{
    /// <summary>
    /// EngineTest supplies m_TempFolder, which the tests use as the folder to build worlds and
    /// write files into.
    /// </summary>
    public class MultiUserTests : EngineTest
    {
        /// <summary>J5: a player opens a world whose .vrml names the server stand-in (HMUS); a second client and a MockUser
        /// join through the same server; they see each other join, move, change avatar and leave.</summary>
        [Fact]
        public void TwoClientsMeetThroughTheServerOfTheWorld()
        {
            // The log subscribes before the server and the clients start, so lines logged while
            // connecting are captured; the server is disposed first, then the log unsubscribes.
            using (var log = new ThreadSafeLog())
            using (var server = new MultiUserServer.Server(0, 0, "127.0.0.1", line => { }))
            {
                // The server must be listening before BuildWorld writes its entrance port into the
                // world and before any client connects.
                server.Start();
                // The multiUser argument is "host:port"; the player splits it back into
                // MultiUserHost and MultiUserPort, as the two asserts after ChangeLocation check.
                string vrml = WorldBuilderEditor.Program.BuildWorld(Path.Combine(m_TempFolder, "Project"), "Hall", null, new List<string>(),
                    multiUser: $"127.0.0.1:{server.EntrancePort}");
                FrameLoop.Reset();

                // Client A: the player, at (1, 0, 2).
                var hopper = PlayerScene.Create();
                // The rig is placed before the world opens, so the join message B receives carries
                // this start position (1, 0, 2).
                hopper.Rig.SetAvatarPosition(new Vector3(1f, 0f, 2f), Vector3.forward);
                hopper.ChangeLocation(vrml);
                Assert.Equal("127.0.0.1", hopper.MultiUserHost);
                Assert.Equal(server.EntrancePort, hopper.MultiUserPort);
                // RemoteUsers exists once the world is open; its Users dictionary is keyed by the
                // guid of each other user.
                var remoteUsers = Object.FindAnyObjectByType<RemoteUsers>();
                Assert.NotNull(remoteUsers);

                // Client B: a bare NetworkManager at (5, 0, 5).
                var clientB = new GameObject("ClientB");
                // B's transform (5, 0, 5) differs from the position it sends (3, 0, 4), so the
                // later check that A's copy of B reaches stateB.Position shows that A places B
                // from the sent state.
                clientB.transform.position = new Vector3(5f, 0f, 5f);
                var networkB = clientB.AddComponent<NetworkManager>();
                var joinedB = new List<string>();
                var joinsSeenByB = new List<UserJoinMessage>();
                var updatesSeenByB = new List<UpdateRuntimeMessage>();
                var leftSeenByB = new List<string>();
                // OnUserJoined reports this client's own join (its guid comes back as 'user-b'),
                // while OnUserJoin reports other users joining.
                networkB.OnUserJoined += message => joinedB.Add(message.Guid);
                networkB.OnUserJoin += message => joinsSeenByB.Add(message);
                networkB.OnUpdateRuntime += message => updatesSeenByB.Add(message);
                networkB.OnUserDisconnect += message => leftSeenByB.Add(message.Guid);
                // The arguments are the guid, entrance host, port, avatar link and avatar model;
                // the model name reappears in A's log line about B joining.
                networkB.ConnectToEntranceServer("user-b", "127.0.0.1", server.EntrancePort, "https://avatars/b.glb", "b-model");
                var stateB = new NetworkManager.AvatarStateNonVr
                {
                    Position = new Vector3(3f, 0f, 4f),
                    Rotation = Quaternion.identity,
                    AnimationInformations = new Queue<AnimationInformation>(new[] { new AnimationInformation(Animator.StringToHash("Speed"), 1.5f) })
                };
                // This is passed as the per-frame action to RunUntil, so B sends its pose and its
                // one queued animation value (Speed 1.5) every frame while the test waits.
                Action sendB = () => networkB.SendUserDataNonVr(stateB);

                // Join: each sees the other join, at its start position.
                Assert.True(RunUntil(() => joinedB.Count == 1 && joinsSeenByB.Count == 1 && remoteUsers.Users.ContainsKey("user-b"), sendB));
                Assert.Equal("user-b", joinedB[0]);
                // A's guid is chosen by the program, so the test learns it from the join that B
                // saw.
                string userA = joinsSeenByB[0].Guid;
                // The values are compared as float arrays, which xUnit checks element by element.
                Assert.Equal(new[] { 1f, 0f, 2f }, new[] { joinsSeenByB[0].StartPosition.X, joinsSeenByB[0].StartPosition.Y, joinsSeenByB[0].StartPosition.Z });
                Assert.Contains("Multi-user: user user-b joined (avatar 'b-model')", log.Lines);
                Assert.Contains($"Multi-user: joined as {userA}", log.Lines);

                // Updates: A's remote user B moves to B's position; B gets A's rig pose (VR) in the runtime updates.
                Assert.True(RunUntil(() => remoteUsers.Users["user-b"].position == stateB.Position
                    && updatesSeenByB.Any(update => update.VrUsers.Any(user => user.Guid == userA)), sendB));
                // Many runtime updates arrive, so the last one that holds A is taken, and A's
                // entry is expected in it exactly once.
                var poseA = updatesSeenByB.Last(update => update.VrUsers.Any(user => user.Guid == userA)).VrUsers.Single(user => user.Guid == userA);
                // A is sent as a VR user, with its head 1.7 above the rig position (1, 0, 2),
                // giving (1, 1.7, 2).
                Assert.Equal(new[] { 1f, 1.7f, 2f }, new[] { poseA.HeadTransform.Position.X, poseA.HeadTransform.Position.Y, poseA.HeadTransform.Position.Z });
                Assert.Equal(MultiUserServer.Server.TICK_RATE, updatesSeenByB.Last().TickRate);
                // The runtime update also lists B itself as a non-VR user, carrying back the
                // single animation value that B queued.
                var ownUpdate = updatesSeenByB.Last().NonVrUsers.Single(user => user.Guid == "user-b");
                Assert.Equal(1.5f, Assert.Single(ownUpdate.AnimationInfoQueue).Value);
                // A makes no remote user for itself from the updates that list it.
                Assert.False(remoteUsers.Users.ContainsKey(userA));

                // Avatar change of B reaches A.
                networkB.SendChangeAvatarMessage("https://avatars/b2.glb", "b2-model");
                // B's change goes through the server, and A reports it in the log with the new
                // model and link.
                Assert.True(RunUntil(() => log.Lines.Contains("Multi-user: user user-b changed avatar to 'b2-model' (https://avatars/b2.glb)"), sendB));

                // A MockUser (as a scene holds it) is seen by A as a remote user that moves; it drops its connection.
                PlayerScene.AddMockUsers(1, "127.0.0.1", server.EntrancePort);
                var mockUser = Object.FindAnyObjectByType<MockUser>();
                // B's second join event and A's second remote user both belong to the mock.
                Assert.True(RunUntil(() => joinsSeenByB.Count == 2 && remoteUsers.Users.Count == 2, sendB));
                string mockId = joinsSeenByB[1].Guid;
                Assert.Equal("mock_avatar_model", joinsSeenByB[1].AvatarModel);
                // The mock moves on its own, so a position off the origin shows that its updates
                // reach A.
                Assert.True(RunUntil(() => remoteUsers.Users[mockId].position != Vector3.zero, sendB));
                ((TcpClient)typeof(MockUser).GetField("m_TcpClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mockUser)).Close();
                Assert.True(RunUntil(() => leftSeenByB.Contains(mockId) && !remoteUsers.Users.ContainsKey(mockId), sendB));
                Assert.Contains($"Multi-user: user {mockId} left", log.Lines);

                // Disconnect: B leaves (its object goes, which sends UserDisconnect); A removes B's object.
                var remoteB = remoteUsers.Users["user-b"].gameObject;
                // Object.Destroy takes effect after the frame, so RunUntil must step frames; there
                // is no per-frame action because B is gone.
                Object.Destroy(clientB);
                Assert.True(RunUntil(() => !remoteUsers.Users.ContainsKey("user-b") && remoteB == null, null));
                Assert.Contains("Multi-user: user user-b left", log.Lines);
                // No line of the whole run may report a server error.
                Assert.DoesNotContain(log.Lines, line => line.StartsWith("Multi-user server error"));

                FrameLoop.Reset();
            }
        }

        /// <summary>Each message the client and the server exchange, serialized in a BinaryMessage and read back.</summary>
        [Fact]
        public void MessagesReadBackWhatTheyWrite()
        {
            // Layout: [short type][payload]; a string is its UTF-8 byte count (int) and the bytes.
            Assert.Equal(new byte[] { 4, 0, 2, 0, 0, 0, (byte)'a', (byte)'b' },
                new BinaryMessage<UserDisconnectMessage>(MessageType.UserDisconnect, new UserDisconnectMessage { Guid = "ab" }).Serialize());
            // A message with no payload is just its type as a two-byte little-endian short (15,
            // 0), the same form the disconnect message above starts with (4, 0).
            Assert.Equal(new byte[] { 15, 0 }, new BinaryMessage<RuntimeServerRequest>(MessageType.RuntimeServerRequest, new RuntimeServerRequest()).Serialize());
            // Seven floats of four bytes each: position x, y, z and rotation x, y, z, w.
            Assert.Equal(28, new UserTransform(Vector3.one, Quaternion.identity).Serialize().Length);

            // RoundTrip also checks the type read from the bytes and that reading stops exactly at
            // the end.
            var response = RoundTrip(MessageType.RuntimeServerRequestResponse, new RuntimeServerRequestResponse { Url = "tcp://127.0.0.1:8090" });
            Assert.Equal("tcp://127.0.0.1:8090", response.Url);
            Assert.Equal("Join first", RoundTrip(MessageType.Error, new Error { ErrorMessage = "Join first" }).ErrorMessage);

            // 'ü' takes two bytes in UTF-8, so the string's length prefix must count bytes, not
            // characters, for the fields after it to line up.
            var join = new UserJoinMessage { Guid = "u1", AvatarLink = "https://a/ü.glb", AvatarModel = "m", IsTransferred = true };
            join.StartPosition.X = 1f;
            join.StartPosition.Y = 2f;
            join.StartPosition.Z = -3f;
            var joinRead = RoundTrip(MessageType.UserJoin, join);
            // Object arrays compare each boxed value, so the strings, floats and the bool are
            // checked in one assert.
            Assert.Equal(new object[] { "u1", "https://a/ü.glb", "m", 1f, 2f, -3f, true },
                new object[] { joinRead.Guid, joinRead.AvatarLink, joinRead.AvatarModel, joinRead.StartPosition.X, joinRead.StartPosition.Y, joinRead.StartPosition.Z, joinRead.IsTransferred });
            Assert.Equal("u1", RoundTrip(MessageType.UserJoined, new UserJoinedMessage { Guid = "u1" }).Guid);
            Assert.Equal("u1", RoundTrip(MessageType.UserDisconnect, new UserDisconnectMessage { Guid = "u1" }).Guid);
            var avatar = RoundTrip(MessageType.UserChangeAvatarMessage, new UserChangeAvatarMessage { Guid = "u1", AvatarLink = "l", AvatarModel = "m2" });
            Assert.Equal(new[] { "u1", "l", "m2" }, new[] { avatar.Guid, avatar.AvatarLink, avatar.AvatarModel });

            // A 90-degree turn about y gives a rotation with two non-zero components (about 0.7071
            // for y and w) to carry through.
            var rotation = Quaternion.Euler(0f, 90f, 0f);
            var vr = new UserVrUpdateMessage
            {
                Guid = "u1",
                Transform = new UserTransform(new Vector3(1f, 0f, 2f), rotation),
                HeadTransform = new UserTransform(new Vector3(1f, 1.7f, 2f), rotation),
                LeftHandTransform = new UserTransform(new Vector3(0.7f, 1.2f, 2.3f), rotation),
                RightHandTransform = new UserTransform(new Vector3(1.3f, 1.2f, 2.3f), rotation),
                LeftFeetTransform = new UserTransform(new Vector3(0.9f, 0f, 2f), rotation),
                RightFeetTransform = new UserTransform(new Vector3(1.1f, 0f, 2f), rotation)
            };
            var vrRead = RoundTrip(MessageType.UserVrUpdate, vr);
            // Poses covers all six transforms plus the guid length.
            Assert.Equal(Poses(vr), Poses(vrRead));
            // Type (2) + guid length prefix (4) + 'u1' (2) + six transforms of 28 bytes = 176
            // bytes.
            Assert.Equal(2 + 4 + 2 + 6 * 28, new BinaryMessage<UserVrUpdateMessage>(MessageType.UserVrUpdate, vr).Serialize().Length);

            var nonVr = new UserNonVrUpdateMessage
            {
                Guid = "u2",
                Transform = new UserTransform(new Vector3(3f, 0f, 4f), rotation),
                AnimationInfoQueue = new List<AnimationInformation> { new AnimationInformation(11, 0.5f), new AnimationInformation(-7, 1f) }
            };
            var nonVrRead = RoundTrip(MessageType.UserNonVrUpdate, nonVr);
            Assert.Equal(Pose(nonVr.Transform), Pose(nonVrRead.Transform));
            // The negative hash -7 checks that the sign survives, and the entries keep their
            // order.
            Assert.Equal(new[] { "11:0.5", "-7:1" }, nonVrRead.AnimationInfoQueue.Select(info => $"{info.ParameterHash}:{info.Value}"));

            // The collection initializers add to VrUsers and NonVrUsers, which a new
            // UpdateRuntimeMessage already holds.
            var runtime = new UpdateRuntimeMessage { TickRate = 20, VrUsers = { vr }, NonVrUsers = { nonVr } };
            // A default ObjectTransform; its scale is checked below to read back with a y of 1.
            runtime.AllObjects.Add(Tuple.Create("object", new ObjectTransform()));
            runtime.EventStack.Enqueue("event");
            var runtimeRead = RoundTrip(MessageType.UpdateRuntime, runtime);
            Assert.Equal(20, runtimeRead.TickRate);
            Assert.Equal(Poses(vr), Poses(Assert.Single(runtimeRead.VrUsers)));
            Assert.Equal(2, Assert.Single(runtimeRead.NonVrUsers).AnimationInfoQueue.Count);
            Assert.Equal("object", Assert.Single(runtimeRead.AllObjects).Item1);
            Assert.Equal(1f, runtimeRead.AllObjects[0].Item2.Scale.Y);
            // EventStack is a queue of strings, and its one entry comes back.
            Assert.Equal("event", Assert.Single(runtimeRead.EventStack));
        }

        /// <summary>No server: the client logs its error, then tries the entrance server again 5 times, every 5 seconds.</summary>
        [Fact]
        public void ClientRetriesFiveTimesWhenTheServerIsNotRunning()
        {
            // Binds port 0 to get a free port from the system, then stops, so the client connects
            // to a port where nobody is listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using (var log = new ThreadSafeLog())
            {
                var network = new GameObject("Client").AddComponent<NetworkManager>();
                network.ConnectToEntranceServer("user", "127.0.0.1", port, "", "");
                string retry = "No previous runtime server information. Reconnecting to entrance server.";
                string error = $"Could not connect to entrance server! Address: '127.0.0.1:{port}'";
                // The first attempt plus five retries give six error lines; 60 is the upper bound
                // on the wait.
                Assert.True(FrameLoop.RunUntil(() => log.Lines.Count(line => line == error) == 6, 60f));
                // Ten more seconds cover two more five-second retry periods, so no seventh attempt
                // may appear.
                FrameLoop.Run(10f);
                // Each retry logs this line once, five times in all.
                Assert.Equal(5, log.Lines.Count(line => line == retry));
                Assert.Equal(6, log.Lines.Count(line => line == error));
                Assert.False(network.IsConnected);
            }
        }

        /// <summary>An entrance server that takes its time, and messages that TCP hands over in pieces: the game's frames
        /// go on while the client waits, and the client and a MockUser read each message whole.</summary>
        [Fact]
        public void SlowRepliesAndMessagesInPiecesAreReadWhole()
        {
            // Two local listeners on free ports act as the entrance and runtime servers.
            var entrance = new TcpListener(IPAddress.Loopback, 0);
            var runtime = new TcpListener(IPAddress.Loopback, 0);
            entrance.Start();
            runtime.Start();
            int entrancePort = ((IPEndPoint)entrance.LocalEndpoint).Port;
            var reply = new BinaryMessage<RuntimeServerRequestResponse>(MessageType.RuntimeServerRequestResponse,
                new RuntimeServerRequestResponse { Url = $"tcp://127.0.0.1:{((IPEndPoint)runtime.LocalEndpoint).Port}" }).Serialize();
            // The entrance waits a second before answering, longer than the 0.5 s a frame may take
            // below, so the client must not wait for the reply inside a frame.
            Serve(entrance, stream => { Thread.Sleep(1000); SendInPieces(stream, reply); });
            // Whatever the client sends first, the runtime listener answers with a UserJoined for
            // 'joined', also in two-byte pieces.
            Serve(runtime, stream => SendInPieces(stream, new BinaryMessage<UserJoinedMessage>(MessageType.UserJoined, new UserJoinedMessage { Guid = "joined" }).Serialize()));
            try
            {
                using (var log = new ThreadSafeLog())
                {
                    var network = new GameObject("Client").AddComponent<NetworkManager>();
                    var joined = new List<string>();
                    network.OnUserJoined += message => joined.Add(message.Guid);
                    network.ConnectToEntranceServer("user", "127.0.0.1", entrancePort, "", "");
                    double longestFrame = 0;
                    var clock = System.Diagnostics.Stopwatch.StartNew();
                    // Steps frames by hand so each one can be timed, with 20 seconds of wall clock
                    // as the limit.
                    while (joined.Count == 0 && clock.Elapsed.TotalSeconds < 20)
                    {
                        var frame = System.Diagnostics.Stopwatch.StartNew();
                        FrameLoop.Step();
                        longestFrame = Math.Max(longestFrame, frame.Elapsed.TotalSeconds);
                        Thread.Sleep(2);
                    }
                    Assert.Equal("joined", Assert.Single(joined));
                    // No frame lasted 0.5 s while the entrance took a full second, so the waiting
                    // happened outside the frame loop.
                    Assert.True(longestFrame < 0.5, $"a frame took {longestFrame} s");

                    // A MockUser takes the same route and reads the same piecewise replies.
                    PlayerScene.AddMockUsers(1, "127.0.0.1", entrancePort);
                    FrameLoop.Run(1f);
                    // Gives the background threads time to read before the log is checked.
                    Thread.Sleep(500);
                    Assert.DoesNotContain(log.Lines, line => line.Contains("Failed to read"));
                }
            }
            finally
            {
                // Stopping the listeners makes Serve's blocking accept throw, which ends its
                // thread.
                FrameLoop.Reset();
                entrance.Stop();
                runtime.Stop();
            }
        }

        /// <summary>Answers each client once its first message is in, then reads until the client leaves.</summary>
        private static void Serve(TcpListener listener, Action<NetworkStream> answer)
        {
            // Background threads are used so that a thread blocked on accept or read does not keep
            // the test process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Blocks until a client connects; after listener.Stop it throws
                        // SocketException, which is caught at the end.
                        var client = listener.AcceptTcpClient();
                        // Turns off Nagle's algorithm so each two-byte write goes out on its own
                        // instead of being merged.
                        client.NoDelay = true;
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                {
                                    var stream = client.GetStream();
                                    var received = new byte[1024];
                                    // One read waits for the client's first bytes; their content
                                    // is not inspected.
                                    stream.Read(received, 0, received.Length);
                                    answer(stream);
                                    // Drains until Read returns 0, when the client has closed, so
                                    // the connection stays open for as long as the client keeps
                                    // it.
                                    while (stream.Read(received, 0, received.Length) > 0) { }
                                }
                            }
                            catch (IOException) { }
                            catch (ObjectDisposedException) { }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Sends a framed message two bytes at a time.</summary>
        private static void SendInPieces(NetworkStream stream, byte[] message)
        {
            // Wraps the message as a frame: the four bytes of one constant, the message length as
            // a four-byte int, the message, then the four bytes of a second constant. An n-byte
            // message makes an (n + 12)-byte frame.
            byte[] frame = BitConverter.GetBytes(0xDEADBEEF).Concat(BitConverter.GetBytes(message.Length)).Concat(message).Concat(BitConverter.GetBytes(0xBEEFD00D)).ToArray();
            for (int i = 0; i < frame.Length; i += 2)
            {
                // Min lets a frame of odd length end with a single byte.
                stream.Write(frame, i, Math.Min(2, frame.Length - i));
                // The pause makes the pieces arrive separately, so the reader meets partial
                // frames.
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Writes the message, checks that MessageFactory reads the type back from the bytes, then
        /// fills a fresh message from the same bytes and returns its payload.
        /// </summary>
        private static T RoundTrip<T>(MessageType messageType, T payload) where T : BinaryData, new()
        {
            byte[] bytes = new BinaryMessage<T>(messageType, payload).Serialize();
            Assert.Equal(messageType, MessageFactory.GetMessageTypeFromBytes(bytes));
            // The reader starts as an Error with an empty payload, so the type check below proves
            // Deserialize read the type from the bytes.
            var read = new BinaryMessage<T>(MessageType.Error, new T());
            int offset = 0;
            read.Deserialize(bytes, ref offset);
            // Deserialize advances offset, so ending at the length shows it read every byte
            // written and no more.
            Assert.Equal(bytes.Length, offset);
            Assert.Equal(messageType, read.MessageType);
            return read.MessagePayload;
        }

        private static float[] Pose(UserTransform transform)
        {
            // Seven floats: position, then rotation x, y, z, w.
            return new[] { transform.Position.X, transform.Position.Y, transform.Position.Z, transform.Rotation.X, transform.Rotation.Y, transform.Rotation.Z, transform.Rotation.W };
        }

        private static float[][] Poses(UserVrUpdateMessage message)
        {
            // The guid length is added as a one-element row, so a guid that reads back shorter or
            // longer fails the comparison.
            return new[] { message.Transform, message.HeadTransform, message.LeftHandTransform, message.RightHandTransform, message.LeftFeetTransform, message.RightFeetTransform }
                .Select(Pose).Append(new[] { (float)message.Guid.Length }).ToArray();
        }

        /// <summary>Steps frames (calling eachFrame first) until the condition holds; the network works in real time, so
        /// this waits at most about 20 seconds.</summary>
        private static bool RunUntil(Func<bool> condition, Action eachFrame)
        {
            // Timed with a Stopwatch because the network moves in wall-clock time, not frame time.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < 20)
            {
                // Checked before each step, so a condition that already holds costs no frame.
                if (condition())
                    return true;
                // The action runs before the step, so what it sends is handled in that frame.
                eachFrame?.Invoke();
                FrameLoop.Step();
                Thread.Sleep(2);
            }
            // One last check after the time is up, so a condition met by the final step still
            // counts.
            return condition();
        }

        /// <summary>What the program logs from any thread (the client logs from its receive thread).</summary>
        private sealed class ThreadSafeLog : IDisposable
        {
            /// <summary>
            /// A concurrent queue, since lines may be added while a test reads them.
            /// </summary>
            private readonly ConcurrentQueue<string> m_Lines = new ConcurrentQueue<string>();

            public ThreadSafeLog()
            {
                // Subscribes on construction and unsubscribes in Dispose, so a log sees only lines
                // from its own using block.
                Application.logMessageReceived += OnLog;
            }

            /// <summary>
            /// Returns a fresh copy on each read, so a test can enumerate it while lines keep
            /// arriving.
            /// </summary>
            public List<string> Lines => m_Lines.ToList();

            private void OnLog(string condition, string stackTrace, LogType type)
            {
                // Only the message text is kept; the stack trace and log type are dropped.
                m_Lines.Enqueue(condition);
            }

            public void Dispose()
            {
                Application.logMessageReceived -= OnLog;
            }
        }
    }
}
