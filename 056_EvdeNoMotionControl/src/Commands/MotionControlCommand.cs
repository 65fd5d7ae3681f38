using EvdeNo.Common.Commands;

namespace EvdeNo.MotionControl.Commands
{
    public abstract class MotionControlCommand : PridanexCommand
    {
        /// <summary>
        /// Starts without connection or protocol.
        /// </summary>
        protected MotionControlCommand()
            : base(null, null)
        {
        }
    }
}
