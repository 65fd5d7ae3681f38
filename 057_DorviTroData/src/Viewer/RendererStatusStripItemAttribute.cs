using System;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// Names a status bar item that a ViewControl creates for the renderer at Index and binds to it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RendererStatusStripItemAttribute : Attribute
    {
        private readonly Type itemType;
        private readonly int index;
        private readonly string name;

        public RendererStatusStripItemAttribute(Type itemType, int index, string name)
        {
            this.itemType = itemType;
            this.index = index;
            this.name = name;
        }

        public Type ItemType
        {
            get { return itemType; }
        }

        public int Index
        {
            get { return index; }
        }

        public string Name
        {
            get { return name; }
        }
    }
}
