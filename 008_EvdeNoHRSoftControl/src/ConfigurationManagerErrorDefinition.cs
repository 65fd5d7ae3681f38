/*
 * Wraps a ConfigurationManagerErrorType value as an IErrorDefinition so it can travel inside
 * PridanexErrorEventArgs. The value is fixed at construction and exposed both as an Enum and as a
 * string id, which ToString also returns.
 */
using System;
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Enums;

namespace EvdeNo.HRSoftControl
{
    public class ConfigurationManagerErrorDefinition : IErrorDefinition
    {
        private readonly ConfigurationManagerErrorType _error;

        public ConfigurationManagerErrorDefinition(ConfigurationManagerErrorType error)
        {
            _error = error;
        }

        #region Implementation of IErrorDefinition

        /// <summary>
        /// Returns the stored value boxed as System.Enum; callers must cast it back to switch on
        /// the specific member.
        /// </summary>
        public Enum Error { get { return _error; } }
        /// <summary>
        /// The full enum type name plus the member, e.g.
        /// "EvdeNo.HRSoftControl.Enums.ConfigurationManagerErrorType.SettingsDublicateFound".
        /// </summary>
        public string ErrorId { get { return _error.GetType() + "." + _error; } }

        #endregion

        public override string ToString()
        {
            return ErrorId;
        }
    }
}
