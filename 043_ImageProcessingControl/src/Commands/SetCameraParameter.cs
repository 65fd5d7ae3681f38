/*
 * Carries one ICameraParameter object through the shared command interface without transmitting
 * it. The value enters only through the CameraParameter setter, which puts the same reference into
 * the backing field, into Parameters[0] and into Result, so the three agree only when callers go
 * through that property. Neither send method does any work: each raises ErrorOccurred with
 * CouldNotSetParameterToProtocol and returns false, and Clone throws NotSupportedException.
 */
namespace ImageProcessingControl.Commands
{
using System;
using System.Collections.Generic;
using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

using ImageProcessingControl.Interfaces;

public class SetCameraParameter : IPridanexCommand
{
    private ICameraParameter _cameraParameter;

    /// <summary>
    /// Parameters starts with exactly one slot holding the field's current value, which is null at
    /// this point, because the setter replaces index 0 rather than adding to the list.
    /// </summary>
    public SetCameraParameter()
    {
        IsRunning = false;
        // GetType().ToString() gives the namespace-qualified name, here
        // ImageProcessingControl.Commands.SetCameraParameter.
        Name = GetType().ToString();
        WaitForDone = true;
        var listParams = new List<object>();
        listParams.Add(_cameraParameter);
        Parameters = listParams;
    }

    public ICameraParameter CameraParameter
    {
        get { return _cameraParameter; }

        set
        {
            _cameraParameter = value;
            Parameters[0] = _cameraParameter;
            // Result stays null until this setter first runs, and assigning null here leaves all
            // three null.
            Result = _cameraParameter;
        }
    }

    #region Common Command Implementations

    public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

    public string Name { get; private set; }

    [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
    public IPridanexComponentConnection Connection { get; set; }

    [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
    public IProtocol Protocol { get; set; }

    public List<object> Parameters { get; private set; }

    public bool IsRunning { get; set; }

    public bool WasSuccesful { get; private set; }

    public int TimeOutSeconds { get; set; }

    public bool WaitForDone { get; set; }

    public object Result { get; private set; }

    [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
    public bool SendCommand()
    {
        OnErrorOccurred(CommandErrorType.CouldNotSetParameterToProtocol);
        return false;
    }

    [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
    public bool SendCommandAndWaitForResult()
    {
        OnErrorOccurred(CommandErrorType.CouldNotSetParameterToProtocol);
        return false;
    }

    public IPridanexCommand Clone()
    {
        throw new NotSupportedException("For this command it's not allowed to clone! Please use the Instance property instead.");
    }

    protected virtual void OnErrorOccurred(CommandErrorType errorType)
    {
        if (ErrorOccurred != null)
        {
            ErrorOccurred(this, new PridanexErrorEventArgs(new EvdeNo.Common.ErrorDefinitions.CommandErrorDefinition(errorType)));
        }
    }

    #endregion
}
}
