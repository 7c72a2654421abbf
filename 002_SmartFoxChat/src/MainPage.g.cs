// What Silverlight's build generates from MainPage.xaml: fields of the named elements that the code uses.
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartFoxChat
{
    public partial class MainPage
    {
        internal TextBox TB_IpAddress;
        internal TextBox TB_Port;
        internal TextBlock TB_ConnectionErr;
        internal Button BT_Connect;
        internal TextBox TB_UserName;
        internal TextBlock TB_LoginError;
        internal Button BT_Login;
        internal TextBlock TB_Nickname;
        internal TextBox TB_ChatHistory;
        internal ListBox LB_RoomList;
        internal ListBox LB_UserList;
        internal TextBox TB_ChatMessage;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/SmartFoxChat;component/MainPage.xaml", UriKind.Relative));
            TB_IpAddress = (TextBox)FindName("TB_IpAddress");
            TB_Port = (TextBox)FindName("TB_Port");
            TB_ConnectionErr = (TextBlock)FindName("TB_ConnectionErr");
            BT_Connect = (Button)FindName("BT_Connect");
            TB_UserName = (TextBox)FindName("TB_UserName");
            TB_LoginError = (TextBlock)FindName("TB_LoginError");
            BT_Login = (Button)FindName("BT_Login");
            TB_Nickname = (TextBlock)FindName("TB_Nickname");
            TB_ChatHistory = (TextBox)FindName("TB_ChatHistory");
            LB_RoomList = (ListBox)FindName("LB_RoomList");
            LB_UserList = (ListBox)FindName("LB_UserList");
            TB_ChatMessage = (TextBox)FindName("TB_ChatMessage");
        }
    }
}
