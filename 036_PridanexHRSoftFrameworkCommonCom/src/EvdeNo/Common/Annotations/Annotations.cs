// ReSharper disable once CheckNamespace
namespace EvdeNo.Common.Annotations {
  /// <summary>
  /// Values run 0 to 3 in declaration order, so reordering members changes them.
  /// </summary>
  public enum AssertionConditionType {
    /// <summary>
    ///   Indicates that marked parameter should be evaluated to true
    /// </summary>
    IS_TRUE = 0,

    /// <summary>
    ///   Indicates that marked parameter should be evaluated to false
    /// </summary>
    IS_FALSE,

    /// <summary>
    ///   Indicates that marked parameter should be evaluated to null value
    /// </summary>
    IS_NULL,

    /// <summary>
    ///   Indicates that marked parameter should be evaluated to not null value
    /// </summary>
    IS_NOT_NULL
  }

  /// <summary>
  ///   Indicates how method, constructor invocation or property access
  ///   over collection type affects content of the collection
  /// </summary>
  [System.Flags]
  public enum CollectionAccessType {
    /// <summary>
    ///   Method does not use or modify content of the collection
    /// </summary>
    None = 0,

    /// <summary>
    ///   Method only reads content of the collection but does not modify it
    /// </summary>
    Read = 1,

    /// <summary>
    ///   Method can change content of the collection but does not add new elements
    /// </summary>
    ModifyExistingContent = 2,

    /// <summary>
    ///   Method can add new elements to the collection
    /// </summary>
    UpdatedContent = ModifyExistingContent | 4
  }

  /// <summary>
  ///   Specify what is considered to be used implicitly for marked members in a class.
  /// </summary>
  [System.Flags]
  public enum ImplicitUseKindFlags {
    /// <summary>
    /// Default is Access | Assign | InstantiatedWithFixedConstructorSignature, giving 7. C# allows
    /// naming members declared below.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

    /// <summary>
    ///   Only entity marked with attribute considered used
    /// </summary>
    Access = 1,

    /// <summary>
    ///   Indicates implicit assignment to a member
    /// </summary>
    Assign = 2,

    /// <summary>
    ///   Indicates implicit instantiation of a type with fixed constructor signature.
    ///   That means any unused constructor parameters won't be reported as such.
    /// </summary>
    InstantiatedWithFixedConstructorSignature = 4,

    /// <summary>
    ///   Indicates implicit instantiation of a type
    /// </summary>
    InstantiatedNoFixedConstructorSignature = 8
  }

  /// <summary>
  ///   Specify what is considered to be used implicitly for marked members in a class.
  /// </summary>
  [System.Flags]
  public enum ImplicitUseTargetFlags {
    /// <summary>
    /// Default equals Itself, so 1. WithMembers below is 3, covering both the entity and its
    /// members.
    /// </summary>
    Default = Itself,
    Itself = 1,

    /// <summary>
    ///   Members of entity marked with attribute are considered used
    /// </summary>
    Members = 2,

    WithMembers = Itself | Members
  }

  /// <summary>
  /// Marker only. With no AttributeUsage, the defaults let it go on any target.
  /// BaseViewModel.OnPropertyChanged carries it.
  /// </summary>
  public sealed class NotifyPropertyChangedInvocatorAttribute : System.Attribute {
    public NotifyPropertyChangedInvocatorAttribute() {
    }
  }
}
