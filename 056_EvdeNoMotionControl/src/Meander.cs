/*
 * Produces a serpentine scan path of integer positions between a start corner and a stop corner,
 * one position per call. The constructor fixes the per-step increments for both axes from the line
 * and point counts. GetNextPosition walks along one axis; at each line end it steps once on the
 * other axis and flips the walking increment, so the next line runs back. State persists between
 * calls, so an instance makes a single pass with no reset, and null marks both the end of the path
 * and an invalid direction.
 */
using System.Reflection;
using log4net;

namespace EvdeNo.MotionControl
{
    using EvdeNo.MotionControl.Interfaces;

    public class Meander : IMeander
    {
        private readonly int _direction;
        private readonly int _numLines;
        private readonly int _numPoints;
        private readonly int _startX;
        private readonly int _startY;

        /// <summary>
        /// Step counters. Both are zero only before the first call, because every later branch
        /// leaves at least one of them above zero.
        /// </summary>
        private int _ctrX;
        private int _ctrY;

        private float _deltaX;
        private float _deltaY;

        /// <summary>
        /// Kept as float so that increments accumulate without per-step rounding; only the returned
        /// Position is truncated toward zero. For example, a step of 10/3 yields 3, then 6 (from
        /// 6.67).
        /// </summary>
        private float _currentX;
        private float _currentY;

        /// <summary>
        /// Reads X and Y from start and stop, so neither may be null.
        /// </summary>
        public Meander(IPosition start, IPosition stop, int numLines, int numPoints, int direction)
            : this(start.X, start.Y, stop.X, stop.Y, numLines, numPoints, direction) { }

        public Meander(int startX, int startY, int stopX, int stopY, int numLines, int numPoints, int direction)
        {
            _startX = startX;
            _startY = startY;
            _direction = direction;
            _numPoints = numPoints;
            _numLines = numLines;
            // Direction 0 walks Y within a line and steps X between lines; direction 1 swaps the
            // two axes. The division is done in float, so a zero count gives infinity or NaN
            // instead of throwing.
            if (direction == 0)
            {
                _deltaX = (float)(stopX - startX) / numLines;
                _deltaY = (float)(stopY - startY) / numPoints;
                return;
            }
            if (direction == 1)
            {
                _deltaX = (float)(stopX - startX) / numPoints;
                _deltaY = (float)(stopY - startY) / numLines;
                return;
            }
            // Any other direction leaves both increments at zero, and GetNextPosition then logs
            // and returns null on every call.
            _logger.Error("DirectionNotValid");
        }

        protected int Direction
        {
            get { return _direction; }
        }

        public virtual IPosition GetNextPosition()
        {
            _logger.Debug("Start");
            _logger.Debug("_direction=" + _direction);

            IPosition position;
            
            if (_direction == 0)
            {
                _logger.Debug("startup (1)");
                if (_ctrX == 0 && _ctrY == 0)
                {
                    _logger.Debug("_ctrX == 0 && _ctrY == 0");

                    _currentX = _startX;
                    _currentY = _startY;

                    position = new Position((int)_currentX, (int)_currentY);

                    _ctrY++;

                    _logger.Debug("p=" + _currentX + ", " + _currentY);

                    return position;
                }
                // Tested before the line-change branch, so once both counters pass their limits,
                // this call and every later one return null without changing state.
                if (_ctrX > _numLines && _ctrY > _numPoints)
                {
                    _logger.Debug("_ctrX > _numLines && _ctrY > _numPoints");
                    return null;
                }
                if (_ctrY > _numPoints)
                {
                    _logger.Debug("_ctrY > _numPoints");

                    _ctrY = 0;
                    _ctrX++;

                    _currentX += _deltaX;
                    // Negating the increment makes the next line run back in the opposite
                    // direction, which produces the meander rather than a raster.
                    _deltaY *= -1;

                    return new Position((int)_currentX, (int)_currentY);
                }


				_logger.Debug ("else --> otherwise move on line");

                _ctrY++;

                _currentY += _deltaY;

                return new Position((int)_currentX, (int)_currentY);

            }
            else if (_direction == 1)
            {
                // Mirrors the direction-0 branch with the axes swapped: X counts points within a
                // line and Y counts lines.
                _logger.Debug("startup (2)");
                if (_ctrX == 0 && _ctrY == 0)
                {
                    _logger.Debug("_ctrX == 0 && _ctrY == 0");

                    _currentX = _startX;
                    _currentY = _startY;

                    position = new Position((int)_currentX, (int)_currentY);

                    _ctrX++;
                    return position;
                }
                if (_ctrY > _numLines && _ctrX > _numPoints)
                {
                    _logger.Debug("_ctrY > _numLines && _ctrX > _numPoints");
                    return null;
                }
                if (_ctrX > _numPoints)
                {
                    _logger.Debug("_ctrX > _numPoints");

                    _ctrX = 0;
                    _ctrY++;

                    _currentY += _deltaY;
                    _deltaX *= -1;

                    return new Position((int)_currentX, (int)_currentY);
                }

				_logger.Debug ("else --> otherwise move on line");

                _ctrX++;

                _currentX += _deltaX;

                return new Position((int)_currentX, (int)_currentY);

            }
            else
            {
                _logger.Error("DirectionNotValid");
                return null;
            }
            
        }
        /// <summary>
        /// Logger named after Meander, resolved once and shared by all instances.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
