/*
 * Five event-argument classes each carry one parameter interface to event handlers. Every class
 * takes its parameter object in the constructor, keeps the reference in a readonly field and
 * exposes it through a getter-only property, so a handler sees exactly the object the raiser
 * passed in. None of them copies, validates or rejects null.
 */
using System;
using ImageProcessingControl.Interfaces;

namespace ImageProcessingControl.Events
{
    /// <summary>
    /// Ereignismeldung, um <see cref="ISplitOpticParameter"/> schnittstelle zu verschicken.
    /// </summary>
    public class SplitOpticParameterEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly fixes which object these args refer to; the object's own state can still change
        /// after the event is raised.
        /// </summary>
        private readonly ISplitOpticParameter _splitOpticParameter;

        /// <summary>
        /// A null argument is stored as is, so the property then returns null.
        /// </summary>
        public SplitOpticParameterEventArgs(ISplitOpticParameter splitOpticParameter)
        {
            _splitOpticParameter = splitOpticParameter;
        }

        public ISplitOpticParameter SplitOpticParameter
        {
            get { return _splitOpticParameter; }
        }
    }

    /// <summary>
    /// Ereignismeldung um <see cref="IComparatorParameter"/> schnittstelle zu verschicken.
    /// </summary>
    public class ComparatorParameterEventArgs : EventArgs
    {
        private readonly IComparatorParameter _comparatorParameter;

        /// <summary>
        /// Same pattern as the split optic args: the reference is stored with no checks.
        /// </summary>
        public ComparatorParameterEventArgs(IComparatorParameter comparatorParameter)
        {
            _comparatorParameter = comparatorParameter;
        }

        public IComparatorParameter ComparatorParameter
        {
            get { return _comparatorParameter; }
        }
    }

    /// <summary>
    /// Ereignismeldung um <see cref="IThresholdParameter"/> schnittstelle zu verschicken.
    /// </summary>
    public class ThresholdParameterEventArgs : EventArgs
    {
        private readonly IThresholdParameter _thresholdParameter;

        public ThresholdParameterEventArgs(IThresholdParameter thresholdParameter)
        {
            _thresholdParameter = thresholdParameter;
        }

        /// <summary>
        /// Returns the same instance on each call, so a handler that changes it affects every later
        /// handler of the same event.
        /// </summary>
        public IThresholdParameter ThresholdParameter
        {
            get { return _thresholdParameter; }
        }
    }

    /// <summary>
    /// Ereignismeldung um <see cref="IAlgorithmOutputParameter"/> schnittstelle zu verschicken.
    /// </summary>
    public class AlgorithmParameterEventArgs : EventArgs
    {
        private readonly IAlgorithmOutputParameter _algorithmParameter;

        public AlgorithmParameterEventArgs(IAlgorithmOutputParameter algorithmParameter)
        {
            _algorithmParameter = algorithmParameter;
        }

        public IAlgorithmOutputParameter AlgorithmParameter
        {
            get { return _algorithmParameter; }
        }
    }

    /// <summary>
    /// Ereignismeldung um <see cref="ICameraParameter"/> schnittstelle zu verschicken.
    /// </summary>
    public class CameraParameterEventArgs : EventArgs
    {
        /// <summary>
        /// As in the other classes, readonly means only the constructor can set this field.
        /// </summary>
        private readonly ICameraParameter _cameraParameter;

        public CameraParameterEventArgs(ICameraParameter cameraParameter)
        {
            _cameraParameter = cameraParameter;
        }

        /// <summary>
        /// Null here means the raiser passed null.
        /// </summary>
        public ICameraParameter CameraParameter
        {
            get { return _cameraParameter; }
        }
    }
}
