// Stand-in for Microsoft.Xaml.Behaviors.Wpf: Interaction.Triggers with an EventTrigger that runs InvokeCommandAction,
// as the pay screens' XAML uses them to hand Loaded/Closing to their view models.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    public static partial class Interaction
    {
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            if (obj.GetValue(TriggersProperty) is not TriggerCollection triggers)
            {
                triggers = new TriggerCollection();
                ((INotifyCollectionChanged)triggers).CollectionChanged += (s, e) =>
                {
                    // Removed triggers are never detached and keep their handlers, whereas the
                    // library's trigger collection detaches them.
                    foreach (EventTrigger trigger in e.NewItems ?? Array.Empty<EventTrigger>()) trigger.Attach(obj);
                };
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    public partial class TriggerCollection : FreezableCollection<EventTrigger>
    {
        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }

    public partial class TriggerActionCollection : FreezableCollection<InvokeCommandAction>
    {
        /// <summary>
        /// Actions can only be InvokeCommandAction, whereas the library accepts any TriggerAction.
        /// </summary>
        protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
    }

    [ContentProperty("Actions")]
    public partial class EventTrigger : Freezable
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(EventTrigger), null);

        public EventTrigger() => SetValue(ActionsPropertyKey, new TriggerActionCollection());

        /// <summary>
        /// This is a plain property, not a dependency property as in the library, so it cannot be
        /// bound, and it is read only once, when the trigger is added to the collection.
        /// </summary>
        public string EventName { get; set; } = "Loaded";

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsPropertyKey.DependencyProperty);

        internal void Attach(DependencyObject source)
        {
            var info = source.GetType().GetEvent(EventName) ?? throw new ArgumentException($"No event {EventName} on {source.GetType()}");
            var handler = GetType().GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            info.AddEventHandler(source, Delegate.CreateDelegate(info.EventHandlerType, this, handler));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (var action in Actions) action.Invoke(e);
        }

        protected override Freezable CreateInstanceCore() => new EventTrigger();
    }

    public partial class InvokeCommandAction : Freezable
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        /// <summary>Without a CommandParameter, hands the event's arguments to the command.</summary>
        public bool PassEventArgsToCommand { get; set; }

        internal void Invoke(EventArgs e)
        {
            var parameter = ReadLocalValue(CommandParameterProperty) != DependencyProperty.UnsetValue || !PassEventArgsToCommand ? CommandParameter : e;
            if (Command?.CanExecute(parameter) == true) Command.Execute(parameter);
        }

        protected override Freezable CreateInstanceCore() => new InvokeCommandAction();
    }
}
