// Stand-in for the WPF part of Caliburn.Micro: runs Caliburn.Micro's UI-thread work on the WPF
// dispatcher and closes a screen's window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public class XamlPlatformProvider : DefaultPlatformProvider
    {
        private readonly Dispatcher _dispatcher = Application.Current.Dispatcher;

        public override bool PropertyChangeNotificationsOnUIThread => true;

        public override void BeginOnUIThread(Action action) => _dispatcher.BeginInvoke(action);

        public override void OnUIThread(Action action)
        {
            if (_dispatcher.CheckAccess())
                action();
            else
                _dispatcher.Invoke(action);
        }

        public override Task OnUIThreadAsync(Func<Task> action)
            => _dispatcher.CheckAccess() ? action() : _dispatcher.InvokeAsync(action).Task.Unwrap();

        /// <summary>
        /// A screen's TryCloseAsync closes the window it was shown in.
        /// </summary>
        public override Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return cancellationToken =>
            {
                var window = views.OfType<DependencyObject>().Select(view => view as Window ?? Window.GetWindow(view)).FirstOrDefault(w => w != null);
                window?.Close();
                return Task.CompletedTask;
            };
        }
    }
}
