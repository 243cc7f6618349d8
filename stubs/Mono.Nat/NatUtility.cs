// Stand-in of the NAT router that Mono.Nat talks to: a plain stand-in, own code written from the
// callers in src/ (MonoTorrentManager.cs). Discovery finds one router object kept in the process;
// nothing is sent on the network.
using System;

namespace Mono.Nat
{
    /// <summary>
    /// Finds the router: StartDiscovery raises DeviceFound with it at once
    /// </summary>
    public static class NatUtility
    {
        static readonly NatRouter s_router = new NatRouter();

        /// <summary>
        /// Raised by each StartDiscovery with the router; the sender is null
        /// </summary>
        public static event EventHandler<DeviceEventArgs> DeviceFound;

        /// <summary>
        /// Never raised here: the router is not lost
        /// </summary>
        public static event EventHandler<DeviceEventArgs> DeviceLost
        {
            add
            {
            }
            remove
            {
            }
        }

        public static void StartDiscovery()
        {
            EventHandler<DeviceEventArgs> handler = DeviceFound;
            if (handler != null)
            {
                handler(null, new DeviceEventArgs(s_router));
            }
        }

        /// <summary>
        /// Nothing to stop: discovery ends as soon as it has started
        /// </summary>
        public static void StopDiscovery()
        {
        }
    }

    /// <summary>
    /// Arguments of DeviceFound and DeviceLost
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(INatDevice device)
        {
            Device = device;
        }

        public INatDevice Device { get; private set; }
    }
}
