// Stand-in for Microsoft.Xaml.Behaviors (the Microsoft.Xaml.Behaviors.Wpf package is not served
// here): triggers that run their actions when an event of the element is raised.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Something a trigger runs.
    /// </summary>
    public abstract class TriggerAction : Animatable
    {
        protected internal abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(this.GetType());
    }

    public class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
    }

    /// <summary>
    /// Base of the triggers: attached to one element, holding the actions it runs.
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public abstract class TriggerBase : AttachableObject
    {
        public TriggerActionCollection Actions { get; } = new TriggerActionCollection();

        protected void InvokeActions(object parameter)
        {
            foreach (var action in this.Actions)
            {
                action.Invoke(parameter);
            }
        }
    }

    /// <summary>
    /// Runs its actions when the named event of the associated element is raised.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        private EventInfo eventInfo;
        private Delegate handler;

        public EventTrigger()
        {
        }

        public EventTrigger(string eventName)
        {
            this.EventName = eventName;
        }

        public string EventName { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.eventInfo = this.AssociatedObject.GetType().GetEvent(this.EventName)
                ?? throw new ArgumentException($"'{this.AssociatedObject.GetType().Name}' has no event '{this.EventName}'.");

            // Every event handler type takes (sender, EventArgs or a subclass), so one method serves
            // all: bound through its MethodInfo, which allows the less derived EventArgs.
            var onEventRaised = typeof(EventTrigger).GetMethod(nameof(this.OnEventRaised), BindingFlags.NonPublic | BindingFlags.Instance);
            this.handler = Delegate.CreateDelegate(this.eventInfo.EventHandlerType, this, onEventRaised);
            this.eventInfo.AddEventHandler(this.AssociatedObject, this.handler);
        }

        protected override void OnDetaching()
        {
            this.eventInfo?.RemoveEventHandler(this.AssociatedObject, this.handler);
            base.OnDetaching();
        }

        protected virtual void OnEvent(EventArgs eventArgs)
        {
            this.InvokeActions(eventArgs);
        }

        private void OnEventRaised(object sender, EventArgs eventArgs)
        {
            this.OnEvent(eventArgs);
        }
    }
}
