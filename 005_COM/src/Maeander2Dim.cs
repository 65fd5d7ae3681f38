using PRIDANEX.Profile;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Interfaces;
using DorviTro.Core.Diagnostics;

namespace COM
{
    /// <summary>
    /// A Meander restricted to the two Direction values, 0 and 1.
    /// </summary>
    public class Maeander2Dim : Meander
    {
        /// <summary>
        /// Legt eine Mäanderstruktur an.
        /// </summary>
        /// <param name="start">Anfangspunkt des Mäanders</param>
        /// <param name="stop">Endpunkt des Mäanders</param>
        /// <param name="numLines">Anzahl der Meanderzeilen.</param>
        /// <param name="numPoints">Anzahl der Meanderpunkte pro Zeile.</param>
        /// <param name="direction">Richtung</param>
        public Maeander2Dim(IPosition start, IPosition stop, int numLines, int numPoints, int direction)
            : base(start, stop, numLines, numPoints, direction)
        {
            // The base constructor has already run when this check fires. Only values above 1 are
            // caught; negative ones pass.
            if (direction > 1)
            {
                Trace.Write(TraceTypes.Error, string.Format("DirectionNotValid"));
                ExceptionHandling.OnCallError(ControlError.DirectionNotValid, ErrorState.Error, true);
            }
        }

        /// <summary>
        /// Legt eine Mäanderstruktur an.
        /// </summary>
        /// <param name="startX">Anfangspunkt des Mäanders X</param>
        /// <param name="startY">Anfangspunkt des Mäanders Y</param>
        /// <param name="stopX">Endpunkt des Mäanders X</param>
        /// <param name="stopY">Endpunkt des Mäanders Y</param>
        /// <param name="numLines">Anzahl der Meanderzeilen.</param>
        /// <param name="numPoints">Anzahl der Meanderpunkte pro Zeile.</param>
        /// <param name="direction">Richtung</param>
        public Maeander2Dim(int startX, int startY, int stopX, int stopY, int numLines, int numPoints, int direction)
            : base(startX, startY, stopX, stopY, numLines, numPoints, direction)
        {
            if (direction > 1)
            {
                Trace.Write(TraceTypes.Error, string.Format("DirectionNotValid"));
                ExceptionHandling.OnCallError(ControlError.DirectionNotValid, ErrorState.Error, true);
            }
        }


        /// <summary>
        /// Bestimmen des nächsten Punktes des Mäanders die Werte hinter dem Komma sind für die Verarbeitung nicht erlaubt
        /// </summary>
        /// <returns>Returns the next position of the maeander.</returns>
        public override IPosition GetNextPosition()
        {
            // The check is repeated on every step. If OnCallError returns, the base position is
            // still handed back.
            IPosition position = base.GetNextPosition();
            if (Direction > 1)
            {
                ExceptionHandling.OnCallError(ControlError.DirectionNotValid, ErrorState.Error, true);
                Trace.Write(TraceTypes.Error, string.Format("DirectionNotValid"));

            }
            else
            {
                return position;
            }
            return position;
        }
    }
}
