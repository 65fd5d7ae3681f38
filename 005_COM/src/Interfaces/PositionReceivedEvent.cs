/*
 * Declares the callback signature that delivers an acknowledged position.
 */
using EvdeNo.MotionControl.Interfaces;

namespace COM.Interfaces
{
   
    public  delegate void PositionReceived(IPosition posAck);
}
