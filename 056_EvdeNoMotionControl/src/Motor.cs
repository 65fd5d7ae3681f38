namespace EvdeNo.MotionControl {
    using EvdeNo.MotionControl.Interfaces;
    /// <summary>
    /// Holds a motor's parameter object, which stays null until assigned.
    /// </summary>
    public class Motor : IMotor {
        public IMotorParameter Parameter { get; set; }
        public Motor() {
        }
    }
}
