/*
 * Flyout item for the colour picker that carries arbitrary flyout content and notifies bindings
 * whenever that content is replaced.
 */
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.GraphColorPicker;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.ColorPicker
{
	public class FlyoutColorPickerItem : BaseViewModel, IFlyoutColorPickerItem
	{
		private object _flyoutContent;

		public object FlyoutContent
		{
			get { return _flyoutContent; }
			set { SetProperty(ref _flyoutContent, value); }
		}
	}
}
