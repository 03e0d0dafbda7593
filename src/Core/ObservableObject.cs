using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CallAdmin.Core {
    /// <summary>
    /// Base of the view models. Overrides of OnPropertyChanged end with InvokeChanged, which raises
    /// PropertyChanged.
    /// </summary>
    internal class ObservableObject : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string name = null) {
            InvokeChanged(name);
        }

        protected void InvokeChanged(string name) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
