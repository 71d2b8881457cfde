// Stand-in for Xamarin.Essentials Connectivity: the network as the settings DRAVOTO_NETWORK_ACCESS (default Internet) and DRAVOTO_CONNECTION_PROFILE (default WiFi) say.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public enum ConnectionProfile
    {
        Unknown,
        Bluetooth,
        Cellular,
        Ethernet,
        WiFi
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        static readonly Ticker _watch = new Ticker(Poll);
        static EventHandler<ConnectivityChangedEventArgs> _changed;
        static NetworkAccess _lastAccess;
        static ConnectionProfile _lastProfile;

        public static NetworkAccess NetworkAccess => DeviceSettings.Choice("DRAVOTO_NETWORK_ACCESS", NetworkAccess.Internet);

        /// <summary>
        /// ConnectionProfiles always holds exactly one profile here, while Xamarin.Essentials can
        /// report several active at once, such as WiFi and Cellular together.
        /// </summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { Profile };

        static ConnectionProfile Profile => DeviceSettings.Choice("DRAVOTO_CONNECTION_PROFILE", ConnectionProfile.WiFi);

        /// <summary>While anyone listens, the settings are read every second and a change is raised.</summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (_watch)
                {
                    if (_changed == null)
                    {
                        _lastAccess = NetworkAccess;
                        _lastProfile = Profile;
                        _watch.Start(1000);
                    }
                    _changed += value;
                }
            }
            remove
            {
                lock (_watch)
                {
                    _changed -= value;
                    if (_changed == null)
                        _watch.Stop();
                }
            }
        }

        /// <summary>
        /// Changes are found only by rereading the settings once a second, so a new setting can
        /// take up to a second to be raised; Xamarin.Essentials raises on platform network notices
        /// instead.
        /// </summary>
        static void Poll()
        {
            var access = NetworkAccess;
            var profile = Profile;
            if (access == _lastAccess && profile == _lastProfile)
                return;
            _lastAccess = access;
            _lastProfile = profile;
            _changed?.Invoke(null, new ConnectivityChangedEventArgs(access, new[] { profile }));
        }
    }
}
