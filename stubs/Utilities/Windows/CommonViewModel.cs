// Stand-in for the maker's Utilities library: a view model that knows its window and the UI thread.
using System.Windows;
using System.Windows.Threading;

namespace Utilities.Windows {
    public class CommonViewModel : NotifyPropertyChanged {
        private Window view;

        /// <summary>
        /// The UI thread's dispatcher, for work that comes from other threads
        /// </summary>
        public Dispatcher Dispatcher { get; } = Dispatcher.CurrentDispatcher;

        public Window View {
            get => view;
            set {
                view = value;
                view.Closed += (sender, e) => OnWindowClosed();
            }
        }

        protected virtual void OnWindowClosed() {
        }
    }
}
