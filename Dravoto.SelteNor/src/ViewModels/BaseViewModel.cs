/*
 * Base for the page view models: it stores bindable values and raises PropertyChanged through
 * SetProperty, which skips the event when nothing changed.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Dravoto.SelteNor.ViewModels
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/xamarin/xamarin-forms/app-fundamentals/mvvm
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private string _busyText = string.Empty;
        private bool _isBusy;
        private bool _isReady;

        private string _title = string.Empty;

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public bool IsReady
        {
            get { return _isReady; }
            set { SetProperty(ref _isReady, value); }
        }

        public string BusyText
        {
            get { return _busyText; }
            set { SetProperty(ref _busyText, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// Compares with the type's default equality comparer and returns false without touching
        /// anything when the values are equal, so setting IsBusy to true twice raises one event. On
        /// a change it stores the value, runs onChanged, and only then raises PropertyChanged, so
        /// handlers see the new value. CallerMemberName supplies the calling property's name, e.g.
        /// "Title" from the Title setter.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            NotifyPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers the null-conditional call does nothing.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
