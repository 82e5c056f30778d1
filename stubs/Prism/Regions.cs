// Stand-in for Prism.Wpf's regions (Prism.Regions): a ContentControl named with RegionManager.RegionName
// becomes a region of the region manager set on its window; RequestNavigate shows the view registered
// for navigation under the target name (reusing a view of that name that agrees to be the target),
// wires its view model and calls INavigationAware on the views left and entered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Common
{
    public abstract partial class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;
        public int Count => _entries.Count;
        public IEnumerable<string> Keys => _entries.Select(e => e.Key);
        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));
        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        /// <summary>
        /// A value that cannot be converted to T gives default in this stub, whereas Prism's
        /// GetValue throws InvalidCastException for it.
        /// </summary>
        public T GetValue<T>(string key) => TryGetValue<T>(key, out var v) ? v : default;

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var e in _entries.Where(e => e.Key == key))
            {
                if (e.Value is T t) { value = t; return true; }
                if (e.Value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
                {
                    value = (T)Convert.ChangeType(e.Value, typeof(T));
                    return true;
                }
            }
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Prism.Mvvm
{
    /// <summary>View type to view model type, filled by RegisterForNavigation and RegisterDialog.</summary>
    public static partial class ViewModelLocationProvider
    {
        private static readonly Dictionary<Type, Type> _map = new Dictionary<Type, Type>();

        public static void Register(Type viewType, Type viewModelType)
        {
            lock (_map) _map[viewType] = viewModelType;
        }

        public static Type GetViewModelType(Type viewType)
        {
            lock (_map) return _map.TryGetValue(viewType, out var t) ? t : null;
        }

        /// <summary>
        /// The registered view model type, else by convention: "X.Views.FooView" -> "X.ViewModels.FooViewModel"
        /// in the view's assembly.
        /// </summary>
        public static Type FindViewModelType(Type viewType) => GetViewModelType(viewType) ?? viewType.Assembly.GetType(
            viewType.FullName.Replace(".Views.", ".ViewModels.") + (viewType.Name.EndsWith("View") ? "Model" : "ViewModel"));

        /// <summary>Gives a view without a DataContext its view model from the container.</summary>
        public static void AutowireViewModel(object view, IContainerProvider container)
        {
            // A view that already has a DataContext keeps it even when AutoWireViewModel is set to
            // True, whereas Prism's attached property assigns the view model whether or not one is
            // set.
            if (view is FrameworkElement fe && fe.DataContext == null && FindViewModelType(view.GetType()) is Type vm)
                fe.DataContext = container.Resolve(vm);
        }
    }

    /// <summary>prism:ViewModelLocator.AutoWireViewModel="True" sets the view's DataContext from the container.</summary>
    public static partial class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, (d, e) =>
            {
                if (e.NewValue is true && !System.ComponentModel.DesignerProperties.GetIsInDesignMode(d))
                    ViewModelLocationProvider.AutowireViewModel(d, ContainerLocator.Container);
            }));

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);
        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);
    }
}

namespace Prism.Regions
{
    public partial class NavigationParameters : ParametersBase
    {
    }

    public partial class NavigationContext
    {
        public NavigationContext(IRegion region, Uri uri, NavigationParameters parameters)
        {
            Region = region;
            Uri = uri;
            Parameters = parameters ?? new NavigationParameters();
        }

        public IRegion Region { get; }
        public Uri Uri { get; }
        public NavigationParameters Parameters { get; }
    }

    public partial class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result) { Context = context; Result = result; }
        public NavigationResult(NavigationContext context, Exception error) { Context = context; Error = error; Result = false; }
        public NavigationContext Context { get; }
        public bool? Result { get; }
        public Exception Error { get; }
    }

    public partial interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedTo(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public partial interface IRegion
    {
        string Name { get; }
        IEnumerable<object> Views { get; }
        IEnumerable<object> ActiveViews { get; }
        void RequestNavigate(string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public partial interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }
        bool ContainsRegionWithName(string regionName);
        void Add(IRegion region);
    }

    public partial interface IRegionManager
    {
        IRegionCollection Regions { get; }
        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public static partial class RegionNavigationExtensions
    {
        public static void RequestNavigate(this IRegion region, string target) => region.RequestNavigate(target, null, null);
        public static void RequestNavigate(this IRegion region, string target, Action<NavigationResult> callback) => region.RequestNavigate(target, callback, null);
        public static void RequestNavigate(this IRegion region, string target, NavigationParameters parameters) => region.RequestNavigate(target, null, parameters);
        public static void RequestNavigate(this IRegionManager manager, string regionName, string source) => manager.RequestNavigate(regionName, source, null, null);
        public static void RequestNavigate(this IRegionManager manager, string regionName, string source, Action<NavigationResult> callback) => manager.RequestNavigate(regionName, source, callback, null);
        public static void RequestNavigate(this IRegionManager manager, string regionName, string source, NavigationParameters parameters) => manager.RequestNavigate(regionName, source, null, parameters);
    }

    /// <summary>Names registered for navigation and the view types they create.</summary>
    public static partial class RegionNavigationRegistry
    {
        private static readonly Dictionary<string, Type> _views = new Dictionary<string, Type>();

        public static void Register(string name, Type viewType)
        {
            lock (_views) _views[name] = viewType;
        }

        public static Type Find(string name)
        {
            lock (_views) return _views.TryGetValue(name, out var t) ? t : null;
        }
    }

    /// <summary>A region over a ContentControl: the view shown in it is its one active view.</summary>
    public partial class Region : IRegion
    {
        private readonly List<object> _views = new List<object>();
        private readonly IContainerProvider _container;

        public Region(string name, ContentControl host, IContainerProvider container)
        {
            Name = name;
            Host = host;
            _container = container;
        }

        public string Name { get; }
        public ContentControl Host { get; }
        public IEnumerable<object> Views => _views.ToList();
        public IEnumerable<object> ActiveViews => Host.Content == null ? Enumerable.Empty<object>() : new[] { Host.Content };

        private static IEnumerable<INavigationAware> Aware(object view) =>
            new[] { view, (view as FrameworkElement)?.DataContext }.OfType<INavigationAware>().Distinct();

        public void RequestNavigate(string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            // The whole target is the lookup name here, so a query part such as ?id=1 stays in the
            // name and is not split off into the parameters as Prism does.
            var context = new NavigationContext(this, new Uri(target, UriKind.RelativeOrAbsolute), navigationParameters);
            try
            {
                // Existing views match only by type name here; Prism also reuses a view of the
                // type registered under the target name, so in this stub a view registered under
                // another name is created anew on each navigation.
                var view = _views.FirstOrDefault(v => v.GetType().Name == target && Aware(v).All(a => a.IsNavigationTarget(context)));
                if (view == null)
                {
                    var type = RegionNavigationRegistry.Find(target)
                        ?? throw new InvalidOperationException($"No view is registered for navigation under '{target}'.");
                    view = _container.Resolve(type);
                    ViewModelLocationProvider.AutowireViewModel(view, _container);
                    // Views are never removed from the region here, whereas Prism drops a
                    // deactivated view whose IRegionMemberLifetime.KeepAlive is false.
                    _views.Add(view);
                }
                // Active views are not asked to confirm leaving; Prism first calls
                // ConfirmNavigationRequest on views and view models implementing
                // IConfirmNavigationRequest and stops navigation if they refuse.
                foreach (var old in ActiveViews.Where(v => v != view).SelectMany(Aware)) old.OnNavigatedFrom(context);
                Host.Content = view;
                foreach (var a in Aware(view)) a.OnNavigatedTo(context);
                navigationCallback?.Invoke(new NavigationResult(context, true));
            }
            catch (Exception ex)
            {
                // Without a callback the error is rethrown here, whereas Prism's overloads without
                // a callback pass an empty one, so such failures go unreported there.
                if (navigationCallback == null) throw;
                navigationCallback(new NavigationResult(context, ex));
            }
        }
    }

    public partial class RegionCollection : IRegionCollection
    {
        private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();

        public IRegion this[string regionName] => _regions.TryGetValue(regionName, out var r) ? r
            : throw new KeyNotFoundException($"The region manager does not contain the {regionName} region.");
        public bool ContainsRegionWithName(string regionName) => _regions.ContainsKey(regionName);
        /// <summary>
        /// A second region of the same name replaces the first in this stub, whereas Prism's
        /// RegionCollection.Add throws ArgumentException.
        /// </summary>
        public void Add(IRegion region) => _regions[region.Name] = region;
        public IEnumerator<IRegion> GetEnumerator() => _regions.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class RegionManager : IRegionManager
    {
        private readonly IContainerExtension _container;
        private static readonly List<WeakReference> _pending = new List<WeakReference>();

        public RegionManager(IContainerExtension container) => _container = container;

        public IRegionCollection Regions { get; } = new RegionCollection();

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            if (Regions.ContainsRegionWithName(regionName))
                Regions[regionName].RequestNavigate(source, navigationCallback, navigationParameters);
            else
                navigationCallback?.Invoke(new NavigationResult(new NavigationContext(null, new Uri(source, UriKind.RelativeOrAbsolute), navigationParameters),
                    new KeyNotFoundException($"The region manager does not contain the {regionName} region.")));
        }

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);
        public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

        /// <summary>Inherited down the element tree, so a region finds the manager set on its window.</summary>
        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, (d, e) => UpdateRegions()));

        public static void SetRegionManager(DependencyObject target, IRegionManager value) => target.SetValue(RegionManagerProperty, value);
        public static IRegionManager GetRegionManager(DependencyObject target) => (IRegionManager)target.GetValue(RegionManagerProperty);

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            lock (_pending) _pending.Add(new WeakReference(d));
            if (d is FrameworkElement fe) fe.Loaded += (s, a) => UpdateRegions();
            UpdateRegions();
        }

        /// <summary>Creates the regions whose host can now reach a region manager.</summary>
        public static void UpdateRegions()
        {
            List<ContentControl> hosts;
            lock (_pending)
            {
                // Only ContentControl hosts become regions here; Prism's default adapters also
                // make regions of Selector and ItemsControl hosts.
                hosts = _pending.Select(w => w.Target).OfType<ContentControl>()
                    .Where(h => GetRegionManager(h) is RegionManager).ToList();
                _pending.RemoveAll(w => w.Target == null || hosts.Contains(w.Target));
            }
            foreach (var host in hosts)
            {
                var manager = (RegionManager)GetRegionManager(host);
                manager.Regions.Add(new Region(GetRegionName(host), host, manager._container));
            }
        }
    }
}

namespace Prism.Ioc
{
    using Prism.Regions;

    public static partial class RegionRegistryExtensions
    {
        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) =>
            RegisterForNavigation(registry, typeof(TView), null, name);

        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null) =>
            RegisterForNavigation(registry, typeof(TView), typeof(TViewModel), name);

        private static void RegisterForNavigation(IContainerRegistry registry, Type view, Type viewModel, string name)
        {
            registry.Register(view, view);
            if (viewModel != null) ViewModelLocationProvider.Register(view, viewModel);
            RegionNavigationRegistry.Register(name ?? view.Name, view);
        }
    }
}
