// Stand-in for System.Windows.Interactivity's TriggerAction and TriggerAction<T>.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action that a trigger runs with the trigger's parameter.
    /// </summary>
    public abstract class TriggerAction : DependencyObject, IAttachedObject
    {
        private readonly Type _associatedType;

        internal TriggerAction(Type associatedType)
        {
            _associatedType = associatedType;
        }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"A {GetType().Name} can only be attached to a {_associatedType.Name}.");
            }

            AssociatedObject = dependencyObject;
        }

        public void Detach()
        {
            AssociatedObject = null;
        }

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        /// <summary>Runs the action.</summary>
        protected abstract void Invoke(object parameter);
    }

    /// <summary>An action for elements of type <typeparamref name="T"/>.</summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
