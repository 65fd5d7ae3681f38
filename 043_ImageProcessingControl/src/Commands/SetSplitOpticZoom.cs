namespace ImageProcessingControl.Commands
{
using System;
using System.Collections.Generic;
using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

/// <summary>
///     The set split optic zoom.
/// </summary>
public class SetSplitOpticZoom : IPridanexCommand
{
    private double _splitOpticZoom;

    /// <summary>
    ///     Initializes a new instance of the <see cref="SetSplitOpticZoom" /> class.
    /// </summary>
    public SetSplitOpticZoom()
    {
        // IsRunning starts false and WaitForDone true. TimeOutSeconds and WasSuccesful keep their
        // defaults of 0 and false.
        IsRunning = false;
        // GetType() gives the runtime type, so Name is the full name with namespace, e.g.
        // "ImageProcessingControl.Commands.SetSplitOpticZoom", and a subclass gets its own name.
        Name = GetType().ToString();
        WaitForDone = true;
        // One slot holding 0.0 is added so the SplitOpticZoom setter can write Parameters[0]. With
        // an empty list that write throws ArgumentOutOfRangeException.
        var listParams = new List<object>();
        listParams.Add(_splitOpticZoom);
        Parameters = listParams;
    }

    #region Common Command Implementations

    /// <summary>
    ///     Gets or sets the SplitOpticZoom.
    /// </summary>
    public double SplitOpticZoom
    {
        get { return _splitOpticZoom; }

        set
        {
            _splitOpticZoom = value;
            // The double is boxed into the list as a copy, so the slot must be rewritten on every
            // set. Result is null until the first set and then equals the value stored here.
            Parameters[0] = _splitOpticZoom;
            Result = _splitOpticZoom;
        }
    }

    /// <summary>
    ///     Occurs when [error occurred].
    /// </summary>
    public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

    /// <summary>
    ///     Gets the name.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    ///     Gets or sets the connection.
    /// </summary>
    [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
    public IPridanexComponentConnection Connection { get; set; }

    /// <summary>
    ///     Gets or sets the protocol.
    /// </summary>
    [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
    public IProtocol Protocol { get; set; }

    /// <summary>
    ///     Gets the parameters.
    /// </summary>
    public List<object> Parameters { get; private set; }

    /// <summary>
    ///     Gets or sets a value indicating whether this instance is running.
    /// </summary>
    public bool IsRunning { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether this instance was succesful.
    /// </summary>
    public bool WasSuccesful { get; set; }

    /// <summary>
    ///     Gets or sets the time out seconds.
    /// </summary>
    public int TimeOutSeconds { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [wait for done].
    /// </summary>
    public bool WaitForDone { get; set; }

    /// <summary>
    ///     Gets the result.
    /// </summary>
    public object Result { get; private set; }

    /// <summary>
    ///     The send command.
    /// </summary>
    /// <returns>
    ///     The System.Boolean.
    /// </returns>
    [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
    public bool SendCommand()
    {
        // Nothing is sent: the error event fires with CouldNotSetParameterToProtocol and false is returned,
        // without an exception.
        OnErrorOccurred(CommandErrorType.CouldNotSetParameterToProtocol);
        return false;
    }

    /// <summary>
    ///     The send command and wait for result.
    /// </summary>
    /// <returns>
    ///     The System.Boolean.
    /// </returns>
    [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
    public bool SendCommandAndWaitForResult()
    {
        OnErrorOccurred(CommandErrorType.CouldNotSetParameterToProtocol);
        return false;
    }

    /// <summary>
    ///     Clones this instance.
    /// </summary>
    /// <returns>
    ///     An instance of IPridanexCommand
    /// </returns>
    /// <exception cref="NotSupportedException">
    ///     For this command it's not allowed to clone! Please
    ///     use the Instance property instead.
    /// </exception>
    public IPridanexCommand Clone()
    {
        throw new NotSupportedException("For this command it's not allowed to clone! Please use the Instance property instead.");
    }

    /// <summary>
    ///     The on error occurred.
    /// </summary>
    /// <param name="errorType">
    ///     The error type.
    /// </param>
    public virtual void OnErrorOccurred(CommandErrorType errorType)
    {
        // With no subscribers the error is dropped.
        if (ErrorOccurred != null)
        {
            ErrorOccurred(this, new PridanexErrorEventArgs(new EvdeNo.Common.ErrorDefinitions.CommandErrorDefinition(errorType)));
        }
    }

    #endregion
}
}
