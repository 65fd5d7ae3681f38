namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
    /// <summary>
    /// Defines a manager for processing the solder profiles.
    /// </summary>
    public abstract class SolderManager
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SolderManager"/> class.
        /// </summary>
        protected SolderManager()
        {
        } 
        #endregion
    }
}
