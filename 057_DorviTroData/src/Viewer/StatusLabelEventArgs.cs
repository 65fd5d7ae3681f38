using System;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// A new status text of a renderer.
    /// </summary>
    public class StatusLabelEventArgs : EventArgs
    {
        private readonly string text;

        public StatusLabelEventArgs(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return text; }
        }
    }
}
