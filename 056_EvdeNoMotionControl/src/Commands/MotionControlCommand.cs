/*
 * Base for motion-control commands; it builds the base command with no connection and no protocol
 * set.
 */
using EvdeNo.Common.Commands;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.MotionControl.Commands
{
    public abstract class MotionControlCommand : PridanexCommand
    {
        protected MotionControlCommand()
            : base((IPridanexComponentConnection)null, (IProtocol)null)
        {
        }
    }
}
