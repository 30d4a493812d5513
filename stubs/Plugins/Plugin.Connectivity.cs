// Stand-in of Xam.Plugin.Connectivity (Plugin.Connectivity, Plugin.Connectivity.Abstractions): package not served here.
// The phone is connected; ConnectivityImplementation.SetConnected plays the network going away or coming back.
using System;
using System.Runtime.CompilerServices;
using Plugin.Connectivity.Abstractions;
using Plugins;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation
    {
        readonly PerPhone<StrongBox<bool>> _connected = new PerPhone<StrongBox<bool>>(() => new StrongBox<bool>(true));

        internal ConnectivityImplementation()
        {
        }

        /// <summary>True on a fresh phone (a new FilesDir).</summary>
        public bool IsConnected => _connected.Value.Value;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>The phone's network changes: sets IsConnected and raises ConnectivityChanged when it differs.</summary>
        public static void SetConnected(bool connected)
        {
            var current = CrossConnectivity.Current;
            var state = current._connected.Value;
            if (state.Value == connected)
                return;
            state.Value = connected;
            Console.WriteLine(connected ? "[network] connected" : "[network] disconnected");
            current.ConnectivityChanged?.Invoke(current, new ConnectivityChangedEventArgs { IsConnected = connected });
        }
    }
}
