/*
 * Picks the WPF template for an info sidebar entry. Command items get CommandItemDataTemplate and
 * flyout items get FlyoutItemDataTemplate, and both templates are set from outside.
 */
using Pridanex.HRSoft.Framework.Modules.Rework.Model.InfoSideBar;
using System.Windows;
using System.Windows.Controls;

namespace Pridanex.HRSoft.Framework.Modules.Rework.DataTemplateSelector
{
    public class InfoSidebarItemDataTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        #region Declaration  
        public DataTemplate CommandItemDataTemplate { get; set; }
        public DataTemplate FlyoutItemDataTemplate { get; set; }
        #endregion

        #region Methods
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Compares exact runtime types, so a subclass of either item type matches neither
            // branch and gets null, which leaves the item with no selected template.
            if (item.GetType() == typeof(CommandInfoSidebarItem))
            {
                return CommandItemDataTemplate;
            }
            if (item.GetType() == typeof(FlyoutInfoSidebarItem))
            {
                return FlyoutItemDataTemplate;
            }

            return null;
        }
        #endregion
    }
}
