// Stand-in for Prism.Core's container access (Prism.Ioc): the ContainerLocator that holds the
// application's container and the Resolve calls made through it.
using System;

namespace Prism.Ioc
{
    public partial interface IContainerProvider
    {
        /// <summary>
        /// Only by-type resolution exists in this stub; Prism also resolves by name and with
        /// parameters.
        /// </summary>
        object Resolve(Type type);
    }

    public partial interface IContainerExtension : IContainerProvider
    {
    }

    public static partial class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }

    public static partial class ContainerLocator
    {
        private static Lazy<IContainerExtension> _lazyContainer;
        private static IContainerExtension _current;

        public static IContainerExtension Current => _current ??= _lazyContainer?.Value;

        public static IContainerProvider Container => Current;

        public static void SetContainerExtension(Func<IContainerExtension> factory) =>
            _lazyContainer = new Lazy<IContainerExtension>(factory);

        public static void ResetContainer()
        {
            _current = null;
            _lazyContainer = null;
        }
    }
}
