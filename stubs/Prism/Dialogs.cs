// Stand-in for Prism.Wpf's dialog service (Prism.Services.Dialogs): ShowDialog resolves the view
// registered under the dialog's name, wires its IDialogAware view model, hosts it in a window that
// shares the view model and binds its title to Title, and hands the result the view model closed
// with to the caller's callback.
using System;
using System.Windows;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        None = 0, OK = 1, Cancel = 2, Abort = 3, Retry = 4, Ignore = 5, Yes = 6, No = 7
    }

    public partial interface IDialogParameters
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    public partial class DialogParameters : ParametersBase, IDialogParameters
    {
    }

    public partial interface IDialogResult
    {
        IDialogParameters Parameters { get; }
        ButtonResult Result { get; }
    }

    public partial class DialogResult : IDialogResult
    {
        public DialogResult() { }
        public DialogResult(ButtonResult result) => Result = result;
        public DialogResult(ButtonResult result, IDialogParameters parameters) { Result = result; Parameters = parameters; }
        public IDialogParameters Parameters { get; private set; } = new DialogParameters();
        public ButtonResult Result { get; private set; } = ButtonResult.None;
    }

    public partial interface IDialogAware
    {
        string Title { get; }
        event Action<IDialogResult> RequestClose;
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
    }

    public partial interface IDialogService
    {
        void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback);
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public static partial class IDialogServiceExtensions
    {
        public static void Show(this IDialogService service, string name) => service.Show(name, null, null);
        public static void Show(this IDialogService service, string name, Action<IDialogResult> callback) => service.Show(name, null, callback);
        public static void ShowDialog(this IDialogService service, string name) => service.ShowDialog(name, null, null);
        public static void ShowDialog(this IDialogService service, string name, Action<IDialogResult> callback) => service.ShowDialog(name, null, callback);
    }

    public partial class DialogService : IDialogService
    {
        private readonly IContainerExtension _container;

        public DialogService(IContainerExtension container) => _container = container;

        public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback) => Open(name, parameters, callback, false);
        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback) => Open(name, parameters, callback, true);

        private void Open(string name, IDialogParameters parameters, Action<IDialogResult> callback, bool modal)
        {
            var type = RegionNavigationRegistry.Find(name) ?? throw new InvalidOperationException($"No dialog is registered under '{name}'.");
            var view = (FrameworkElement)_container.Resolve(type);
            ViewModelLocationProvider.AutowireViewModel(view, _container);
            // A view model without IDialogAware gives InvalidOperationException in this stub,
            // whereas Prism throws NullReferenceException for it.
            var aware = view.DataContext as IDialogAware
                ?? throw new InvalidOperationException($"The view model of dialog '{name}' must implement IDialogAware.");
            var owner = Application.Current?.MainWindow;
            // A plain Window with fixed settings hosts the dialog here, whereas Prism resolves an
            // IDialogWindow from the container and takes its style and startup location from the
            // view's Dialog attached properties.
            var window = new Window
            {
                Content = view,
                DataContext = aware,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = owner != null && owner.IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                Owner = owner != null && owner.IsVisible ? owner : null,
            };
            IDialogResult result = null;
            Action<IDialogResult> requestClose = r =>
            {
                // The result is stored only if CanCloseDialog agrees, whereas Prism stores it
                // before calling Close and leaves the check to the Closing handler, so here
                // CanCloseDialog runs twice on each requested close.
                if (!aware.CanCloseDialog()) return;
                result = r;
                window.Close();
            };
            aware.RequestClose += requestClose;
            window.Closing += (s, e) => e.Cancel = !aware.CanCloseDialog();
            window.Closed += (s, e) =>
            {
                aware.RequestClose -= requestClose;
                aware.OnDialogClosed();
                window.Content = null;
                callback?.Invoke(result ?? new DialogResult());
            };
            aware.OnDialogOpened(parameters ?? new DialogParameters());
            window.SetBinding(Window.TitleProperty, nameof(IDialogAware.Title));
            if (modal) window.ShowDialog();
            else window.Show();
        }
    }
}

namespace Prism.Ioc
{
    using Prism.Regions;

    public static partial class DialogRegistryExtensions
    {
        public static void RegisterDialog<TView>(this IContainerRegistry registry, string name = null) =>
            RegisterDialog(registry, typeof(TView), null, name);

        public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry registry, string name = null) where TViewModel : Services.Dialogs.IDialogAware =>
            RegisterDialog(registry, typeof(TView), typeof(TViewModel), name);

        private static void RegisterDialog(IContainerRegistry registry, Type view, Type viewModel, string name)
        {
            registry.Register(view, view);
            if (viewModel != null) ViewModelLocationProvider.Register(view, viewModel);
            RegionNavigationRegistry.Register(name ?? view.Name, view);
        }
    }
}
