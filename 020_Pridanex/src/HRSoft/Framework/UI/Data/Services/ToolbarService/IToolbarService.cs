/*
 * Contract for managing toolbar items. Adding reports success as a bool, and removal is done by
 * item name.
 */
using System.Collections.Generic;

namespace Pridanex.HRSoft.Framework.UI.Data.Services.ToolbarService
{
    public interface IToolbarService
    {
        bool AddItem(IToolbarItem item);

        bool AddItems(IList<IToolbarItem> items);

        void RemoveAllItems();

        void RemoveItem(string name);
    }
}
