// The part of App that a phone build generates from App.xaml.
using System;
using System.Windows;

namespace BingImages
{
    public partial class App : Application
    {
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/BingImages;component/App.xaml", UriKind.Relative));
        }
    }
}
