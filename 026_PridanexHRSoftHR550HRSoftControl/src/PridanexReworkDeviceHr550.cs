/*
 * Folds two connection flags into one value. The constructor subscribes to PropertyChanged on both
 * state objects, and each change of a property named Connected recomputes the combined value from
 * both states.
 */
using System.ComponentModel;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;

namespace Pridanex.HRSoft.HR550.HRSoftControl
{
    // The HR550 rework device: it is connected when the system board and the motion control are
    // connected, and every change of that state is published as ConnectedStateChangedEvent.
    internal sealed class PridanexReworkDeviceHr550
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly PridanexSystemBoardStateHr550 _systemBoardState;
        private readonly PridanexMotionControlStateHr550 _motionControlState;
        /// <summary>
        /// Starts false, so no event is published until both states first report connected.
        /// </summary>
        private bool _connected;

        public PridanexReworkDeviceHr550(IEventAggregator eventAggregator, PridanexSystemBoardStateHr550 systemBoardState, PridanexMotionControlStateHr550 motionControlState)
        {
            _eventAggregator = eventAggregator;
            _systemBoardState = systemBoardState;
            _motionControlState = motionControlState;

            // A null state is skipped here and counts as disconnected in StatePropertyChanged, so
            // the device then never reports connected.
            if (_systemBoardState != null) _systemBoardState.PropertyChanged += StatePropertyChanged;
            if (_motionControlState != null) _motionControlState.PropertyChanged += StatePropertyChanged;
        }

        private void StatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(PridanexSystemBoardStateHr550.Connected)) return;

            var connected = _systemBoardState?.Connected == true && _motionControlState?.Connected == true;
            // Only transitions are published; a Connected change on one state that leaves the
            // combined value unchanged sends nothing.
            if (connected == _connected) return;

            _connected = connected;
            _eventAggregator.Publish(new ConnectedStateChangedEvent(connected));
        }
    }
}
