/*
 * Stores one System.Drawing.Size and presents it through the shared command interface as
 * Parameters[0] and Result, and no transmission happens in this class. Only the Margin setter
 * keeps the field, the list slot and Result aligned. Assigning Parameters[0] directly therefore
 * leaves Margin and Result stale. Clone always throws NotSupportedException, so each instance has
 * to be created with the constructor.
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

public class SetSplitOpticMargin : IPridanexCommand
{
    private Size _margin;

    /// <summary>
    /// This seeds Parameters with default(Size), a width and height of 0, so the setter has an
    /// index 0 to replace. Result stays null until the first assignment.
    /// </summary>
    public SetSplitOpticMargin()
    {
        IsRunning = false;
        Name = GetType().ToString();
        WaitForDone = true;
        var listParams = new List<object>();
        listParams.Add(_margin);
        Parameters = listParams;
    }

    public Size Margin
    {
        get { return _margin; }

        set
        {
            _margin = value;
            Parameters[0] = _margin;
            Result = _margin;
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
        // Nothing is sent. ErrorOccurred is raised with CouldNotSetParameterToProtocol and false is returned,
        // and nothing at all happens if no handler is attached.
        OnErrorOccurred(CommandErrorType.CouldNotSetParameterToProtocol);
        return false;
    }

    [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
    public bool SendCommandAndWaitForResult()
    {
        // The outcome is the same as SendCommand: an error event with
        // CouldNotSetParameterToProtocol and a return of false, and the method returns at once
        // without waiting.
        OnErrorOccurred(CommandErrorType.CouldNotSetParameterToProtocol);
        return false;
    }

    public IPridanexCommand Clone()
    {
        throw new NotSupportedException("For this command it's not allowed to clone! Please use the Instance property instead.");
    }

    public virtual void OnErrorOccurred(CommandErrorType errorType)
    {
        if (ErrorOccurred != null)
        {
            // The sender is this command, and the arguments wrap errorType in a
            // CommandErrorDefinition.
            ErrorOccurred(this, new PridanexErrorEventArgs(new EvdeNo.Common.ErrorDefinitions.CommandErrorDefinition(errorType)));
        }
    }

    #endregion
}
}
