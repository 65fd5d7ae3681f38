using System;
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Enums;

namespace EvdeNo.HRSoftControl
{
    public class ProfileManagerErrorDefinition : IErrorDefinition
    {
        #region Fields

        private readonly ProfileManagerErrorType _error;

        #endregion

        #region Init

        public ProfileManagerErrorDefinition(ProfileManagerErrorType error)
        {
            _error = error;
        }

        #endregion

        #region IErrorDefinition Members

        public Enum Error
        {
            get { return _error; }
        }

        public string ErrorId
        {
            // Full enum type name plus member, e.g.
            // "EvdeNo.HRSoftControl.Enums.ProfileManagerErrorType.CouldNotSaveDocument".
            get { return _error.GetType() + "." + _error; }
        }

        #endregion

        #region Overrides of Object

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // Logs and messages show the same id that ErrorId returns.
            return ErrorId;
        }

        #endregion
    }
}
