/*
 * Event data that exposes to subscribers only a read-only error definition.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs
{
    public interface IPridanexErrorEventArgs
    {
        IErrorDefinition ErrorDefinition { get; }
    }
}
