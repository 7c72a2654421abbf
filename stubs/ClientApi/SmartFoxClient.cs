// Stand-in for the client API, which is not in the repo: a small working replacement with only the
// members the two pages call. It speaks the stand-in server's protocol (stubs/Server): one JSON object a
// line, its kind in "c". Messages from the server are queued and turned into SFSEvent events on the UI
// thread, at the pace set by SetQueuePollSpeed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Windows;
using SmartFoxClientAPI.Data;

namespace SmartFoxClientAPI
{
    /// <summary>
    /// The events of the client; static, so there is one client a process, as one app a plug-in.
    /// </summary>
    public static class SFSEvent
    {
        public static Action<bool, string> onConnection;
        public static Action onConnectionLost;
        public static Action<string> onDebugMessage;
        public static Action<bool, string, string> onLogin;
        public static Action onLogout;
        public static Action<Dictionary<int, Room>> onRoomListUpdate;
        public static Action<Room> onJoinRoom;
        public static Action<string> onJoinRoomError;
        public static Action<Room> onUserCountChange;
        public static Action<string> onRandomKey;
        public static Action<int> onRoundTripResponse;
        public static Action<Room> onRoomAdded;
        public static Action<string, User, int> onPublicMessage;
        public static Action<SFSObject, User> onObjectReceived;
    }

    public class NewRoomDescriptor(string name, int maxUsers, bool isGame)
    {
        internal JsonObject Request() => new JsonObject { ["c"] = "create", ["name"] = name, ["max"] = maxUsers, ["game"] = isGame };
    }

    public class SmartFoxClient
    {
        private readonly ConcurrentQueue<Action> events = new ConcurrentQueue<Action>();
        private readonly Timer poll;
        private readonly Stopwatch roundTrip = new Stopwatch();
        private Dictionary<int, Room> rooms = new Dictionary<int, Room>();
        private TcpClient socket;

        /// <param name="forceSocket">Ignored: this client always talks over a socket.</param>
        public SmartFoxClient(bool forceSocket)
        {
            poll = new Timer(_ =>
            {
                lock (events)
                {
                    while (events.TryDequeue(out var raise)) Deployment.Current.Dispatcher.BeginInvoke(raise);
                }
            }, null, 100, 100);
        }

        public void SetQueuePollSpeed(int speed) => poll.Change(speed, speed);

        public async void Connect(string ipAdr, int port)
        {
            var client = new TcpClient();
            try
            {
                await client.ConnectAsync(ipAdr, port);
            }
            catch (Exception e)
            {
                events.Enqueue(() => SFSEvent.onConnection?.Invoke(false, e.Message));
                return;
            }
            socket = client;
            events.Enqueue(() => SFSEvent.onConnection?.Invoke(true, ""));
            try
            {
                var reader = new StreamReader(client.GetStream());
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    var received = line;
                    var message = JsonNode.Parse(line);
                    // Timed on arrival, not when the queue raises it.
                    if ((string)message["c"] == "roundTrip") roundTrip.Stop();
                    events.Enqueue(() => Receive(received, message));
                }
            }
            catch (Exception)
            {
                // Closed by Disconnect, or sent what is not a message.
            }
            if (socket == client) socket = null;
            events.Enqueue(() => SFSEvent.onConnectionLost?.Invoke());
        }

        public void Disconnect()
        {
            socket?.Close();
            socket = null;
        }

        /// <summary>
        /// The password argument is dropped and never reaches the server, while the real client
        /// sends it with the login request.
        /// </summary>
        public void Login(string zone, string name, string password) => Send(new JsonObject { ["c"] = "login", ["zone"] = zone, ["name"] = name });

        public void JoinRoom(string name) => Send(new JsonObject { ["c"] = "join", ["name"] = name });

        public void JoinRoom(int id) => Send(new JsonObject { ["c"] = "join", ["id"] = id });

        public void AutoJoin() => Send(new JsonObject { ["c"] = "autoJoin" });

        public void GetRandomKey() => Send(new JsonObject { ["c"] = "key" });

        public void RoundTripBench()
        {
            roundTrip.Restart();
            Send(new JsonObject { ["c"] = "roundTrip" });
        }

        public void CreateRoom(NewRoomDescriptor room) => Send(room.Request());

        public void SendPublicMessage(string message) => Send(new JsonObject { ["c"] = "pub", ["msg"] = message });

        public void SendObject(SFSObject obj) => Send(new JsonObject { ["c"] = "obj", ["obj"] = obj.Data.DeepClone() });

        public void Logout() => Send(new JsonObject { ["c"] = "logout" });

        public Room GetRoom(int id) => rooms.GetValueOrDefault(id);

        public Dictionary<int, Room> GetAllRooms() => rooms;

        /// <summary>Sends nothing while not connected.</summary>
        private void Send(JsonObject request)
        {
            if (socket == null) return;
            var line = request.ToJsonString();
            socket.GetStream().Write(Encoding.UTF8.GetBytes(line + "\n"));
            events.Enqueue(() => SFSEvent.onDebugMessage?.Invoke("Sent: " + line));
        }

        private void Receive(string line, JsonNode message)
        {
            SFSEvent.onDebugMessage?.Invoke("Received: " + line);
            var sender = new User((string)message["user"]);
            // A kind missing from this switch, such as createError, raises no event here, whereas
            // the real client reports a refused room creation through onCreateRoomError.
            switch ((string)message["c"])
            {
                case "login": SFSEvent.onLogin?.Invoke((bool)message["ok"], (string)message["name"], (string)message["error"]); break;
                case "rooms":
                    rooms = new Dictionary<int, Room>();
                    foreach (var room in message["rooms"].AsArray()) Keep(room);
                    SFSEvent.onRoomListUpdate?.Invoke(rooms);
                    break;
                case "join": SFSEvent.onJoinRoom?.Invoke(Keep(message["room"])); break;
                case "joinError": SFSEvent.onJoinRoomError?.Invoke((string)message["error"]); break;
                case "count": SFSEvent.onUserCountChange?.Invoke(Keep(message["room"])); break;
                case "roomAdd": SFSEvent.onRoomAdded?.Invoke(Keep(message["room"])); break;
                // The room is only dropped from the list, while the real client also raises
                // onRoomDeleted, an event this stub does not declare.
                case "roomDel": rooms.Remove((int)message["id"]); break;
                case "key": SFSEvent.onRandomKey?.Invoke((string)message["key"]); break;
                case "roundTrip": SFSEvent.onRoundTripResponse?.Invoke((int)roundTrip.ElapsedMilliseconds); break;
                case "pub": SFSEvent.onPublicMessage?.Invoke((string)message["msg"], sender, (int)message["room"]); break;
                case "obj": SFSEvent.onObjectReceived?.Invoke(new SFSObject { Data = message["obj"].AsObject() }, sender); break;
                case "logout": SFSEvent.onLogout?.Invoke(); break;
            }
        }

        /// <summary>Keeps a room as the server describes it, with its users.</summary>
        private Room Keep(JsonNode room)
        {
            var users = room["users"].AsObject().ToDictionary(user => int.Parse(user.Key), user => new User((string)user.Value));
            return rooms[(int)room["id"]] = new Room((int)room["id"], (string)room["name"], (int)room["max"], users);
        }
    }
}
