/*
 * Holds one System.Drawing.Color so it can be handed on through the shared command interface, and
 * nothing is transmitted here. Setting ComparatorColor stores the value in the field and boxes it
 * into Parameters[0] and into Result. Readers of those interface members therefore see the new
 * color only after that setter has run. The send methods only raise ErrorOccurred and return
 * false, and Clone always throws NotSupportedException.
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

public class SetComparatorColor : IPridanexCommand
{
    private Color _comparatorColor;

    public SetComparatorColor()
    {
        IsRunning = false;
        Name = GetType().ToString();
        WaitForDone = true;
        // The single slot is filled with default(Color), which is Color.Empty, while Result
        // remains null. This gives the setter a valid index 0 to overwrite.
        var listParams = new List<object>();
        listParams.Add(_comparatorColor);
        Parameters = listParams;
    }

    public Color ComparatorColor
    {
        get { return _comparatorColor; }

        set
        {
            _comparatorColor = value;
            // The setter writes by index instead of adding, so repeated sets do not grow the list.
            // If a caller has cleared the public list, this throws ArgumentOutOfRangeException.
            Parameters[0] = _comparatorColor;
            Result = _comparatorColor;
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
