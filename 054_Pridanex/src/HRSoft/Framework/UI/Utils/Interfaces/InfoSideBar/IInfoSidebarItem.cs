namespace Pridanex.HRSoft.Framework.UI.Utils.Interfaces.InfoSideBar
{
    /// <summary>
    /// InfoSidebarItem item interface
    /// </summary>
    public interface IInfoSidebarItem
    {
        /// <summary>
        /// Typed object, so an image, a geometry or any content can serve as the icon.
        /// </summary>
        object Icon { get; set; }

        /// <summary>
        /// True if this item is selected
        /// </summary>
        bool IsActive { get; set; }
    }
}
