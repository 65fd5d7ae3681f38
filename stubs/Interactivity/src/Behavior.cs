// Stand-in for System.Windows.Interactivity's Behavior and Behavior<T>.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// Adds behaviour to the element it is attached to: OnAttached runs once AssociatedObject is
    /// set, OnDetaching before it is cleared.
    /// </summary>
    public abstract class Behavior : DependencyObject, IAttachedObject
    {
        private readonly Type _associatedType;

        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
            {
                return;
            }

            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached to another element.");
            }

            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"A {GetType().Name} can only be attached to a {_associatedType.Name}.");
            }

            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        /// <summary>Called after the behavior is attached; derived classes hook the element's events here.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called before the behavior is detached; derived classes unhook here.</summary>
        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>A behavior for elements of type <typeparamref name="T"/>.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
