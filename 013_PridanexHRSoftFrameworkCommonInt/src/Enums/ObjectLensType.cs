namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    using System;

    /// <summary>
    /// Undefined is 2, not 0; the default value is Lens25X33, which is marked unsupported.
    /// </summary>
    [Serializable]
    public enum ObjectLensType : byte
    {
        /// <summary>
        /// 25mmx33mm not supported anymore
        /// </summary>
        Lens25X33 = 0,

        /// <summary>
        /// 70mmx70mm
        /// </summary>
        Lens70X70 = 1,

        /// <summary>
        /// Default value
        /// </summary>
        Undefined = 2,
    }
}
