// Stand-in for the WPF part of Caliburn.Micro (only Caliburn.Micro.Core is served): windows for
// view models.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
            => CreateWindow(rootModel, settings).Show();

        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
            => CreateWindow(rootModel, settings).ShowDialog();

        /// <summary>
        /// Each settings entry is set on the window property of that name. The model is activated
        /// now and deactivated with close when the window closes.
        /// </summary>
        private static Window CreateWindow(object rootModel, IDictionary<string, object> settings)
        {
            var window = new Window { Content = ViewLocator.LocateForModel(rootModel), DataContext = rootModel };
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)));
            foreach (var setting in settings ?? new Dictionary<string, object>())
            {
                var property = typeof(Window).GetProperty(setting.Key);
                property.SetValue(window, property.PropertyType.IsInstanceOfType(setting.Value) ? setting.Value : Convert.ChangeType(setting.Value, property.PropertyType));
            }

            // A borderless window has no title bar, so the window itself is the handle to drag.
            if (window.WindowStyle == WindowStyle.None)
                window.MouseLeftButtonDown += (sender, e) => window.DragMove();

            (rootModel as IViewAware)?.AttachView(window);
            (rootModel as IActivate)?.ActivateAsync();
            if (rootModel is IDeactivate deactivate)
                window.Closed += (sender, e) => deactivate.DeactivateAsync(true);
            return window;
        }
    }

    /// <summary>
    /// Finds a model's view by the naming convention: SoldaFen.ViewModels.XViewModel is shown by
    /// SoldaFen.Views.XView in the model's assembly.
    /// </summary>
    public static class ViewLocator
    {
        public static UIElement LocateForModel(object model)
        {
            var viewTypeName = model.GetType().FullName.Replace("ViewModel", "View");
            var viewType = model.GetType().Assembly.GetType(viewTypeName);
            if (viewType == null)
                return new TextBlock { Text = "Cannot find view " + viewTypeName };

            var view = (FrameworkElement)Activator.CreateInstance(viewType);
            // Views without code-behind get their XAML loaded here; it loads only once.
            (view as IComponentConnector)?.InitializeComponent();
            view.DataContext = model;
            return view;
        }
    }
}
