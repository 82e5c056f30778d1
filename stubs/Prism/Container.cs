// Stand-in for Prism.DryIoc and the parts of DryIoc that the app's container rules use: a container
// that builds types by their public constructors and follows the Rules the application sets
// (dynamic registration of concrete types, constructor with resolvable arguments, Func/Lazy
// without registration, tracking of disposable transients, last registration wins).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Prism.Ioc;

namespace DryIoc
{
    public partial interface IReuse { }

    public static partial class Reuse
    {
        private sealed class Kind : IReuse { }
        public static readonly IReuse Transient = new Kind(), Singleton = new Kind();
    }

    public sealed partial class FactoryMethod
    {
        public static readonly FactoryMethod ConstructorWithResolvableArguments = new FactoryMethod();
    }

    public sealed partial class Made
    {
        public FactoryMethod FactoryMethod { get; private set; }
        public static Made Of(FactoryMethod factoryMethod) => new Made { FactoryMethod = factoryMethod };
    }

    /// <summary>One registration: an implementation type, an instance or a factory, with its reuse.</summary>
    public sealed partial class Factory
    {
        public Type ImplementationType;
        public Func<IContainerProvider, object> Create;
        public IReuse Reuse = DryIoc.Reuse.Transient;
        internal object Instance;
        internal bool Created;
    }

    public delegate Factory FactorySelectorRule(Type serviceType, Factory[] factories);

    public sealed partial class ContainerException : Exception
    {
        public ContainerException(string message) : base(message) { }
    }

    public sealed partial class Rules
    {
        public static readonly Rules Default = new Rules();
        public IReuse ConcreteTypeDynamicReuse { get; private set; }
        public Made Made { get; private set; }
        public bool FuncAndLazyWithoutRegistration { get; private set; }
        public bool TrackingDisposableTransients { get; private set; }
        public FactorySelectorRule FactorySelector { get; private set; }

        private Rules Change(Action<Rules> change)
        {
            var r = (Rules)MemberwiseClone();
            change(r);
            return r;
        }

        /// <summary>
        /// The condition argument is ignored, so every concrete class qualifies, whereas DryIoc
        /// registers dynamically only the types the condition accepts.
        /// </summary>
        public Rules WithConcreteTypeDynamicRegistrations(Func<Type, object, bool> condition = null, IReuse reuse = null) =>
            Change(r => r.ConcreteTypeDynamicReuse = reuse ?? DryIoc.Reuse.Transient);
        public Rules With(Made made) => Change(r => r.Made = made);
        public Rules WithFuncAndLazyWithoutRegistration() => Change(r => r.FuncAndLazyWithoutRegistration = true);
        public Rules WithTrackingDisposableTransients() => Change(r => r.TrackingDisposableTransients = true);
        public Rules WithFactorySelector(FactorySelectorRule rule) => Change(r => r.FactorySelector = rule);
        public static FactorySelectorRule SelectLastRegisteredFactory() => (type, factories) => factories.Last();
    }
}

namespace Prism.Ioc
{
    public partial interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry Register(Type type, Func<IContainerProvider, object> factory);
        IContainerRegistry RegisterSingleton(Type type, Func<IContainerProvider, object> factory);
        IContainerRegistry RegisterInstance(Type type, object instance);
        bool IsRegistered(Type type);
    }

    public static partial class IContainerRegistryExtensions
    {
        public static IContainerRegistry Register<T>(this IContainerRegistry r) => r.Register(typeof(T), typeof(T));
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom => r.Register(typeof(TFrom), typeof(TTo));
        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry r) => r.RegisterSingleton(typeof(T), typeof(T));
        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom => r.RegisterSingleton(typeof(TFrom), typeof(TTo));
        public static IContainerRegistry Register<T>(this IContainerRegistry r, Func<IContainerProvider, object> factory) => r.Register(typeof(T), factory);
        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry r, Func<IContainerProvider, object> factory) => r.RegisterSingleton(typeof(T), factory);
        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry r, T instance) => r.RegisterInstance(typeof(T), instance);
    }
}

namespace Prism.DryIoc
{
    using global::DryIoc;

    public partial class DryIocContainerExtension : IContainerExtension, IContainerRegistry, IDisposable
    {
        private readonly Dictionary<Type, List<Factory>> _registrations = new Dictionary<Type, List<Factory>>();
        private readonly Dictionary<Type, Factory> _dynamic = new Dictionary<Type, Factory>();
        private readonly List<IDisposable> _tracked = new List<IDisposable>();
        private readonly object _sync = new object();

        public Rules Rules { get; }

        public DryIocContainerExtension(Rules rules = null)
        {
            Rules = rules ?? Rules.Default;
            RegisterInstance(typeof(IContainerExtension), this);
            RegisterInstance(typeof(IContainerProvider), this);
            RegisterInstance(typeof(IContainerRegistry), this);
        }

        private IContainerRegistry Add(Type service, Factory f)
        {
            lock (_sync)
            {
                if (!_registrations.TryGetValue(service, out var list)) _registrations[service] = list = new List<Factory>();
                list.Add(f);
            }
            return this;
        }

        public IContainerRegistry Register(Type from, Type to) => Add(from, new Factory { ImplementationType = to });
        public IContainerRegistry RegisterSingleton(Type from, Type to) => Add(from, new Factory { ImplementationType = to, Reuse = Reuse.Singleton });
        public IContainerRegistry Register(Type type, Func<IContainerProvider, object> factory) => Add(type, new Factory { Create = factory });
        public IContainerRegistry RegisterSingleton(Type type, Func<IContainerProvider, object> factory) => Add(type, new Factory { Create = factory, Reuse = Reuse.Singleton });
        public IContainerRegistry RegisterInstance(Type type, object instance) => Add(type, new Factory { Instance = instance, Created = true, Reuse = Reuse.Singleton });

        public bool IsRegistered(Type type)
        {
            lock (_sync) return _registrations.ContainsKey(type);
        }

        /// <summary>
        /// Failures surface as DryIoc's ContainerException, whereas Prism's own extension wraps
        /// resolution errors in its ContainerResolutionException.
        /// </summary>
        public object Resolve(Type type) => Resolve(type, new Stack<Type>());

        private Factory Select(Type type)
        {
            Factory[] factories;
            lock (_sync)
            {
                if (!_registrations.TryGetValue(type, out var list))
                {
                    if (Rules.ConcreteTypeDynamicReuse == null || !IsConcrete(type)) return null;
                    if (!_dynamic.TryGetValue(type, out var d))
                        _dynamic[type] = d = new Factory { ImplementationType = type, Reuse = Rules.ConcreteTypeDynamicReuse };
                    return d;
                }
                factories = list.ToArray();
            }
            if (factories.Length == 1) return factories[0];
            if (Rules.FactorySelector == null)
                throw new ContainerException($"Expecting a single default registration of {type} but found {factories.Length}.");
            return Rules.FactorySelector(type, factories);
        }

        private static bool IsConcrete(Type t) =>
            t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t);

        private object Resolve(Type type, Stack<Type> path)
        {
            // Func<T> and Lazy<T> are built only under this rule. DryIoc supplies them as wrappers
            // of registered services anyway, and there the rule only drops the need for the
            // wrapped service to be registered.
            if (Rules.FuncAndLazyWithoutRegistration && type.IsGenericType && !IsRegistered(type))
            {
                var def = type.GetGenericTypeDefinition();
                var arg = type.GetGenericArguments()[0];
                if (def == typeof(Func<>) || def == typeof(Lazy<>))
                    return typeof(DryIocContainerExtension).GetMethod(def == typeof(Func<>) ? nameof(MakeFunc) : nameof(MakeLazy), BindingFlags.NonPublic | BindingFlags.Instance)
                        .MakeGenericMethod(arg).Invoke(this, null);
            }
            var f = Select(type) ?? throw new ContainerException($"Unable to resolve {type}: it is not registered.");
            if (f.Reuse == Reuse.Singleton)
            {
                lock (f)
                {
                    if (!f.Created) { f.Instance = Create(f, path); f.Created = true; }
                    return f.Instance;
                }
            }
            var obj = Create(f, path);
            if (Rules.TrackingDisposableTransients && obj is IDisposable d)
                lock (_sync) _tracked.Add(d);
            return obj;
        }

        private Func<T> MakeFunc<T>() => () => (T)Resolve(typeof(T));
        private Lazy<T> MakeLazy<T>() => new Lazy<T>(() => (T)Resolve(typeof(T)));

        private object Create(Factory f, Stack<Type> path)
        {
            if (f.Create != null) return f.Create(this);
            var type = f.ImplementationType;
            if (path.Contains(type)) throw new ContainerException($"Recursive dependency detected when resolving {type}.");
            path.Push(type);
            try
            {
                var ctor = PickConstructor(type);
                var args = ctor.GetParameters().Select(p =>
                    p.HasDefaultValue && !CanResolve(p.ParameterType, new HashSet<Type>()) ? p.DefaultValue : Resolve(p.ParameterType, path)).ToArray();
                return ctor.Invoke(args);
            }
            finally { path.Pop(); }
        }

        private ConstructorInfo PickConstructor(Type type)
        {
            var ctors = type.GetConstructors();
            if (ctors.Length == 0) throw new ContainerException($"Unable to resolve {type}: it has no public constructor.");
            if (Rules.Made?.FactoryMethod != FactoryMethod.ConstructorWithResolvableArguments)
            {
                if (ctors.Length > 1) throw new ContainerException($"Unable to select a single constructor of {type} from {ctors.Length}.");
                return ctors[0];
            }
            return ctors.OrderByDescending(c => c.GetParameters().Length)
                       .FirstOrDefault(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, new HashSet<Type> { type })))
                   ?? throw new ContainerException($"Unable to resolve {type}: no constructor has resolvable arguments.");
        }

        private bool CanResolve(Type type, HashSet<Type> seen)
        {
            if (IsRegistered(type)) return true;
            if (Rules.FuncAndLazyWithoutRegistration && type.IsGenericType &&
                (type.GetGenericTypeDefinition() == typeof(Func<>) || type.GetGenericTypeDefinition() == typeof(Lazy<>))) return true;
            if (Rules.ConcreteTypeDynamicReuse == null || !IsConcrete(type) || seen.Contains(type)) return false;
            var ctors = type.GetConstructors();
            if (Rules.Made?.FactoryMethod != FactoryMethod.ConstructorWithResolvableArguments && ctors.Length != 1) return false;
            var inner = new HashSet<Type>(seen) { type };
            return ctors.Any(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, inner)));
        }

        public void Dispose()
        {
            List<IDisposable> all;
            lock (_sync)
            {
                // Tracked transients are disposed first and then created singletons in
                // registration order, whereas DryIoc disposes in reverse order of creation.
                all = _tracked.Concat(_registrations.Values.SelectMany(l => l).Concat(_dynamic.Values)
                        .Where(f => f.Created && f.Instance != this).Select(f => f.Instance).OfType<IDisposable>()).ToList();
                _tracked.Clear();
            }
            foreach (var d in all) d.Dispose();
        }
    }
}
