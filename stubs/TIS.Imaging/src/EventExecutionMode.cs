// Stands in for The Imaging Source's EventExecutionMode (how the imaging control raises its events).
namespace TIS.Imaging
{
    public enum EventExecutionMode
    {
        Default,
    }
}
