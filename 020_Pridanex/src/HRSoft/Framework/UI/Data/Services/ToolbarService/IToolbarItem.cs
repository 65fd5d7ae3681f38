/*
 * Contract for a toolbar entry with a command, icon, name, permission and title. Every item must
 * also handle PridanexApplicationLanguageChangedEvent. Active is its only settable property.
 */
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;

namespace Pridanex.HRSoft.Framework.UI.Data.Services.ToolbarService
{
	public interface IToolbarItem : IEventHandler<PridanexApplicationLanguageChangedEvent>
	{
		#region Properties

		bool Active { get; set; }
        ICommand Command { get; }
        object Icon { get; }
        string Name { get; }
        string Permission { get; }
        string Title { get; }

		#endregion Properties
	}
}
