using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Interfaces;

namespace COM
{
    /// <summary>
    /// Erzeuge Instanz einer MotionControlFactory
    /// </summary>
    public class MotionControlFactoryNanoTec : IMotionControlFactory
    {
        private static IMotionControlFactory _instance;

        private MotionControlFactoryNanoTec()
        {

        }

        /// <summary>
        /// Built on first access and reused afterwards; the private constructor makes this the only
        /// way to get the factory.
        /// </summary>
        public static IMotionControlFactory Instance
        {
            get { return _instance ?? (_instance = new MotionControlFactoryNanoTec()); }
        }


        /// <summary>
        /// Erzeuge neue Instanz einer Motor Verbindung
        /// </summary>
        /// <returns>Instanz einer Motor Verbindung</returns>
        public IMotorConnection CreateNewMotorConnection()
        {
            // Each call makes a new Com, so connections are not shared between callers.
            return new Com();
        }
    }
}
