/*
 * Signature for handlers that receive a workflow action along with its sender.
 */
namespace EvdeNo.HRSoftControl.Events
{
    public delegate void WorkflowActionEventHandler(object source, WorkflowActionEventArgs e);
}
