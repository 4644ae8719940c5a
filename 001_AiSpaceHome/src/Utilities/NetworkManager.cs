using System;
using System.Net.NetworkInformation;

namespace AiSpaceHome.Utilities
{
    public class NetworkStatusChangedEventArgs : EventArgs
    {
        public bool IsNetworkAvailable { get; }

        public NetworkStatusChangedEventArgs(bool isNetworkAvailable)
        {
            IsNetworkAvailable = isNetworkAvailable;
        }
    }

    /// <summary>
    /// NetworkStatusChanged is raised on a system thread whenever the machine's network
    /// availability changes.
    /// </summary>
    public class NetworkManager
    {
        private const string TAG = "[NetworkManager]";

        public static bool IsNetworkConnected => NetworkInterface.GetIsNetworkAvailable();

        public event EventHandler<NetworkStatusChangedEventArgs> NetworkStatusChanged;

        public NetworkManager()
        {
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Logger.LogInfo(TAG, $"OnNetworkAvailabilityChanged(), IsAvailable: {e.IsAvailable}");
            NetworkStatusChanged?.Invoke(this, new NetworkStatusChangedEventArgs(e.IsAvailable));
        }
    }
}
