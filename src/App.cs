/*
 * Starts a WPF application with a single window whose content is an AudioPlayPlaceView.
 */
using System;
using System.Windows;

namespace VALNETO.AudioPlay
{
    public static class App
    {
        [STAThread]
        public static void Main()
        {
            new Application().Run(new Window { Content = new AudioPlayPlaceView() });
        }
    }
}
