using System.ComponentModel;

namespace AgentManager.BLL.ViewModels
{
    /// <summary>
    /// Base of the bindable view models: raises PropertyChanged for the named property.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
