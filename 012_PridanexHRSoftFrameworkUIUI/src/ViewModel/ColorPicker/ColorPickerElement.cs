/*
 * Holds one colour-picker swatch: a colour and a select command, both set through the base view
 * model's SetProperty, so bound views are notified when they change.
 */
using Pridanex.HRSoft.Framework.Common.Common.Base;
using System.Windows.Input;
using System.Windows.Media;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.ColorPicker
{
	public class ColorPickerElement : BaseViewModel
	{
		private Color _backgroundColor;
		private ICommand _colorSlectCommand;

		public Color BackgroundColor
		{
			get
			{
				return _backgroundColor;
			}
			set { SetProperty(ref _backgroundColor, value); }
		}

		public ICommand ColorSlectCommand
		{
			get
			{
				return _colorSlectCommand;
			}
			set
			{
				SetProperty(ref _colorSlectCommand, value);
			}
		}
	}
}
