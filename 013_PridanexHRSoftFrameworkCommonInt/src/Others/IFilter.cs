namespace Pridanex.HRSoft.Framework.Common.Interfaces.Others
{
    /// <summary>
    /// The <see cref="IFilter"/> interface definition.
    /// </summary>
    public interface IFilter
    {
        #region Public Methods and Operators

        /// <summary>
        /// The Clear.
        /// </summary>
        void Clear();

        /// <summary>
        /// The Filter.
        /// </summary>
        /// <param name="newValue">
        /// The new value.
        /// </param>
        /// <returns>
        /// The <see cref="float"/>.
        /// </returns>
        float Filter(float newValue);

        #endregion
    }
}
