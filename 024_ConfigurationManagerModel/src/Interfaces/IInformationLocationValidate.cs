namespace ConfigurationManagerModel.Interfaces
{
    public interface IInformationLocationValidate
    {
        /// <summary>
        /// Check Whether the information location is valid
        /// </summary>
        /// <param name="infoLocation"></param>
        /// <returns></returns>
        bool IsInformationLocationValid(string infoLocation);

        /// <summary>
        /// Creates an empty file at the path and truncates any existing content.
        /// </summary>
        void CreateFileDirectory(string orignalPath);
    }
}
