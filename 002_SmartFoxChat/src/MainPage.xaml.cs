/*
 * Drives a SmartFox chat client through four visual states: connection, login, chat and
 * disconnection. The constructor creates the client and attaches handlers to static SFSEvent
 * events. A connect click leads to OnConnection, which moves to the login view, and a login click
 * leads to OnLogin, which moves to the chat view. Room-list updates rebuild the room list and
 * auto-join a room. Joining a room resets the chat history and the user list, and picking a room
 * in the list joins it by id.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using SmartFoxClientAPI.Data;
using SmartFoxClientAPI;

namespace SmartFoxChat
{
    public partial class MainPage : UserControl
    {

        /// <summary>
        /// Passed to VisualStateManager.GoToState, so each must match the name of a visual state
        /// defined for this control.
        /// </summary>
        private const string STATE_CONNECTION = "Connection";
        private const string STATE_LOGIN = "Login";
        private const string STATE_CHAT = "Chat";
        private const string STATE_DISCONNECTION = "Disconnection";
		
        
		private SmartFoxClient sfs;
        private Boolean isFirstJoin = true;
		
        public MainPage()
        {
            InitializeComponent();
            VisualStateManager.GoToState(this, STATE_CONNECTION, true);

            //Initialize Client and add listeners to the events
            sfs = new SmartFoxClient(true);

            
            // Handlers are attached to static events on SFSEvent rather than to the sfs instance.
            SFSEvent.onConnection += OnConnection;
            SFSEvent.onConnectionLost += OnConnectionLost;
            SFSEvent.onRoomListUpdate += OnRoomListUpdate;
            SFSEvent.onLogin += OnLogin;
            SFSEvent.onJoinRoom += OnJoinRoom;
            SFSEvent.onJoinRoomError += OnJoinRoomError;
            SFSEvent.onUserCountChange += OnUserCountChange;
            SFSEvent.onPublicMessage += OnPublicMessage;
        }

        private void OnConnection(bool success, string error)
        {
            if (success)
            {
                // On failure the view stays on connection, and the connect button is enabled again
                // because OnBTConnect_Click disabled it before connecting.
                VisualStateManager.GoToState(this, STATE_LOGIN, true);
            }
            else
            {
                TB_ConnectionErr.Text = error;
                BT_Connect.IsEnabled = true;
            }
        }

        private void OnConnectionLost()
        {
            // Both buttons are re-enabled since either may still be disabled from an earlier
            // click; OnBTGoBack_Click leads from this view back to connection.
            VisualStateManager.GoToState(this, STATE_DISCONNECTION, true);

            BT_Connect.IsEnabled = true;
            BT_Login.IsEnabled = true;
        }

        private void OnLogin(Boolean success, String name, String error)
        {
            if (success)
            {
                // On failure the login button is re-enabled, because OnBTLogin_Click disabled it.
                VisualStateManager.GoToState(this, STATE_CHAT, true);
                TB_Nickname.Text = "Logged as: " + name;
            }
            else
            {
                TB_LoginError.Text = error;
                BT_Login.IsEnabled = true;
            }
        }

        private void OnRoomListUpdate(Dictionary<int, Room> roomList)
        {
            populateRoomList();
			// Each room-list update first rebuilds the list box and then asks the client to
			// auto-join.
			sfs.AutoJoin();
        }

        private void OnJoinRoom(Room room)
        {
            // Clearing first means each joined room starts with an empty history.
            TB_ChatHistory.Text = "";
            addToChatHistory("{ Joined: " + room.GetName() + " }");
			populateUserList(room);
        }

        private void OnJoinRoomError(String error)
        {
            addToChatHistory("{ Last Join attempt failed: " + error + " }");
        }

        private void OnUserCountChange(Room room)
        {
            // Labels embed user counts, so any count change rebuilds the whole list; clearing
            // drops the selection, and OnLBRoomList_Change skips a null item.
            populateRoomList();            
        }

        private void OnPublicMessage(String message, User sender, int roomId)
        {
            addToChatHistory(sender.GetName() + ": " + message);
        }

        private void populateRoomList()
        {
            LB_RoomList.Items.Clear();
            
            foreach (Room r in sfs.GetAllRooms().Values)
            {
                // For a room named Lobby with 3 of 20 users, the label reads "Lobby (3/20)".
                var roomName = r.GetName() + " (" + r.GetUserCount() + "/" + r.GetMaxUsers() + ")";
                var item = new RoomListItem(roomName, r.GetId());
                LB_RoomList.Items.Add(item);
            }
        }

        private void populateUserList(Room theRoom)
        {
            LB_UserList.Items.Clear();
            
            foreach (User u in theRoom.GetUserList().Values)
            {
                LB_UserList.Items.Add(u.GetName());
            }
        }

        private void addToChatHistory(String message)
        {
            TB_ChatHistory.Text += message + "\n";            
            // Setting SelectionStart to the text length puts the caret after the newest line.
            TB_ChatHistory.SelectionStart = TB_ChatHistory.Text.Length;
        }

        private void OnBTConnect_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            // TB_Port must hold a decimal integer, or Int32.Parse throws before the button is
            // disabled, so the user can mend it and retry.
            int port = Int32.Parse(TB_Port.Text);
            bt.IsEnabled = false;

            sfs.SetQueuePollSpeed(250);
            sfs.Connect(TB_IpAddress.Text,port);
        }

        private void OnBTLogin_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            bt.IsEnabled = false;
			
            // Zone name is fixed, and login sends an empty password.
            String zone = "simpleChat";

            sfs.Login(zone, TB_UserName.Text,"");
        }

        private void OnBTLogOut_Click(object sender, RoutedEventArgs e)
        {
            // No view change happens here; the disconnection view is set by OnConnectionLost.
            sfs.Disconnect();
        }

        private void OnBTSendMessage_Click(object sender, RoutedEventArgs e)
        {
            // Empty text is not sent, but whitespace-only text is; the box is cleared only after
            // sending.
            if (TB_ChatMessage.Text.Length > 0)
            {
                sfs.SendPublicMessage(TB_ChatMessage.Text);
                TB_ChatMessage.Text = "";
            }
        }

        private void OnBTGoBack_Click(object sender,RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, STATE_CONNECTION, true);
        }

        private void OnLBRoomList_Change(object sender, SelectionChangedEventArgs e)
        {
            ListBox roomList = (ListBox)sender;
            RoomListItem selected = (RoomListItem)roomList.SelectedItem;

            if (selected != null)
            {
                sfs.JoinRoom(selected.Id);
            }
        }
    }

    /// <summary>
    /// The ListBox shows ToString, which is Label, while Id is passed to JoinRoom when the item is
    /// selected.
    /// </summary>
    public class RoomListItem
    {

        String Label;
        public int Id;

        public RoomListItem(String label, int id)
        {
            this.Label = label;
            this.Id = id;
        }

        public override String ToString()
        {
            return Label;
        }
    }
}
