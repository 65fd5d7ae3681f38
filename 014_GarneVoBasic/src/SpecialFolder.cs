using System;
using System.IO;

namespace GarneVo.Basic {
	/// <summary>
	/// Handles the specialFolder direktory
	/// </summary>
	public static class SpecialFolder {
		/// <summary>
		/// Gets the path for the home directory
		/// </summary>
		/// <returns></returns>
		public static string GetMyHomeDir() {
			// Returns null when the variable is not set.
			return Environment.GetEnvironmentVariable("USERPROFILE");
		}

		/// <summary>
		/// Gets the path for the "Documents" directory
		/// </summary>
		/// <returns></returns>
		public static string GetMyDocumentsDir() {
			// Personal is the user's Documents folder.
			return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		}

		/// <summary>
		/// Gets the path for the Temp-directory for the current user
		/// </summary>
		/// <returns></returns>
		public static string GetMyTempDir() {
			// Returns null when TEMP is not set, unlike GetTempDir.
			return Environment.GetEnvironmentVariable("TEMP");
		}

		/// <summary>
		/// Gets the path for the directory reserved for temporary use
		/// </summary>
		/// <returns></returns>
		public static string GetTempDir() {
			// Falls back through TMP, TEMP and USERPROFILE to the Windows directory, and ends with
			// a backslash.
			return Path.GetTempPath();
		}

		/// <summary>
		/// Gets the path for the directory that application data for all users
		/// </summary>
		/// <returns></returns>
		public static string GetProgramDataFolder() {
			return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		}
	}
}
