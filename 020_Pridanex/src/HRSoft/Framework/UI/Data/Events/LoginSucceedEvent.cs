/*
 * An empty event type with no payload; its type alone tells handlers that a login succeeded.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.UI.Data.Events
{
	public class LoginSucceedEvent : IPridanexEvent
	{
	}
}
