// What Silverlight's build generates from App.xaml.
using System;
using System.Windows;

namespace SmartFoxChat
{
    public partial class App
    {
        public void InitializeComponent()
        {
            LoadComponent(this, new Uri("/SmartFoxChat;component/App.xaml", UriKind.Relative));
        }
    }
}
