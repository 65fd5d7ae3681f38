/*
 * Asks the protocol for one motor's error entry and keeps the answer. The constructor puts the
 * motor number and the index into Parameters, and the setters keep those positions in step with
 * the fields. SetResultValues unpacks a key/value reply into Index and Error, or reports a
 * protocol error.
 */
namespace EvdeNo.MotionControl.Commands
{
    using System;
    using System.Collections;
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    public class GetMotorError : MotionControlCommand
    {
        #region Static Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        private int _index;

        private byte _motorNumber;

        #endregion

        #region Constructors and Destructors

        public GetMotorError()
        {
            // Order matters: the motor number has to sit at slot 0 and the index at slot 1,
            // because those are the positions the MotorNumber and Index setters overwrite.
            // Swapping these lines would send each value in the other's place.
            this.Parameters.Add(this._motorNumber);
            this.Parameters.Add(this._index);
        }

        #endregion

        #region Public Properties

        public Enum Error { get; private set; }

        public byte MotorNumber
        {
            get
            {
                return this._motorNumber;
            }

            set
            {
                this._motorNumber = value;
                this.Parameters[0] = this._motorNumber;
            }
        }

        public int Index
        {
            get
            {
                return this._index;
            }

            set
            {
                this._index = value;
                this.Parameters[1] = this._index;
            }
        }

        #endregion

        #region Methods

        public override IPridanexCommand Clone()
        {
            // Index is copied, so the clone requests the same entry.
            GetMotorError command = new GetMotorError { MotorNumber = this.MotorNumber, Index = this.Index, Error = this.Error };
            this.SetBaseProperiesForThatClone(command);
            return command;
        }

        protected override void SetResultValues()
        {
            _logger.Debug("Try to set properies from protocol.");
            var result = this.Protocol.GetResult(this);
            if (result is DictionaryEntry)
            {
                var entry = (DictionaryEntry)result;
                // The reply's Value becomes Error and its Key becomes Index. Going through the
                // Index setter also rewrites Parameters[1]. A key that is not a boxed int throws
                // InvalidCastException here.
                this.Error = (Enum)entry.Value;
                this.Index = (int)entry.Key;
                this.Result = this.Error;
            }
            else
            {
                // A null result, or any type other than DictionaryEntry, ends up here, and Error
                // and Result keep their earlier values.
                this.OnErrorOccurred(CommandErrorType.CouldNotGetRightResultFromProtocol);
            }
        }

        #endregion
    }
}
