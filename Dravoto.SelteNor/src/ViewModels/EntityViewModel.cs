/*
 * Wraps an IEntity and implements both IEntity and INotifyPropertyChanged without deriving from
 * BaseViewModel, so it repeats the same SetProperty and NotifyPropertyChanged pair. Derived view
 * models read and write through InnerEntity.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Runtime.CompilerServices;

using Dravoto.Models.Lib;

namespace Dravoto.SelteNor.ViewModels
{
    public class EntityViewModel : INotifyPropertyChanged, IEntity
    {
        private IEntity _innerEntity;
        protected IEntity InnerEntity
        {
            get { return _innerEntity; }
            set { SetProperty(ref _innerEntity, value); }
        }

        public int Id
        {
            get { return InnerEntity.Id; }
            // Id is read-only in practice: it always comes from the wrapped entity, and any
            // assignment throws NotSupportedException.
            set { throw new NotSupportedException(); }
        }

        public EntityViewModel(IEntity entity)
        {
            // Assigns the field directly, so construction raises no InnerEntity change event.
            _innerEntity = entity;
        }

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
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
