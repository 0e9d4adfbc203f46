// Stand-in for the WPF part of Caliburn.Micro: the attached properties that the views use.
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    /// <summary>
    /// View.Model shows a child screen's view in a ContentControl.
    /// </summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View),
            new PropertyMetadata(null, (d, e) => ((ContentControl)d).Content = e.NewValue == null ? null : ViewLocator.LocateForModel(e.NewValue)));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);
    }

    /// <summary>
    /// Message.Attach names a method of the button's DataContext that a click calls, with the
    /// defaults of its optional parameters; an async method is awaited.
    /// </summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message),
            new PropertyMetadata(null, (d, e) => { if (e.OldValue == null) ((ButtonBase)d).Click += OnClick; }));

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        private static async void OnClick(object sender, RoutedEventArgs e)
        {
            var target = ((FrameworkElement)sender).DataContext;
            var name = GetAttach((DependencyObject)sender);
            var method = target?.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().All(p => p.IsOptional));
            if (method?.Invoke(target, method.GetParameters().Select(p => p.DefaultValue).ToArray()) is Task task)
                await task;
        }
    }
}
