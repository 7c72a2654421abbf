// Stand-in for the server: a plain console program on 127.0.0.1, with its ports on its command line,
// serving one zone, simpleChat, whose rooms come from rooms.txt beside it. Its protocol is its own: one
// JSON object a line each way, its kind in "c".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Server
{
    public sealed class ChatServer : IDisposable
    {
        private const string Zone = "simpleChat";

        private class Room
        {
            public int Id, Max;
            public string Name;
            public bool Created;
            public readonly List<User> Users = new List<User>();
        }

        private class User
        {
            public TcpClient Socket;
            public int Id;
            public string Name;
            public Room Room;
        }

        private readonly List<Room> rooms = new List<Room>();
        private readonly List<User> zone = new List<User>();
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private int lastId;

        public ChatServer(IEnumerable<string> settings, params int[] ports)
        {
            foreach (var line in settings.Where(l => l.Trim() != "" && !l.StartsWith("#")))
            {
                var comma = line.LastIndexOf(',');
                rooms.Add(new Room { Id = ++lastId, Name = line.Substring(0, comma).Trim(), Max = int.Parse(line.Substring(comma + 1)) });
            }
            foreach (var port in ports)
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listeners.Add(listener);
                Accept(listener);
            }
        }

        public static void Main(string[] args)
        {
            new ChatServer(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "rooms.txt")), args.Select(int.Parse).ToArray());
            Console.WriteLine("Serving zone " + Zone + " on 127.0.0.1, ports " + string.Join(", ", args));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            lock (rooms)
            {
                listeners.ForEach(l => l.Stop());
                zone.ForEach(u => u.Socket.Close());
            }
        }

        private async void Accept(TcpListener listener)
        {
            try
            {
                while (true) Serve(await listener.AcceptTcpClientAsync());
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        private async void Serve(TcpClient socket)
        {
            User user;
            lock (rooms) user = new User { Socket = socket, Id = ++lastId };
            try
            {
                var reader = new StreamReader(socket.GetStream());
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    lock (rooms) Handle(user, JsonNode.Parse(line));
                }
            }
            catch (Exception)
            {
                // The connection broke, or sent what is not a message.
            }
            lock (rooms) Leave(user);
            socket.Close();
        }

        private void Handle(User user, JsonNode request)
        {
            var command = (string)request["c"];
            if (command == "login") Login(user, (string)request["zone"], (string)request["name"]);
            if (!zone.Contains(user)) return;
            var room = user.Room;
            switch (command)
            {
                case "join":
                    var id = request["id"];
                    var name = (string)request["name"];
                    Join(user, rooms.Find(r => id == null ? r.Name == name : r.Id == (int)id), name ?? id.ToString());
                    break;
                // Joins whichever room comes first in rooms.txt, or answers with a join error when
                // there is none; the real server instead picks the room its zone settings mark for
                // auto-join.
                case "autoJoin": Join(user, rooms.FirstOrDefault(), ""); break;
                case "key": Send(new[] { user }, new JsonObject { ["c"] = "key", ["key"] = Guid.NewGuid().ToString("N") }); break;
                case "roundTrip": Send(new[] { user }, new JsonObject { ["c"] = "roundTrip" }); break;
                case "create": Create(user, (string)request["name"], (int)request["max"]); break;
                case "pub" when room != null: Send(room.Users, new JsonObject { ["c"] = "pub", ["room"] = room.Id, ["user"] = user.Name, ["msg"] = (string)request["msg"] }); break;
                case "obj" when room != null: Send(room.Users.Where(u => u != user), new JsonObject { ["c"] = "obj", ["user"] = user.Name, ["obj"] = request["obj"].DeepClone() }); break;
                case "logout":
                    Leave(user);
                    Send(new[] { user }, new JsonObject { ["c"] = "logout" });
                    break;
            }
        }

        private void Login(User user, string zoneName, string name)
        {
            name = string.IsNullOrEmpty(name) ? "Guest_" + user.Id : name;
            var error = zoneName != Zone ? "Zone " + zoneName + " does not exist"
                : zone.Any(u => u.Name == name) ? "The name " + name + " is already taken" : null;
            Send(new[] { user }, new JsonObject { ["c"] = "login", ["ok"] = error == null, ["name"] = name, ["error"] = error });
            if (error != null) return;
            user.Name = name;
            zone.Add(user);
            Send(new[] { user }, new JsonObject { ["c"] = "rooms", ["rooms"] = new JsonArray(rooms.Select(Describe).ToArray()) });
        }

        private void Join(User user, Room room, string asked)
        {
            var error = room == null ? "Room " + asked + " does not exist"
                : room == user.Room ? "You are already in room " + room.Name
                : room.Users.Count >= room.Max ? "Room " + room.Name + " is full" : null;
            if (error != null)
            {
                Send(new[] { user }, new JsonObject { ["c"] = "joinError", ["error"] = error });
                return;
            }
            LeaveRoom(user);
            user.Room = room;
            room.Users.Add(user);
            Send(new[] { user }, new JsonObject { ["c"] = "join", ["room"] = Describe(room) });
            Send(zone, new JsonObject { ["c"] = "count", ["room"] = Describe(room) });
        }

        private void Create(User user, string name, int max)
        {
            if (rooms.Any(r => r.Name == name))
            {
                Send(new[] { user }, new JsonObject { ["c"] = "createError", ["error"] = "Room " + name + " already exists" });
                return;
            }
            var room = new Room { Id = ++lastId, Name = name, Max = max, Created = true };
            rooms.Add(room);
            Send(zone, new JsonObject { ["c"] = "roomAdd", ["room"] = Describe(room) });
        }

        /// <summary>A room that a user created goes away with its last user.</summary>
        private void LeaveRoom(User user)
        {
            var room = user.Room;
            if (room == null) return;
            user.Room = null;
            room.Users.Remove(user);
            if (room.Created && room.Users.Count == 0)
            {
                rooms.Remove(room);
                Send(zone, new JsonObject { ["c"] = "roomDel", ["id"] = room.Id });
            }
            else Send(zone, new JsonObject { ["c"] = "count", ["room"] = Describe(room) });
        }

        private void Leave(User user)
        {
            LeaveRoom(user);
            zone.Remove(user);
        }

        private static JsonNode Describe(Room room)
        {
            var users = new JsonObject();
            room.Users.ForEach(u => users[u.Id.ToString()] = u.Name);
            return new JsonObject { ["id"] = room.Id, ["name"] = room.Name, ["max"] = room.Max, ["users"] = users };
        }

        private static void Send(IEnumerable<User> users, JsonObject message)
        {
            var line = Encoding.UTF8.GetBytes(message.ToJsonString() + "\n");
            foreach (var user in users.ToList())
            {
                try
                {
                    user.Socket.GetStream().Write(line);
                }
                catch (Exception)
                {
                    // Gone; its own reader takes it out.
                }
            }
        }
    }
}
