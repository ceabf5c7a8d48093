/*
 * Base for view models that raise INotifyPropertyChanged events. SetValue stores a new value and
 * raises PropertyChanged only when the value differs by default equality, using the calling
 * property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DalriNia.ViewModels
{
    public class BaseViewModel: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetValue<T>(ref T backingField, T value, [CallerMemberName] string propertyName = null)
        {
            // Setting "abc" over "abc" returns here, so no event fires and no control is
            // rewritten.
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(backingField, value))
                return;
            backingField = value;
            this.OnPropertyChanged(propertyName);
        }
    }
}
