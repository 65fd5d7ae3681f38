/*
 * Wraps a single System.Drawing.Point so it can travel through the shared command interface, which
 * this class exposes but never transmits. The OffsetGreen setter is the one place that changes the
 * value, and it mirrors it into Parameters[0] and Result in the same step. Before any set,
 * Parameters[0] holds the point (0,0) while Result is null. SendCommand and
 * SendCommandAndWaitForResult report an error and return false, and Clone throws.
 */
namespace ImageProcessingControl.Commands
{
using System;
using System.Collections.Generic;
using System.Drawing;
using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

public class SetOffsetGreen : IPridanexCommand
{
    private Point _offsetGreen;

    public SetOffsetGreen()
    {
        IsRunning = false;
        Name = GetType().ToString();
        WaitForDone = true;
        var listParams = new List<object>();
        listParams.Add(_offsetGreen);
        Parameters = listParams;
    }

    public Point OffsetGreen
    {
        get { return _offsetGreen; }

        set
        {
            _offsetGreen = value;
            // Point is a struct, so the list slot and Result each receive a boxed copy. Changing a
            // Point obtained from the getter later does not alter what is stored here.
            Parameters[0] = _offsetGreen;
            Result = _offsetGreen;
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

    public bool WasSuccesful { get; set; }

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

    /// <summary>
    /// With no subscriber this does nothing, so the false return is the only failure signal a
    /// caller is sure to get.
    /// </summary>
    public virtual void OnErrorOccurred(CommandErrorType errorType)
    {
        if (ErrorOccurred != null)
        {
            ErrorOccurred(this, new PridanexErrorEventArgs(new EvdeNo.Common.ErrorDefinitions.CommandErrorDefinition(errorType)));
        }
    }

    #endregion
}
}
