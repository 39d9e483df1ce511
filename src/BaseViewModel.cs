using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PublishingManager5
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for the member that calls it.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
