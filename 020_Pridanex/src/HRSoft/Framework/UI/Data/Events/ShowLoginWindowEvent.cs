/*
 * An empty event type with no payload; its type alone asks for the login window.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.UI.Data.Events
{
	public class ShowLoginWindowEvent : IPridanexEvent
	{
	}
}
