/*
 * Holds the view model shown in the main content area and the commands that switch it.
 * Constructing CoreViewModel creates every child view model and stores them, and itself, in static
 * members, so WatchingServers and other code can reach them without a reference. When
 * MainWindow.IsMonika is true, the start view is HomeViewModel and every switch command does
 * nothing; otherwise the start view is ServerViewModel.
 */
using CallAdmin.Core;
using CallAdmin.MVVM.View;

namespace CallAdmin.MVVM.ViewModel
{
    /// <summary>
    /// Core View model class (Main) -> where all the View Models are handled
    /// </summary>
    internal class CoreViewModel : ObservableObject
    {
        private static CoreViewModel INSTANCE;
        
        public RelayCommand HomeViewCommand { get; set; }
        public RelayCommand ServerViewCommand { get; set; }
        public RelayCommand AdminViewCommand { get; set; }
        public RelayCommand ChatViewCommand { get; set; }
        public RelayCommand RconViewCommand { get; set; }

        public static HomeViewModel HomeViewModel { get; set; }
        public static Server.ServerViewModel ServerViewModel { get; set; }
        public static Admin.AdminViewModel AdminViewModel { get; set; }
        public static Game.GameViewModel GameViewModel { get; set; }
        public static Rcon.RconViewModel RconViewModel { get; set; }
        
        public RelayCommand UCViewModelCommand { get; set; }
        public static Manager.UCViewModel UCViewModel { get; set; }

        private object _currentView;

        /// <summary>
        /// Raises PropertyChanged on every set, even for the same value, so bindings to CurrentView
        /// pick up the new model.
        /// </summary>
        public object CurrentView
        {
            get { return _currentView; }

            set
            {
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        /// <summary>
        /// Each construction overwrites the static view model properties and INSTANCE, so a second
        /// CoreViewModel replaces them for all readers.
        /// </summary>
        public CoreViewModel()
        {
            INSTANCE = this;
            HomeViewModel = new HomeViewModel();
            ServerViewModel = new Server.ServerViewModel();
            AdminViewModel = new Admin.AdminViewModel();
            GameViewModel = new Game.GameViewModel();
            RconViewModel = new Rcon.RconViewModel();
            UCViewModel = new Manager.UCViewModel();

            if (MainWindow.IsMonika)
            {
                CurrentView = HomeViewModel;
            }
            else
            {
                CurrentView = ServerViewModel;
            }

            HomeViewCommand = new RelayCommand(o =>
            {
                if (MainWindow.IsMonika) return;
                CurrentView = HomeViewModel;
            });
            ServerViewCommand = new RelayCommand(o =>
            {
                if (MainWindow.IsMonika) return;
                CurrentView = ServerViewModel;
            });

            AdminViewCommand = new RelayCommand(o =>
            {
                if (MainWindow.IsMonika) return;
                CurrentView = AdminViewModel;
            });

            // Shows GameViewModel; the command and view model names do not pair one to one.
            ChatViewCommand = new RelayCommand(o =>
            {
                if (MainWindow.IsMonika) return;
                CurrentView = GameViewModel;
            });

            RconViewCommand = new RelayCommand(o =>
            {
                if (MainWindow.IsMonika) return;
                CurrentView = RconViewModel;
            });

            UCViewModelCommand = new RelayCommand(o =>
            {
                if (MainWindow.IsMonika) return;
                CurrentView = UCViewModel;
            });
        }

        /// <summary>
        /// True only when the main window is active and the server view model is the current view.
        /// It reads INSTANCE, so a CoreViewModel must have been constructed first.
        /// </summary>
        public static bool WatchingServers()
        {
            return System.Windows.Application.Current.MainWindow.IsActive && INSTANCE.CurrentView == ServerViewModel;
        }
    }
 
    /// <summary>
    /// Has no members; it is only the value CurrentView takes from HomeViewCommand, or at start
    /// when MainWindow.IsMonika is true.
    /// </summary>
    internal class HomeViewModel
    {
        public HomeViewModel()
        {
        }
    }
}
