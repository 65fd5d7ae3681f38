/*
 * Declares a soldering controller that exposes temperature, measurements as System.Windows.Vector
 * points, a specification curve and soldering state. It has events for new data, curve changes,
 * state changes and info messages. A process is prepared from a profile, with useForDesolder
 * choosing desoldering, and can be stopped or paused.
 */
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Events;
using System;
using System.Collections.Generic;
using System.Windows;

namespace EvdeNo.HRSoftControl.Interfaces
{
    public interface ISolderManager
    {
        double ActaulTemperature { get; }
        Vector LastMeasurment { get; }
        Vector[] LastAnalogValues { get; }
        bool Initialized { get; }
        List<Vector> SpecificationCurve { get; }
        bool IsSolderingActive { get; }
        IComponentManager ComponentManager { get; set; }
        /// <summary>
        /// AnalogValues is a list of Vector lists, whereas LastAnalogValues is a single Vector
        /// array.
        /// </summary>
        List<List<Vector>> AnalogValues { get; }

        event EventHandler NewMeasurementData;
        event EventHandler SpecificationCurveChanged;
        event EventHandler<InfoMessageEventArgs> InfoMessageReached;
        event EventHandler SolderStateChanged;

        bool Init();
        /// <summary>
        /// Measurements are selected by start and stop times given as doubles.
        /// </summary>
        List<Vector> GetActualMeasurements(double startTime, double stopTime);
        bool PrepareForSolderProcess(IPridanexProfile pridanexProfile, bool useForDesolder);
        bool StopSolder();
        bool PauseSolder();
    }
}
