using System.IO;
using System.Text.RegularExpressions;
using ConfigurationManagerModel.Interfaces;

namespace ConfigurationManagerModel.Classes
{
    public class InformationLocationValidateService : IInformationLocationValidate
    {
        /// <summary>
        /// Accepts only drive-letter paths whose parent folder exists. For example, "C:\Logs\a.txt"
        /// passes only if C:\Logs exists, and "\\server\share" fails.
        /// </summary>
        public bool IsInformationLocationValid(string path)
        {
            if (path == null || path.Length < 3)
                return false;
            var driveRootRegex = new Regex(@"^[a-zA-Z]:\\$"); //this works for "C:\\"
            // The first three characters must be a letter, a colon and a backslash.
            if (!driveRootRegex.IsMatch(path.Substring(0, 3)))
                return false; //the drive (eg C:\\) isn't valid.

            var invalidPathChars = new string(Path.GetInvalidPathChars());
            invalidPathChars += @":/?*""";
            var containsABadCharacter = new Regex("[" + Regex.Escape(invalidPathChars) + "]");
            // After the root, a colon, slash, '?', '*', quote or any invalid path character
            // rejects the path.
            if (containsABadCharacter.IsMatch(path.Substring(3, path.Length - 3)))
                return false; //the path contains a bad character

            //this checks the path up until the filename to see if the directory exists
            var checkPath = Path.GetDirectoryName(path);
            // GetDirectoryName returns null for a bare root such as "C:\", so that passes without
            // an existence check.
            if (checkPath != null)
            {
                var di = new DirectoryInfo(checkPath);
                if (!di.Exists)
                {
                    return false;
                }
            }
            return true;
        }
        public void CreateFileDirectory(string orignalPath)
        {
            // Creates an empty file at the path and truncates any existing one. The parent folder
            // must already exist.
            using (File.Create(orignalPath))
            {
            }
        }
    }
}
