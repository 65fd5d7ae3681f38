namespace CalnoMex.Annotations {
    using System;

    /// <summary>
    /// Defines the AssertionConditionType, an enumeration that is one possible type of AssertionConditionType.
    /// </summary>
    public enum AssertionConditionType {
        /// <summary>
        /// Defines the IS_TRUE value, one possible value.
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Defines the IS_FALSE value, one possible value.
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Defines the IS_NULL value, one possible value.
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Defines the IS_NOT_NULL value, one possible value.
        /// </summary>
        IS_NOT_NULL = 3
    }

    /// <summary>
    /// Defines the CollectionAccessType, an enumeration that is one possible type of CollectionAccessType.
    /// </summary>
    [Flags]
    public enum CollectionAccessType {
        /// <summary>
        /// Defines the None value, one possible instance of CollectionAccessType.
        /// </summary>
        None = 0,

        /// <summary>
        /// Defines the Read value, one possible instance of CollectionAccessType.
        /// </summary>
        Read = 1,
        /// <summary>
        /// UpdatedContent is 2 | 4 = 6, so it always carries the ModifyExistingContent bit. A
        /// HasFlag test for UpdatedContent needs both bits, and a value holding only
        /// ModifyExistingContent (2) does not match it. The bit with value 4 has no member of its
        /// own, so it must stay clear of Read (1) and ModifyExistingContent (2). C# allows the
        /// reference to ModifyExistingContent before its declaration.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4,

        /// <summary>
        /// Defines the ModifyExistingContent value, one possible instance of CollectionAccessType.
        /// </summary>
        ModifyExistingContent = 2
    }

    /// <summary>
    /// Defines the ImplicitUseKindFlags, an enumeration that is one possible type of ImplicitUseKindFlags.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags {
        /// <summary>
        /// Defines the Default value, one possible instance of ImplicitUseKindFlags.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Defines the Access value, one possible instance of ImplicitUseKindFlags.
        /// </summary>
        Access = 1 << 0,

        /// <summary>
        /// Defines the Assign value, one possible instance of ImplicitUseKindFlags.
        /// </summary>
        Assign = 1 << 1,

        /// <summary>
        /// Defines the InstantiatedWithFixedConstructorSignature value, one possible instance of ImplicitUseKindFlags.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 1 << 2,

        /// <summary>
        /// Defines the InstantiatedNoFixedConstructorSignature value, one possible instance of ImplicitUseKindFlags.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 1 << 3
    }

    /// <summary>
    /// Defines the ImplicitUseTargetFlags, an enumeration that is one possible type of ImplicitUseTargetFlags.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags {
        /// <summary>
        /// Defines the Default value, one possible instance of ImplicitUseTargetFlags.
        /// </summary>
        Default = Itself,

        /// <summary>
        /// Defines the Itself value, one possible instance of ImplicitUseTargetFlags.
        /// </summary>
        Itself = 1 << 0,

        /// <summary>
        /// Defines the Members value, one possible instance of ImplicitUseTargetFlags.
        /// </summary>
        Members = 1 << 1,
        /// <summary>
        /// WithMembers is 1 | 2 = 3. Default equals Itself (1) and so never includes Members. A
        /// target that needs both must name WithMembers, or combine both flags itself.
        /// </summary>
        WithMembers = Itself | Members
    }
}
