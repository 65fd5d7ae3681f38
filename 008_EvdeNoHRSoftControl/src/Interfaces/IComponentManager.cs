/*
 * Contract for a component holding the system board, motion and image processing controllers. It
 * lets each controller run in simulation mode, and it initializes the controllers and starts or
 * stops their connections.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.HRSoftControl.Interfaces
{
    public interface IComponentManager
    {
        IPridanexController SystemBoardController { get; }
        IPridanexController MotionController { get; }
        IPridanexController ImageProcessingController { get; }
        bool Initialized { get; }

        bool SimulationModeSystemBoard { get; set; }

        bool SimulationModeMotionControl { get; set; }

        bool SimulationModeImageProcessing { get; set; }

        bool Init();

        bool StartConnection();
        bool StopConnection();
    }
}
