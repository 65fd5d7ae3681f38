/*
 * Base for view models that raises property-change notifications and keeps validation messages per
 * property name. Derived classes assign backing fields through SetProperty, which notifies only
 * when the value really changes, and record errors through SetErrors. SetErrors raises no event
 * itself, so callers follow it with RaiseErrorsChanged. GetErrors and HasErrors read the same
 * dictionary that SetErrors writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using EvdeNo.Common.Annotations;

namespace Pridanex.HRSoft.Framework.Common.Common.Base {
  [DataContract]
  public abstract class BaseViewModel : INotifyPropertyChanged, INotifyDataErrorInfo {
    #region Constructors

    protected BaseViewModel() {
    }

    #endregion

    #region Fields

    /// <summary>
    /// Keys are property names. SetErrors stores only non-empty collections, so HasErrors counts
    /// the properties that have at least one message.
    /// </summary>
    private Dictionary<string, ICollection<string>> _validationErrors =
      new Dictionary<string, ICollection<string>>();

    #endregion

    #region Events

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Properties

    public bool HasErrors => ValidationErrors.Count > 0;

    /// <summary>
    /// Rebuilds the dictionary when the field is null, as after DataContract deserialization, which
    /// skips field initializers.
    /// </summary>
    private Dictionary<string, ICollection<string>> ValidationErrors =>
      _validationErrors ??
      (_validationErrors = new Dictionary<string, ICollection<string>>());

    #endregion

    #region Methods

    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper",
      "ExceptionNotDocumentedOptional", Justification = "Checked propertyName")]
    public IEnumerable GetErrors(string propertyName) {
      // Returns null, not an empty sequence, for a blank name or for a property with no recorded
      // errors.
      if(string.IsNullOrWhiteSpace(propertyName) || _validationErrors == null ||
         !_validationErrors.ContainsKey(propertyName)) {
        return null;
      }
      return ValidationErrors[propertyName];
    }

    /// <summary>
    ///   Notify a change in a property.
    /// </summary>
    /// <param name="propertyName">The name of the property that has changed.</param>
    [NotifyPropertyChangedInvocator]
    protected void OnPropertyChanged([CallerMemberName] string propertyName = "") {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    ///   Notify a change in the property that the expression (() => Property) names.
    /// </summary>
    protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression) {
      // Only a plain member access works: () => Title gives "Title", while any other body makes
      // the cast throw.
      OnPropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
    }

    protected void RaiseErrorsChanged(string propertyName) {
      ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper",
      "ExceptionNotDocumentedOptional", Justification = "Checked propertyName")]
    protected void SetErrors(string propertyName, ICollection<string> errors) {
      if(string.IsNullOrWhiteSpace(propertyName)) {
        return;
      }

      // Null or empty errors remove the entry, so a cleared property stops counting toward
      // HasErrors.
      if(errors != null && errors.Count > 0) {
        if(ValidationErrors.ContainsKey(propertyName)) {
          ValidationErrors[propertyName] = errors;
          return;
        }

        ValidationErrors.Add(propertyName, errors);
        return;
      }

      ValidationErrors.Remove(propertyName);
    }

    protected bool SetProperty<T>(ref T field, T value,
      [CallerMemberName] string propertyName = "") {
      // Setting 5 over 5 returns false and raises nothing. Handlers fire only after the field
      // holds the new value.
      if(EqualityComparer<T>.Default.Equals(field, value)) {
        return false;
      }
      field = value;
      OnPropertyChanged(propertyName);
      return true;
    }

    protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> propertyExpression) {
      return SetProperty(ref field, value, ((MemberExpression)propertyExpression.Body).Member.Name);
    }

    protected virtual void Validate([CallerMemberName] string memberName = "") {
    }

    #endregion
  }
}
