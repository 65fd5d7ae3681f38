namespace Pridanex.HRSoft.Framework.Common.Interfaces.Others
{
    /// <summary>
    /// The <see cref="IDatabaseConnectionData"/> interface definition.
    /// </summary>
    public interface IDatabaseConnectionData
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the Database.
        /// </summary>
        string Database { get; set; }

        /// <summary>
        /// Gets or sets the DatabaseServerInstance.
        /// </summary>
        string DatabaseServerInstance { get; set; }

        /// <summary>
        /// Gets or sets the Password.
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// Gets or sets the Username.
        /// </summary>
        string Username { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Clones this object in terms of deep cloning.
        /// </summary>
        /// <returns>The <see cref="IDatabaseConnectionData"/>.</returns>
        IDatabaseConnectionData Clone();

        /// <summary>
        /// Gets DbConnectionString.
        /// </summary>
        /// <returns>The <see cref="string"/>.</returns>
        string GetDbConnectionString();

        /// <summary>
        /// Validates the input data.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        bool IsValid();

        #endregion
    }
}
