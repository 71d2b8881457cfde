/*
 * Holds tile layout values shared across the app through a lazily created singleton, exposed as
 * static properties for bindings. A setter stores a value only when it changes, then posts a
 * PropertyChanged notification to the main thread. Subscribers therefore learn of each change
 * asynchronously on the UI thread, even when the value is set from that thread. Span lives in a
 * static field instead of on the instance but notifies through the same instance.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

namespace Dravoto.SelteNor.Pages.PageSettings
{
    public class TilesViewSettings : INotifyPropertyChanged
    {
        public static TilesViewSettings Instance
        {
            get
            {
                // Created on first access through any static property, so the field defaults below
                // apply until a setter changes them.
                if (_instance == null)
                {
                    _instance = new TilesViewSettings();
                }
                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }

        public static double TileSize 
        {
            get { return Instance._tileSize; }
            set
            {
                // Doubles are compared exactly, so setting the same value again raises no
                // notification.
                if (Instance._tileSize != value)
                {
                    Instance._tileSize = value;
                    Instance.NotifyPropertyChanged("TileSize");
                }
            }
        }

        public static double MinimumHeight
        {
            get { return Instance._minimumHeight; }
            set
            {
                if (Instance._minimumHeight != value)
                {
                    Instance._minimumHeight = value;
                    Instance.NotifyPropertyChanged("MinimumHeight");
                }
            }
        }
        public static double MaximumHeight
        { 
            get { return Instance._maximumHeight; }
            set
            {
                if (Instance._maximumHeight != value)
                {
                    Instance._maximumHeight = value;
                    Instance.NotifyPropertyChanged("MaximumHeight");
                }
            }
        }

        public static double Spacing
        {
            get { return Instance._spacing; }
            set
            {
                if (Instance._spacing != value)
                {
                    Instance._spacing = value; 
                    Instance.NotifyPropertyChanged("Spacing");
                }
            }
        }
        public static int Span { 
            get { return _span; }
            set
            {
                if (_span != value)
                {
                    _span = value;
                    Instance.NotifyPropertyChanged("Span");
                }
            }
        }

        double  _tileSize       = 120;
        double  _minimumHeight  = 50;
        double  _maximumHeight  = 270;
        double  _spacing        = 4;

        static TilesViewSettings    _instance = null;
        static int                  _span = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler list is read when the posted action runs, so handlers added after the
            // change but before dispatch still receive the notification.
            Device.BeginInvokeOnMainThread(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            });
        }
    }
}
