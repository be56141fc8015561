/*
 * Runs the WPF application on an STA thread with MainWindow as its first window.
 */
using System;
using System.Windows;

namespace SelectMonitor_for_Windows
{
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            new App().Run(new MainWindow());
        }
    }
}
