using System;
using System.Collections.Generic;
using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using ImageProcessingControl.Events;
using ImageProcessingControl.Interfaces;

namespace ImageProcessingControl.Commands 
{
    /// <summary>
    /// Command um ablesen die Comparator Parameter zu bekommen.
    /// </summary>
    public class GetComparatorParameter: IPridanexCommand
    {
        #region Private Members

        private static GetComparatorParameter _instance;

        /// <summary>
        /// Comparator Parameter.
        /// </summary>
        private IComparatorParameter _comparatorParameter;
        private bool _infoOn;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        private GetComparatorParameter()
        {
            IsRunning   = false;
            // Gives the full type name, "ImageProcessingControl.Commands.GetComparatorParameter".
            Name        = GetType().ToString();
            WaitForDone = true;
            // Slot 0 holds the comparator parameter and slot 1 the info-mode flag. Both setters
            // write by index, so this list must keep exactly these two entries in this order. The
            // fields still hold their defaults here, so the list starts as null and false.
            Parameters  = new List<object> {_comparatorParameter, _infoOn};
        }

        #endregion Constructors

        #region Accessor Properties/Methods

        /// <summary>
        /// Lazy initialized Singleton
        /// </summary>
        public static GetComparatorParameter Instance
        {
            // Built on first read and then cached, so every caller shares one object and sees the
            // settings earlier callers left on it.
            get { return _instance ?? (_instance = new GetComparatorParameter()); }
        }

        /// <summary>
        /// Comparator Parameter.
        /// </summary>
        public IComparatorParameter ComparatorParameter
        {
            get
            {
                return _comparatorParameter;
            }
            set
            {
                // Assigning raises no event; listeners hear of changes only through
                // ParameterChanged.
                _comparatorParameter = value;
                // The list does not read the field back, so each assignment is copied into slot 0
                // to keep the two in step.
                Parameters[0] = _comparatorParameter;

                // Result is assigned only here, so it always equals the last value given to
                // ComparatorParameter, null included. It stays null until the first assignment.
                Result = _comparatorParameter;
            }
        }

        /// <summary>
        ///  Gibt an, ob der Info-Modus aktiv ist.
        /// </summary>
        public bool InfoOn
        {
            get { return _infoOn; }
            set 
            {
                _infoOn = value;
                // The bool is boxed into the list, so slot 1 follows the field only through this
                // setter.
                Parameters[1] = _infoOn;
            }
        }

        #region ParameterChanged

        /// <summary>
        /// Event, das gefeuert wird, wenn sich Parameter geändert haben
        /// </summary>
        public event EventHandler<ComparatorParameterEventArgs> ComparatorParameterChanged;

        /// <summary>
        /// Löst das Event <see cref="E:ComparatorParameterChanged" /> aus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        protected internal void OnComparatorParameterChanged(object sender, ComparatorParameterEventArgs e)
        {
            // Copying the delegate first stops a handler removed between the check and the call
            // from causing a null dereference.
            var handler = ComparatorParameterChanged;
            // The sender argument is ignored; listeners always see this instance as sender.
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Methode, die aufgerufen wird, wenn sich Parameter geändert haben.
        /// </summary>
        /// <param name="sender">Objekt, das den Aufruf tätigt</param>
        /// <param name="e">EventArgs mit zusätzlichen Informationen oder eine leere EventArgs</param>
        public void ParameterChanged(object sender, ComparatorParameterEventArgs e)
        {
            // Matches EventHandler<ComparatorParameterEventArgs>, so it can be attached to another
            // object's event and forward e unchanged. The stored ComparatorParameter is not
            // updated from e.
            OnComparatorParameterChanged(this, e);
        }

        #endregion ParameterChanged

        #endregion Accessor Properties/Methods

        #region Implementation of IPridanexCommand

        #region public Members

        /// <summary>
        ///  Gibt an, ob der Befehl an einer anderen Stelle in der Anwendung aktiv ist.
        /// </summary>
        public bool IsActive { get; set; }

        #region ErrorOccurred

        /// <summary>
        /// Wird ausgelöst, wenn ein interner Fehler/Status auftritt
        /// </summary>
        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        /// <summary>
        /// Löst das Event <see cref="ErrorOccurred" /> aus.
        /// </summary>
        /// <param name="errorType">Typ des DatenErfassungFehlers</param>
        public virtual void OnErrorOccurred(CommandErrorType errorType)
        {
            var handler = ErrorOccurred;
            if (handler != null) handler(this, new PridanexErrorEventArgs(new CommandErrorDefinition(errorType)));
        }

        #endregion ErrorOccurred

        #region Name

        /// <summary>
        /// Gibt die Bezeichung des Befehls an.
        /// </summary>
        public string Name { get; private set; }

        #endregion Name

        #region Connection

        /// <summary>
        /// Gibt bzw. setzt eine Verbindung der Klasse <see cref="PridanexComponentConnection{PridanexCommand}"/>
        /// </summary>
        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public IPridanexComponentConnection Connection { get; set; }

        #endregion Connection

        #region Protocol

        /// <summary>
        /// Gibt das verwendete Protokoll an
        /// </summary>
        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public IProtocol Protocol { get; set; }

        #endregion Protocol

        #region Parameters

        /// <summary>
        /// Gibt die zum Befehl gehörigen Parameter an.
        /// </summary>
        public List<object> Parameters { get; private set; }

        #endregion Parameters

        #region IsRunning

        /// <summary>
        /// Gibt an, ob der Befehl gesendet, aber noch nicht fertig bearbeitet wurde.
        /// </summary>
        public bool IsRunning { get; set; }

        #endregion IsRunning

        #region WasSuccessful

        /// <summary>
        /// Gibt an, ob der letzte Befehl erfolgreich durchgeführt wurde.
        /// </summary>
        public bool WasSuccesful { get; set; }

        #endregion WasSuccessful

        #region TimeOutSeconds

        /// <summary>
        /// Gibt die maximale Ausführungszeit in Sekunden des Befehls beim warten auf eine Antwort an. 0 bedeutet unendlich lange Ausführungszeit, -1 bedeutet Antwort wird nicht benötigt.
        /// </summary>
        public int TimeOutSeconds { get; set; }

        #endregion TimeOutSeconds

        #region WaitForDone

        /// <summary>
        /// Gibt bzw. setzt einen Wert, ob der Befehl warten soll bis das Zielgerät die Übertragung bestätigt.
        /// </summary>
        public bool WaitForDone { get; set; }

        #endregion WaitForDone

        #region Result

        /// <summary>
        /// Gibt das Ergebnis (z.B. die Antwort des Zielgeräts) an.
        /// </summary>
        public object Result { get; private set; }

        #endregion Result

        #region SendCommand

        /// <summary>
        /// Sendet den Befehl an das Zielgerät
        /// </summary>
        /// <returns>true, wenn der Befehl geschickt wurde, ansonsten false</returns>
        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public bool SendCommand()
        {
            // Always reports MethodeNotSupportedForThisCommand and returns false; nothing is sent and Result is
            // left as it was.
            OnErrorOccurred(CommandErrorType.MethodeNotSupportedForThisCommand);
            return false;
        }

        #endregion SendCommand

        #region SendCommandAndWaitForResult

        /// <summary>
        /// Sendet den Befehl an das Zielgerät und wartet auf eine Antwort
        /// </summary>
        /// <returns>true, wenn der Befehl geschickt wurde, ansonsten false</returns>
        [Obsolete("Diese Funktion sollte nicht verwendet werden!")]
        public bool SendCommandAndWaitForResult()
        {
            OnErrorOccurred(CommandErrorType.MethodeNotSupportedForThisCommand);
            return false;
        }

        #endregion SendCommandAndWaitForResult

        #region Clone

        /// <summary>
        /// Erstellt einen Klon des Befehls.
        /// </summary>
        /// <returns>Klon des Befehls</returns>
        public IPridanexCommand Clone()
        {
            // A clone would be a second holder whose settings drift from the shared one, so this
            // always throws.
            throw new NotSupportedException("For this command it's not allowed to clone! Please use the Instance property instead.");
        }

        #endregion Clone

        #endregion public Members

        #endregion Implementation of IPridanexCommand
    }
}
