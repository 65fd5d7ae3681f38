using System;

namespace HRSoftControl550.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default equals 7, the combination of Access, Assign and
        /// InstantiatedWithFixedConstructorSignature.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        /// <summary>
        /// WithMembers is 3, with both Itself and Members set.
        /// </summary>
        WithMembers = Itself | Members
    }

    public enum AssertionConditionType
    {
        /// <summary>Indicates that the marked parameter should be evaluated to true.</summary>
        IS_TRUE = 0,
        /// <summary>Indicates that the marked parameter should be evaluated to false.</summary>
        IS_FALSE = 1,
        /// <summary>Indicates that the marked parameter should be evaluated to null value.</summary>
        IS_NULL = 2,
        /// <summary>Indicates that the marked parameter should be evaluated to not null value.</summary>
        IS_NOT_NULL = 3,
    }

    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        /// <summary>Indicates that the marked symbol is used for reading operations</summary>
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// UpdatedContent is 6, so it also carries the ModifyExistingContent bit.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }
}
