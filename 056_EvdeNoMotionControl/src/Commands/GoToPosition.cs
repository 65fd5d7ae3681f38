/*
 * Holds a move request: a number limited to 1 through 4 and a target position, stored positionally
 * in Parameters as slot 0 and slot 1. Unlike the Get commands here, it has no result handling of
 * its own.
 */
namespace EvdeNo.MotionControl.Commands
{
    using EvdeNo.Common.Interfaces;

    public class GoToPosition : MotionControlCommand
    {
        #region Fields

        private byte _number;

        private int _position;

        #endregion

        #region Constructors and Destructors

        public GoToPosition()
        {
            // Slot order matters, because the Number setter writes slot 0 and the Position setter
            // writes slot 1.
            this.Parameters.Add(this._number);
            this.Parameters.Add(this._position);
        }

        #endregion

        #region Public Properties

        public byte Number
        {
            get
            {
                return this._number;
            }

            set
            {
                // Values outside 1 through 4 are ignored without an error. For example, Number = 5
                // keeps the previous number, 0 on a fresh instance, in both the field and slot 0.
                if (value > 0 && value < 5)
                {
                    this._number = value;
                    this.Parameters[0] = this._number;
                }
            }
        }

        public int Position
        {
            get
            {
                return this._position;
            }

            set
            {
                this._position = value;
                this.Parameters[1] = this._position;
            }
        }

        #endregion

        #region Methods

        public override IPridanexCommand Clone()
        {
            // If the source's Number is still 0, the clone's setter rejects 0 and the clone keeps
            // 0 anyway.
            GoToPosition element = new GoToPosition { Number = this.Number, Position = this.Position };
            this.SetBaseProperiesForThatClone(element);
            return element;
        }
        #endregion

    }
}
