/*
 * Wraps a UserManagerErrorType value as an IErrorDefinition for the user manager's error events;
 * ErrorId, also returned by ToString, joins the enum's full type name and member name with a dot.
 */
using System;
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Enums;
using log4net;
namespace EvdeNo.HRSoftControl
{
	public class UserManagerErrorDefinition : IErrorDefinition
	{
		private readonly UserManagerErrorType _error;

		public Enum Error
		{
			get
			{
				return _error;
			}
		}

		public string ErrorId
		{
			get
			{
				return _error.GetType().ToString() + "." + _error;
			}
		}

		public override string ToString()
		{
			return ErrorId;
		}

		public UserManagerErrorDefinition(UserManagerErrorType error)
		{
			_error = error;
		}
	}
}
