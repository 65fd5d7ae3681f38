// Stand-in for System.Windows.Interactivity.IAttachedObject.
namespace System.Windows.Interactivity
{
    /// <summary>An object that is attached to one element at a time.</summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }
}
