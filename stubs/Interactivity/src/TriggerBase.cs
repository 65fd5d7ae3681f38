// Stand-in for System.Windows.Interactivity's TriggerBase and TriggerBase<T>.
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Watches its element and runs its <see cref="Actions"/> through <see cref="InvokeActions"/>.
    /// The actions are attached to the same element as the trigger.
    /// </summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : DependencyObject, IAttachedObject
    {
        private readonly Type _associatedType;

        internal TriggerBase(Type associatedType)
        {
            _associatedType = associatedType;
            Actions = new AttachedCollection<TriggerAction>(this);
        }

        public DependencyObject AssociatedObject { get; private set; }

        public Collection<TriggerAction> Actions { get; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"A {GetType().Name} can only be attached to a {_associatedType.Name}.");
            }

            AssociatedObject = dependencyObject;
            foreach (var action in Actions)
            {
                action.Attach(dependencyObject);
            }

            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            foreach (var action in Actions)
            {
                action.Detach();
            }

            AssociatedObject = null;
        }

        /// <summary>Runs every action with <paramref name="parameter"/>, in order.</summary>
        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }

        /// <summary>Called after the trigger is attached; derived classes hook the element's events here.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called before the trigger is detached; derived classes unhook here.</summary>
        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>A trigger for elements of type <typeparamref name="T"/>.</summary>
    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected TriggerBase()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
