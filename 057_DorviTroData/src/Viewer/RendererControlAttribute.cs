using System;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// Names a tool bar control that a ViewControl creates for the renderer and binds to it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RendererControlAttribute : Attribute
    {
        private readonly Type controlType;
        private readonly string name;

        public RendererControlAttribute(Type controlType, string name)
        {
            this.controlType = controlType;
            this.name = name;
        }

        public Type ControlType
        {
            get { return controlType; }
        }

        public string Name
        {
            get { return name; }
        }
    }
}
