// Stand-in for Microsoft.Xaml.Behaviors.Wpf: Behavior<T> attached to an element through
// Interaction.Behaviors, as the shortcut recorder (ShortcutCaptureBehavior) is.
using System;
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract partial class Behavior : Freezable
    {
        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// Any object is accepted. The library throws on a second target and, for
        /// Behavior&lt;T&gt;, on a target that is not a T, while here a wrong type fails only when
        /// AssociatedObject is read.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }
        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract partial class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    public partial class BehaviorCollection : FreezableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public static partial class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
            {
                behaviors = new BehaviorCollection();
                ((INotifyCollectionChanged)behaviors).CollectionChanged += (s, e) =>
                {
                    foreach (Behavior b in e.OldItems ?? Array.Empty<Behavior>()) b.Detach();
                    foreach (Behavior b in e.NewItems ?? Array.Empty<Behavior>()) b.Attach(obj);
                };
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
