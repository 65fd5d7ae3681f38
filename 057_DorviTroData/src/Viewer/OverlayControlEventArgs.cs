using System;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// A change of the edited overlay: a move or resize by Dx, Dy document units, or a rotation by Dx
    /// radians.
    /// </summary>
    public class OverlayControlEventArgs : EventArgs
    {
        private readonly EditModes editMode;
        private readonly double dx;
        private readonly double dy;

        public OverlayControlEventArgs(EditModes editMode, double dx, double dy)
        {
            this.editMode = editMode;
            this.dx = dx;
            this.dy = dy;
        }

        public EditModes EditMode
        {
            get { return editMode; }
        }

        public double Dx
        {
            get { return dx; }
        }

        public double Dy
        {
            get { return dy; }
        }
    }
}
