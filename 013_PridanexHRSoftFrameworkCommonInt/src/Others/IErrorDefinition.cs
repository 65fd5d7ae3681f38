namespace Pridanex.HRSoft.Framework.Common.Interfaces.Others
{
    using System;

    /// <summary>
    /// The <see cref="IErrorDefinition"/> interface definition.
    /// </summary>
    public interface IErrorDefinition
    {
        #region Public Properties

        /// <summary>
        /// Gets the error as <see cref="Enum"/>.
        /// </summary>
        Enum Error { get; }

        /// <summary>
        /// Gets the as string visible namn or id.
        /// </summary>
        string ErrorId { get; }

        #endregion
    }
}
