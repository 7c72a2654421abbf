// What Silverlight's build generates from Page.xaml: the field of the named element that the code uses.
using System;
using System.Windows;
using System.Windows.Controls;

namespace SFSSilverlightDemo
{
    public partial class Page
    {
        internal TextBox LogWindow;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/SFSSilverlightDemo;component/Page.xaml", UriKind.Relative));
            LogWindow = (TextBox)FindName("LogWindow");
        }
    }
}
