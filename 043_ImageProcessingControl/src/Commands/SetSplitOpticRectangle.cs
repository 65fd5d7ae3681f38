/*
 * Keeps a single System.Drawing.Size, exposed as Rectangle, and hands it to interface consumers as
 * Parameters[0] and Result. Reading Parameters[0] before the setter runs gives the default size of
 * 0 by 0 while Result is still null, so Rectangle should be set first. The class sends nothing:
 * its send methods report CouldNotSetParameterToProtocol and return false, and Clone throws.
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

public class SetSplitOpticRectangle : IPridanexCommand
{
    private Size _rectangle;

    public SetSplitOpticRectangle()
    {
        IsRunning = false;
        Name = GetType().ToString();
        WaitForDone = true;
        var listParams = new List<object>();
        listParams.Add(_rectangle);
        Parameters = listParams;
    }

    public Size Rectangle
    {
        get { return _rectangle; }

        set
        {
            // All three writes happen on each set. For example, assigning new Size(640, 480) makes
            // Rectangle, Parameters[0] and Result all report 640 by 480.
            _rectangle = value;
            Parameters[0] = _rectangle;
            Result = _rectangle;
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
        // If no handler is attached, the call only returns false.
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
        // This throws on every call, so new instances come only from the constructor.
        throw new NotSupportedException("For this command it's not allowed to clone! Please use the Instance property instead.");
    }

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
