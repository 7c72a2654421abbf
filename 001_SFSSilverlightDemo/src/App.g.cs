// What Silverlight's build generates from App.xaml.
using System;
using System.Windows;

namespace SFSSilverlightDemo
{
    public partial class App
    {
        public void InitializeComponent()
        {
            LoadComponent(this, new Uri("/SFSSilverlightDemo;component/App.xaml", UriKind.Relative));
        }
    }
}
