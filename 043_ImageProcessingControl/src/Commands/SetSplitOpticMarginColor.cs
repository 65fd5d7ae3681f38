/*
 * Packages one System.Drawing.Color, read and written through MarginColor, for consumers that work
 * with the shared command interface's Parameters and Result members. The setter is the sync point:
 * it stores the color in the field and puts boxed copies into Parameters[0] and into Result.
 * Nothing is sent, because both send methods raise ErrorOccurred and return false.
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

public class SetSplitOpticMarginColor : IPridanexCommand
{
    private Color _marginColor;

    /// <summary>
    /// Name becomes the full type name, here
    /// ImageProcessingControl.Commands.SetSplitOpticMarginColor. WaitForDone starts as true, while
    /// TimeOutSeconds keeps its default of 0.
    /// </summary>
    public SetSplitOpticMarginColor()
    {
        IsRunning = false;
        Name = GetType().ToString();
        WaitForDone = true;
        var listParams = new List<object>();
        listParams.Add(_marginColor);
        Parameters = listParams;
    }

    public Color MarginColor
    {
        get { return _marginColor; }

        set
        {
            _marginColor = value;
            Parameters[0] = _marginColor;
            Result = _marginColor;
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

    /// <summary>
    /// Cloning is refused with NotSupportedException, so code that copies commands through the
    /// interface must catch it or construct a new instance.
    /// </summary>
    public IPridanexCommand Clone()
    {
        throw new NotSupportedException("For this command it's not allowed to clone! Please use the Instance property instead.");
    }

    public virtual void OnErrorOccurred(CommandErrorType errorType)
    {
        // The null test skips raising the event when no handler is attached.
        if (ErrorOccurred != null)
        {
            ErrorOccurred(this, new PridanexErrorEventArgs(new EvdeNo.Common.ErrorDefinitions.CommandErrorDefinition(errorType)));
        }
    }

    #endregion
}
}
