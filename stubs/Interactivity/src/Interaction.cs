// Stand-in for System.Windows.Interactivity.Interaction (the Behaviors and Triggers collections that XAML fills).
using System.Collections.ObjectModel;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Holds the behaviors and triggers of an element; whatever is added is attached to it.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(Collection<Behavior>), typeof(Interaction), new PropertyMetadata(null));

        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(Collection<TriggerBase>), typeof(Interaction), new PropertyMetadata(null));

        public static Collection<Behavior> GetBehaviors(DependencyObject obj)
        {
            var behaviors = (Collection<Behavior>)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new AttachedCollection<Behavior>(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }

            return behaviors;
        }

        public static Collection<TriggerBase> GetTriggers(DependencyObject obj)
        {
            var triggers = (Collection<TriggerBase>)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new AttachedCollection<TriggerBase>(obj);
                obj.SetValue(TriggersProperty, triggers);
            }

            return triggers;
        }
    }

    /// <summary>Attaches each added item to the owner (a trigger's actions: to the trigger's element) and detaches removed ones.</summary>
    internal sealed class AttachedCollection<T> : Collection<T> where T : IAttachedObject
    {
        private readonly DependencyObject _owner;

        public AttachedCollection(DependencyObject owner)
        {
            _owner = owner;
        }

        private DependencyObject Target => _owner is TriggerBase trigger ? trigger.AssociatedObject : _owner;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (Target != null)
            {
                item.Attach(Target);
            }
        }

        /// <summary>
        /// Only inserts attach and single removals detach: Clear and replacing an item by index go
        /// through Collection&lt;T&gt; unchanged here, whereas the library's collections also
        /// detach items on clear and handle replacement.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }
    }
}
