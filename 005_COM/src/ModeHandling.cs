/*
 * Keeps one current operating mode per instance, starting at idle. Besides the plain get/set,
 * three set-only properties each switch to a fixed mode and ignore the value assigned.
 */
namespace COM
{
    public class ModeHandling
    {
        private States currentMode;
        public  ModeHandling()
        {
            currentMode = States.EnIdle;
        }

        public States CurrentMode
        {
            get { return currentMode; }
            set { currentMode = value; }
        }

        public States NormalMode
        {
            set { currentMode = States.EnPositioningMode; }
        }

        public States FineStepping
        {
            set { currentMode = States.EnFineStepping; }
        }

        public States Reference
        {
            set { currentMode = States.EnReference; }
        }
    }
}
