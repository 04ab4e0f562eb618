/*
 * Declares the WPF application class, whose constructor adds no setup of its own.
 */
using System.Windows;

namespace Inventory_Tracker
{
    public partial class App : Application
    {
        public App()
        {
        }
    }
}
