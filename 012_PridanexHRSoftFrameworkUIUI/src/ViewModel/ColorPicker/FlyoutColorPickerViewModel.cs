/*
 * Offers a fixed palette of seventeen colors for a flyout picker and reports which one the user
 * chose. The constructor builds each ColorPickerElement with its color and a DelegateCommand;
 * running a command looks the element up in ColorPickerSmallElements by color and assigns it to
 * SelectedColorPickerElement. That setter raises property change and then the
 * SelectedColorPickerElementChanged event, which PridanexSensorModel handles to publish a
 * sensor-info change.
 */
using System.Collections.Generic;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Media;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.ColorPicker
{
    /// <summary>
    /// Signature of the selection event: the raising view model as source and the newly selected
    /// element, which can be null if no list entry matched.
    /// </summary>
    public delegate void SelectedElementChanged(object source, ColorPickerElement e);

    public class FlyoutColorPickerViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Backing list of palette entries; commands search it at run time, so it must hold the
        /// colors they look for.
        /// </summary>
        private List<ColorPickerElement> _colorPickerSmallElements;
        /// <summary>
        /// Last element picked; null until a command runs.
        /// </summary>
        private ColorPickerElement _selectedColorPickerElement;

        #endregion

        #region Constructor

        public FlyoutColorPickerViewModel()
        {
            // Order here sets the palette layout; every element's command finds an entry by that
            // element's own color, and no two entries share a color, so each command selects the
            // element it belongs to.
            ColorPickerSmallElements = new List<ColorPickerElement>
            {
                new ColorPickerElement {BackgroundColor = Colors.Red, ColorSlectCommand = new DelegateCommand(ExecuteRedSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.Green, ColorSlectCommand = new DelegateCommand(ExecuteGreenSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.Yellow, ColorSlectCommand = new DelegateCommand(ExecuteYellowSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.Cyan, ColorSlectCommand = new DelegateCommand(ExecuteCyanSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.SlateBlue, ColorSlectCommand = new DelegateCommand(ExecuteSlateBlueSelectCommand)},
                new ColorPickerElement
                {
                    BackgroundColor = new Color {A = 255, R = 32, G = 130, B = 186}, // Basic Colors Pridanex Blue
                    ColorSlectCommand = new DelegateCommand(ExecuteBlueSelectCommand),
                },
                new ColorPickerElement {BackgroundColor = Colors.Olive, ColorSlectCommand = new DelegateCommand(ExecuteOliveSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.Orchid, ColorSlectCommand = new DelegateCommand(ExecuteOrchidSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.Sienna, ColorSlectCommand = new DelegateCommand(ExecuteSiennaSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.PaleGreen, ColorSlectCommand = new DelegateCommand(ExecutePaleGreenSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.PaleTurquoise, ColorSlectCommand = new DelegateCommand(ExecutePaleTurquoiseSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.Lime, ColorSlectCommand = new DelegateCommand(ExecuteLimeSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.DarkMagenta, ColorSlectCommand = new DelegateCommand(ExecuteDarkMagentaSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.LightPink, ColorSlectCommand = new DelegateCommand(ExecuteLightPinkSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.Orange, ColorSlectCommand = new DelegateCommand(ExecuteOrangeSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.Brown, ColorSlectCommand = new DelegateCommand(ExecuteBrownSelectCommand)},
                new ColorPickerElement {BackgroundColor = Colors.DarkGreen, ColorSlectCommand = new DelegateCommand(ExecuteDarkGreenSelectCommand)}
            };
        }

        #endregion

        #region Properties
       
        
        /// <summary>
        /// Replacing the list through SetProperty keeps the commands working only for colors the
        /// new list contains; for any other color Find returns null, and null becomes the
        /// selection.
        /// </summary>
        public List<ColorPickerElement> ColorPickerSmallElements
        {
            get { return _colorPickerSmallElements; }
            set { SetProperty(ref _colorPickerSmallElements, value); }
        }

        /// <summary>
        /// Raises change notification and then the event on every assignment, including repeats of
        /// the same element, so a second click on one color fires the event again.
        /// </summary>
        public ColorPickerElement SelectedColorPickerElement
        {
            get { return _selectedColorPickerElement; }
            set
            {
                _selectedColorPickerElement = value;
                OnPropertyChanged();
                SelectedColorPickerElementChanged?.Invoke(this, SelectedColorPickerElement);
            }
        }

        #endregion

        #region Command
        
        /// <summary>
        /// Rebuilds the custom blue from the same four channel values as the palette entry, since
        /// there is no named Colors member to compare it against.
        /// </summary>
        private void ExecuteBlueSelectCommand()
        {
            var pridanexBlue = new Color {A = 255, R = 32, G = 130, B = 186};
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == pridanexBlue);
        }

        /// <summary>
        /// Each of these handlers follows one pattern: List.Find returns the first entry whose
        /// BackgroundColor equals the named color, or null when none does.
        /// </summary>
        private void ExecuteBrownSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.Brown);
        }

        private void ExecuteCyanSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.Cyan);
        }

        private void ExecuteDarkGreenSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.DarkGreen);
        }

        private void ExecuteDarkMagentaSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.DarkMagenta);
        }

        private void ExecuteGreenSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.Green);
        }

        private void ExecuteLightPinkSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.LightPink);
        }

        private void ExecuteLimeSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.Lime);
        }

        private void ExecuteOliveSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.Olive);
        }

        private void ExecuteOrangeSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.Orange);
        }

        private void ExecuteOrchidSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.Orchid);
        }

        private void ExecutePaleGreenSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.PaleGreen);
        }

        private void ExecutePaleTurquoiseSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.PaleTurquoise);
        }

        private void ExecuteRedSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.Red);
        }

        private void ExecuteSiennaSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.Sienna);
        }

        private void ExecuteSlateBlueSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.SlateBlue);
        }

        private void ExecuteYellowSelectCommand()
        {
            SelectedColorPickerElement = ColorPickerSmallElements.Find(e => e.BackgroundColor == Colors.Yellow);
        }
        #endregion

        #region Eventhandler

        /// <summary>
        /// Raised from the SelectedColorPickerElement setter after PropertyChanged; subscribers
        /// receive this view model and the new element.
        /// </summary>
        public event SelectedElementChanged SelectedColorPickerElementChanged;

        #endregion
    }
}
