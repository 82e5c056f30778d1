// Stand-in for Prism.DryIoc's PrismApplication: on start-up it creates the container with the rules
// the application gives, registers Prism's own services and the application's types, creates the
// shell, gives it its view model, attaches the region manager to it, then calls OnInitialized, which shows the shell.
using System.Windows;
using System.Windows.Markup;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.DryIoc")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Services.Dialogs")]
[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]

namespace Prism.DryIoc
{
    public abstract partial class PrismApplication : Application
    {
        private IContainerExtension _containerExtension;

        public IContainerProvider Container => _containerExtension;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ContainerLocator.SetContainerExtension(CreateContainerExtension);
            _containerExtension = ContainerLocator.Current;
            var registry = (IContainerRegistry)_containerExtension;
            RegisterRequiredTypes(registry);
            RegisterTypes(registry);
            var shell = CreateShell();
            if (shell != null)
            {
                ViewModelLocationProvider.AutowireViewModel(shell, _containerExtension);
                RegionManager.SetRegionManager(shell, _containerExtension.Resolve<IRegionManager>());
                RegionManager.UpdateRegions();
                MainWindow = shell;
            }
            OnInitialized();
        }

        protected virtual IContainerExtension CreateContainerExtension() => new DryIocContainerExtension(CreateContainerRules());

        /// <summary>
        /// Prism returns DryIocContainerExtension.DefaultRules, which already pick the last
        /// registration, track disposable transients and allow Func/Lazy without registration,
        /// while Rules.Default here turns none of these on.
        /// </summary>
        protected virtual global::DryIoc.Rules CreateContainerRules() => global::DryIoc.Rules.Default;

        /// <summary>
        /// Only these three are registered, whereas Prism also registers region navigation and
        /// module services, among others.
        /// </summary>
        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IRegionManager, RegionManager>();
            containerRegistry.RegisterSingleton<IDialogService, DialogService>();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected virtual void OnInitialized() => MainWindow?.Show();
    }
}
