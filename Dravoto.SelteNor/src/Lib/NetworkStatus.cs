/*
 * Holds one shared set of network flags, created by the static constructor on first use of the
 * type and reachable through Current. The setters are private, so Refresh is the only writer.
 * Refresh sets all four flags to true, and can be called again at any time to reassign them.
 */
namespace Dravoto.SelteNor.Lib
{
    public class NetworkStatus
    {
        /// <summary>
        /// The single instance. It is assigned in the static constructor before Refresh runs, so
        /// Current is not null when Refresh dereferences it.
        /// </summary>
        private static NetworkStatus _theNetworkStatus;
        private bool _isNetworkAvailable;
        private bool _isCellularDataEnabled;
        private bool _isCellularDataRoamingEnabled;
        private bool _isWifiEnabled;
                
        #region Get and Set
        public static NetworkStatus Current 
        { 
            get
            {
                return _theNetworkStatus;
            }
        }

        public bool IsNetworkAvailable
        { 
            get 
            {
                return _isNetworkAvailable;
            } 
            private set
            {
                _isNetworkAvailable = value;
            }
        }

        public bool IsCellularDataEnabled
        { 
            get 
            {
                return _isCellularDataEnabled;
            } 
            private set
            {
                _isCellularDataEnabled = value;
            }
        }

        public bool IsCellularDataRoamingEnabled
        { 
            get 
            {
                return _isCellularDataRoamingEnabled;
            } 
            private set
            {
                _isCellularDataRoamingEnabled = value;
            }
        }

        public bool IsWiFiEnabled
        { 
            get 
            {
                return _isWifiEnabled;
            } 
            private set
            {
                _isWifiEnabled = value;
            }
        }
        #endregion

        /// <summary>
        /// Private, so Current stays the only instance.
        /// </summary>
        private NetworkStatus() 
        {
        }

        static NetworkStatus() 
        {
            _theNetworkStatus = new NetworkStatus();
            // Refresh writes through Current, so it must come after the assignment above.
            Refresh();
        }

        public static void Refresh()
        {
			Current.IsNetworkAvailable = true;
			Current.IsCellularDataEnabled = true;
			Current.IsCellularDataRoamingEnabled = true;
			Current.IsWiFiEnabled = true;
        }
    }
}
