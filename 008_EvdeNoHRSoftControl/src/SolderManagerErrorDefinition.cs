/*
 * Wraps a SolderManagerErrorType value as an IErrorDefinition, exposing it as a plain Enum and as
 * an id of the enum's full type name, a dot and the member name.
 */
using System;
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Enums;
namespace EvdeNo.HRSoftControl
{
	public class SolderManagerErrorDefinition : IErrorDefinition
	{
		private readonly SolderManagerErrorType _error;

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
				return _error.GetType() + "." + _error;
			}
		}

		public override string ToString()
		{
			return ErrorId;
		}

		public SolderManagerErrorDefinition(SolderManagerErrorType error)
		{
			_error = error;
		}
	}
}
