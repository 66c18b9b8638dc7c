using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RennoTo.Helpers
{
    /// <summary>
    /// Change notification base of the bound objects. While update is false (a list being read
    /// from disk) values are set without raising PropertyChanged.
    /// </summary>
    public class BaseViewModelNotify : INotifyPropertyChanged
    {
        public static bool update = true;

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            if (update)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
