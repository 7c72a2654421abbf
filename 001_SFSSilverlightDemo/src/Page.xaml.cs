/*
 * Runs a fixed walk through a SmartFoxServer client session and appends each step to the LogWindow
 * text. A click creates a client and connects. From there each event handler issues the next
 * request, so the flow runs: connection, login, room list, joining "The Hall", random key,
 * round-trip benchmark, creating and joining "New room", public message, then sending an object
 * and logging out. The handlers share the smartFox field, and the firstJoinRoom flag picks the
 * branch taken on each join.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using SmartFoxClientAPI;
using SmartFoxClientAPI.Data;

namespace SFSSilverlightDemo
{
    public partial class Page : UserControl
    {
        /// <summary>
        /// A new client replaces this one on every click, and every handler sends its next request
        /// through whatever client this field holds at that moment.
        /// </summary>
        private SmartFoxClient smartFox;
        /// <summary>
        /// The first join requests a random key and later joins send a public message. Nothing sets
        /// this back to true, so after a second click the random-key branch is skipped.
        /// </summary>
        private bool firstJoinRoom = true;

        public Page()
        {
            InitializeComponent();
        }

        private void SFSConnect_Click(object sender, RoutedEventArgs e)
        {
            // The handlers are added on the first click alone, as the events are static.
            if (smartFox == null)
            {
                // Assign events
                SFSEvent.onConnection += HandleConnection;
                SFSEvent.onDebugMessage += OnDebugMessage;
                SFSEvent.onLogin += HandleLogin;
                SFSEvent.onRoomListUpdate += HandleRoomList;
                SFSEvent.onJoinRoomError += HandleJoinRoomError;
                SFSEvent.onJoinRoom += HandleJoinRoom;
                SFSEvent.onUserCountChange += HandleUserCountChange;
                SFSEvent.onRandomKey += HandleRandomKey;
                SFSEvent.onRoundTripResponse += HandleRoundTripResponse;
                SFSEvent.onRoomAdded += HandleRoomAdded;
                SFSEvent.onPublicMessage += HandlePublicMessage;
                SFSEvent.onObjectReceived += HandleObjectReceived;
                SFSEvent.onLogout += HandleLogout;
            }
            
            // Initialize SmartFoxClient object
            smartFox = new SmartFoxClient(true); // forces usage of low level socket in silverlight for now
            
            // Connect to SmartFoxServer in Desktop mode        
            smartFox.Connect("127.0.0.1", 4502);
            smartFox.SetQueuePollSpeed(1000);
        }


        /*
		 * 
		 * SmartFoxClientAPI EVENT HANDLING
		 * 
		 */

        private void HandleConnection(bool success, string error)
        {
            // On failure the chain stops here: no login is tried, and only another click starts
            // over.
            if (!success)
            {
                LogWindow.Text += "\nConnection error " + error;
                return;
            }
            LogWindow.Text += "\nConnected " + error;

            // Now try logging in

            LogWindow.Text += "\nTrying to login ";
            smartFox.Login("simpleChat", "", "");
        }


        private void HandleLogin(bool success, string name, string error)
        {
            LogWindow.Text += "On Login callback got: " + success + " : " + error + " : " + name;
        }


        private void OnDebugMessage(string message)
        {
            LogWindow.Text += "\n[SFS DEBUG] " + message;
        }

        private void HandleRoomList(Dictionary<int, Room> roomList)
        {
            LogWindow.Text += "\nRoom list updated with rooms:";

            // Logs every room in the update and then always joins "The Hall", even when the list
            // is empty.
            foreach (Room currRoom in roomList.Values)
            {
                LogWindow.Text += "\n - " + currRoom.GetName();
            }

            // Join room
            smartFox.JoinRoom("The Hall");
        }

        private void HandleUserCountChange(Room room)
        {
            LogWindow.Text += "\nUser count changed for room " + room.GetName() + " count: " + room.GetUserCount();
        }


        private void HandleJoinRoomError(string error)
        {
            LogWindow.Text += "\nJoined room error " + error;
        }

        private void HandleJoinRoom(Room room)
        {
            LogWindow.Text += "\nJoined room " + room.GetName();

            // Send a randomKey request first time
            if (firstJoinRoom == true)
            {
                // The reply lands in HandleRandomKey, which starts the round-trip benchmark and so
                // moves the chain toward room creation.
                smartFox.GetRandomKey();
                firstJoinRoom = false;
            }
            // If we left and came back then just send a publicMessage
            else
            {
                smartFox.SendPublicMessage("I'm alive!!!");
            }
        }

        private void HandleRandomKey(string key)
        {
            LogWindow.Text += "\nRandom key: " + key;

            // Roundtrip calculation
            smartFox.RoundTripBench();
        }


        private void HandleRoundTripResponse(int elapsed)
        {
            LogWindow.Text += "\nRound trip time: " + elapsed + " seconds";

            // Now try to dynamically create a new Room

            NewRoomDescriptor newRoomDesc = new NewRoomDescriptor("New room", 10, false);
            // When the room is announced, HandleRoomAdded joins it by the same name, and that join
            // takes the non-first branch of HandleJoinRoom.
            smartFox.CreateRoom(newRoomDesc);
        }

        private void HandleRoomAdded(Room room)
        {
            LogWindow.Text += "\nRoom created: " + room.GetName();

            // Try joining the new room          
            smartFox.JoinRoom("New room");
        }

        private void HandlePublicMessage(string message, User sender, int roomId)
        {
            // The room's name is looked up on the client from the numeric id, because the callback
            // supplies only the id.
            LogWindow.Text += "\nUser " + sender.GetName() + " in room " + smartFox.GetRoom(roomId).GetName() + " said: " + message;

            // Send an object
            SFSObject obj = new SFSObject();
            obj.Put("name", "New object");
            obj.PutNumber("num", 10.30f);
            obj.PutBool("new", true);

            // Every public message that is received sends this object and then logs out, ending
            // the scripted session.
            smartFox.SendObject(obj);

            // Logout
            smartFox.Logout();
        }

        private void HandleObjectReceived(SFSObject obj, User sender)
        {
            // Reads back the "name" and "num" keys, the same keys that HandlePublicMessage puts
            // into the object it sends.
            LogWindow.Text += "\nUser " + sender.GetName() + " sent object " + obj.GetString("name") + " with num " + obj.GetNumber("num");
        }

        private void HandleLogout()
        {
            LogWindow.Text += "\nLogged out";
        }
    }
}
