using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Galdevio.Mobile.GTO.Data.Models
{
    /// <summary>
    /// Base of the app's models, cores and view models: raises PropertyChanged when a property takes a new value.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Equal values by the default comparer change nothing, raise no event and return false.
        /// The property name comes from the calling setter.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
