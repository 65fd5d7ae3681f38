using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace GarneVo.Basic {
  public static class FileUtil {

    /// <summary>
    /// Gibt die Unterordner als List (einzelne Ordnernamen) zur√ºck
    /// </summary>
    /// <param name="folder">der zu untersuchende Ordner</param>
    /// <returns>eingelesene Unterordner</returns>
    public static List<String> GetSubfolders(string folder) {
      var subFolders = new List<String>();
      DirectoryInfo dir = new DirectoryInfo(folder);
      if (dir.Exists) {
        string[] allAvailableSubfolders = Directory.GetDirectories(folder);
        subFolders.AddRange(
          from sub in allAvailableSubfolders
          select new FileInfo(sub)
          into sub_fi
          select sub_fi.Name);
      }
      return subFolders;
    }

    #region get Dateinamen

    /// <summary>
    /// Gibt alle Dateien im Verzeichins <paramref name="sFolder"/> mit der Extension <paramref name="sFileExtension"/> als Liste zur√ºck
    /// </summary>
    /// <param name="sFolder">Verzeichnis in welchem gesucht werden soll</param>
    /// <param name="sFileExtension">Die Extension der gesuchten Datein</param>
    /// <returns>Liste mit gefundenen Dateien</returns>
    public static List<String> GetFolderFileList(String sFolder, String sFileExtension) {
      var fileNames = new List<String>();
      try {
        var dirinfo = new DirectoryInfo(sFolder);
        var files = dirinfo.GetFiles("*." + sFileExtension);
        fileNames.AddRange(from fi in files select Path.Combine(sFolder, fi.Name));
      }
      catch (Exception) {
      }

      return fileNames;
    }

    /// <summary>
    /// Gibt alle Dateien im Verzeichins <paramref name="sFolder"/> mit der Extension <paramref name="sFileExtension"/> als Liste zur√ºck, welche ab dem Datum <paramref name="dateStart"/> editiert/erstellt wurden
    /// </summary>
    /// <param name="sFolder">Verzeichnis in welchem gesucht werden soll</param>
    /// <param name="sFileExtension">Die Extension der gesuchten Datein</param>
    /// <param name="dateStart">Startdatum</param>
    /// <returns>Liste mit gefundenen Dateien</returns>
    public static List<String> GetFolderFileListFromDateStart(String sFolder, String sFileExtension, DateTime dateStart) {
      var fileNames = new List<String>();
      try {
        var dirinfo = new DirectoryInfo(sFolder);
        var files = dirinfo.GetFiles("*." + sFileExtension);
        fileNames.AddRange(from fi in files
                       where
                       DateTime.Compare(dateStart, fi.CreationTime) < 0 ||
                       DateTime.Compare(dateStart, fi.LastWriteTime) < 0
                       select Path.Combine(sFolder, fi.Name));
      }
      catch (Exception) {
      }

      return fileNames;
    }

    /// <summary>
    /// Gibt alle Dateien im Verzeichins <paramref name="sFolder"/> mit der Extension <paramref name="sFileExtension"/> als Liste zur√ºck, welche bis (inkl) dem Datum <paramref name="dateEnd"/> editiert/erstellt wurden
    /// </summary>
    /// <param name="sFolder">Verzeichnis in welchem gesucht werden soll</param>
    /// <param name="sFileExtension">Die Extension der gesuchten Datein</param>
    /// <param name="dateEnd">Endedatum</param>
    /// <returns>Liste mit gefundenen Dateien</returns>
    public static List<String> GetFolderFileListUntilDateEnd(String sFolder, String sFileExtension, DateTime dateEnd) {
      var fileNames = new List<String>();
      try {
        var dirinfo = new DirectoryInfo(sFolder);
        var files = dirinfo.GetFiles("*." + sFileExtension);
        fileNames.AddRange(from fi in files
                       where
                       DateTime.Compare(dateEnd, fi.CreationTime) >= 0 ||
                       DateTime.Compare(dateEnd, fi.LastWriteTime) >= 0
                       select Path.Combine(sFolder, fi.Name));
      }
      catch (Exception) {
      }

      return fileNames;
    }

    #endregion

    #region RenameFile
    /// <summary>
    /// Besteht die Datei sOldFileName, so wird sie in "umbenennung in der Verzeichnis von sOldFileName mit dem NAmen in sNewFileName
    /// Eingabeparameter sind der Name inklusive Pfad (!!) f√ºr die alte und die neue Datei
    /// </summary>
    /// <param name="sOldFileName"></param>
    /// <param name="sNewFileName"></param>
    /// <returns>den gesamten Pfad der neuen Datei</returns>
    public static String RenameFile(String sOldFileName, String sNewFileName) {
      String newName;
      var info = new FileInfo(sOldFileName);
      try {
        newName = Path.Combine(info.DirectoryName, Path.GetFileName(sNewFileName));
        File.Move(sOldFileName, newName);
      }
      catch (Exception) {
        newName = String.Empty;
      }
      return newName;
    }
    #endregion

    #region Copy Files/Folder/Delete
    /// <summary>
    /// Kopiert Datei von <paramref name="sSourceFile"/> (mit Pfad) nach <paramref name="sTargetFile"/> (mit Pfad)
    /// </summary>
    /// <param name="sSourceFile"></param>
    /// <param name="sTargetFile"></param>
    /// <returns>Status der Aktion</returns>
    public static bool CopyFile(String sSourceFile, String sTargetFile) {
      try {
        File.Copy(sSourceFile, sTargetFile);
      }
      catch (Exception) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Kopiert alle eigent√ºmlichen Datein von <see cref="sourceFolder"/> nach <see cref="targetFolder"/> (Der Ordnername wird bei <see cref="sourceFolder"/> nicht angeh√§ngt!)
    /// <see cref="bCleanSourceFolders"/> entscheidet, ob im alten Verzeichnis aufger√§umt werden soll.
    /// </summary>
    /// <remarks>
    /// Ab PowerChar workflow 3.7.3 werden alle Unterordner mit kopiert. Datei <see cref="CopyFolderAndSubfolder"/> hinzugef√ºgt.
    /// </remarks>
    /// <param name="sourceFolder"></param>
    /// <param name="targetFolder"></param>
    /// <param name="bCleanSourceFolders">If true, each copied file is deleted from the source folder and, if every copy succeeded, all files remaining in it afterwards</param>
    /// <returns>Status der Aktion</returns>
    public static bool CopyFolderAndSubfolder(string sourceFolder, string targetFolder, bool bCleanSourceFolders) {
      bool bOk = CopyFolder(sourceFolder, targetFolder, bCleanSourceFolders);
      foreach (var subfolder in Directory.GetDirectories(sourceFolder)) {
        string newTargetFolder = subfolder.Replace(sourceFolder, targetFolder);
        bOk &= CopyFolderAndSubfolder(subfolder, newTargetFolder, bCleanSourceFolders);
      }
      return bOk;
    }

    /// <summary>
    /// Kopiert alle eigent√ºmlichen Datein von <see cref="sourceFolder"/> nach <see cref="targetFolder"/> (Der Ordnername wird bei <see cref="sourceFolder"/> nicht angeh√§ngt!)
    /// <see cref="bCleanSourceFolder"/> entscheidet, ob im alten Verzeichnis aufger√§umt werden soll.
    /// </summary>
    /// <remarks>
    /// Bei Aufrufen der Methode, sollte noch <see cref="CopyFolderAndSubfolder"/> ùberlegt werden.
    /// </remarks>
    /// <param name="sourceFolder"></param>
    /// <param name="targetFolder"></param>
    /// <param name="bCleanSourceFolder">If true, each copied file is deleted from the source folder and, if every copy succeeded, all files remaining in it afterwards</param>
    /// <returns>Status der Aktion</returns>
    public static bool CopyFolder(string sourceFolder, string targetFolder, bool bCleanSourceFolder) {
      if (!Directory.Exists(targetFolder)) {
        Directory.CreateDirectory(targetFolder);
      }
      bool bOk = true;
      var files = Directory.GetFiles(sourceFolder);
      foreach (var sourceFile in files) {
        var targetFile = Path.Combine(targetFolder, Path.GetFileName(sourceFile));
        try {
          File.Delete(targetFile);
          File.Copy(sourceFile, targetFile, true);
          if (bCleanSourceFolder) {
            File.Delete(sourceFile);
          }
        }
        catch (Exception) {
          bOk = false;
        }
      }
      if (bCleanSourceFolder && bOk) {
        DeleteAllFilesFromFolder(sourceFolder);
      }
      return bOk;
    }

    /// <summary>
    /// Kopiert alle eigent√ºmlichen Datein von <see cref="sourceFolder"/> nach <see cref="targetFolder"/> (Der Ordnername wird bei <see cref="sourceFolder"/> nicht angeh√§ngt!)
    /// </summary>
    /// <param name="sourceFolder"></param>
    /// <param name="targetFolder"></param>
    /// <returns>Status der Aktion</returns>
    public static bool CopyFolderContents(string sourceFolder, string targetFolder) {
      bool bOk = true;
      if (!Directory.Exists(targetFolder)) {
        Directory.CreateDirectory(targetFolder);
      }
      var files = Directory.GetFiles(sourceFolder);
      foreach (var sourceFile in files) {
        string targetFile = Path.Combine(targetFolder, Path.GetFileName(sourceFile));
        try {
          File.Delete(targetFile);
          File.Copy(sourceFile, targetFile, true);
        }
        catch (Exception) {
          bOk = false;
        }
      }
      return bOk;
    }

    /// <summary>
    /// CleanUps all FileNames in the files List
    /// </summary>
    /// <param name="files"></param>
    /// <returns></returns>
    public static bool CleanUpFiles(List<String> files) {
      return files.Aggregate(true, (current, sFileName) => current & DeleteFile(sFileName));
    }

    /// <summary>
    /// L√∂sche alle Dateien aus <see cref="directoryPath"/>
    /// </summary>
    /// <param name="directoryPath"></param>
    /// <returns></returns>
    public static bool DeleteAllFilesFromFolder(String directoryPath) {
      string[] files = Directory.GetFiles(directoryPath);
      return files.Aggregate(true, (current, sFileName) => current & DeleteFile(sFileName));
    }

    /// <summary>
    /// Datei am Pfad <paramref name="sFile"/> l√∂schen
    /// </summary>
    /// <param name="sFile"></param>
    /// <returns></returns>
    public static bool DeleteFileOnExist(String sFile) {
      return !File.Exists(sFile) || DeleteFile(sFile);
    }

    /// <summary>
    /// Datei am Pfad <paramref name="sFile"/> l√∂schen
    /// </summary>
    /// <param name="sFile"></param>
    /// <returns></returns>
    public static bool DeleteFile(String sFile) {
      try {
        FileAttributes attributes = File.GetAttributes(sFile);
        // Check if our file has the read-only attribute, the bitwise AND will extract the read-only bit
        if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
          attributes = RemoveAttribute(attributes, FileAttributes.ReadOnly);
          File.SetAttributes(sFile, attributes);
        }
        File.Delete(sFile);
      }
      catch (Exception) {
        return false;
      }
      return true;
    }
    private static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove) {
      return attributes & ~attributesToRemove;
    }
    #endregion

    #region Verzeichnisse
    /// <summary>
    /// Erstellt das Verzeichnis der Datei <paramref name="sFileName"/>, falls es nicht existiert
    /// </summary>
    /// <param name="sFileName"></param>
    /// <returns>Status der Aktion</returns>
    public static bool CreateDirectoryFromFileName(String sFileName) {
      if (string.IsNullOrEmpty(sFileName)) {
        return false;
      }
      var info = new FileInfo(sFileName);
      try {
        if (!Directory.Exists(info.DirectoryName)) {
          Directory.CreateDirectory(info.DirectoryName);
        }
      }
      catch (Exception) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Erstellt das Verzeichnis <paramref name="sDirName"/>, falls es nicht existiert
    /// </summary>
    /// <param name="sDirName"></param>
    /// <returns>Status der Aktion</returns>
    public static bool CreateDirectory(String sDirName) {
      if (string.IsNullOrEmpty(sDirName)) {
        return false;
      }
      try {
        if (!Directory.Exists(sDirName)) {
          Directory.CreateDirectory(sDirName);
        }
      }
      catch (Exception) {
        return false;
      }
      return true;
    }
    #endregion

    #region FileWriter
    /// <summary>
    /// Schreibt <paramref name="sFileContent"/> in die Datei mit Name <paramref name="sFileName"/> (Windows-1252). Eine evtl vorhandene Datei wird ersetzt
    /// </summary>
    /// <param name="sFileName">Dateiname (incl Verzeichnis) der neuen Datei</param>
    /// <param name="sFileContent">Strings, der geschrieben werden soll</param>
    /// <returns>true =Alles hat geklappt</returns>
    public static bool CreateAndFillFileANSI(String sFileName, String sFileContent) {
      Encoding coding = Encoding.GetEncoding(1252);
      return CreateAndFillFile(sFileName, sFileContent, coding);
    }

    /// <summary>
    /// Schreibt <paramref name="sFileContent"/> in die Datei mit Name <paramref name="sFileName"/> (UTF-8). Eine evtl vorhandene Datei wird ersetzt
    /// </summary>
    /// <param name="sFileName">Dateiname (incl Verzeichnis) der neuen Datei</param>
    /// <param name="sFileContent">Strings, der geschrieben werden soll</param>
    /// <returns>true =Alles hat geklappt</returns>
    public static bool CreateAndFillFile(String sFileName, String sFileContent) {
      return CreateAndFillFile(sFileName, sFileContent, Encoding.UTF8);
    }

    /// <summary>
    /// Schreibt <paramref name="sFileContent"/> in die Datei mit Name <paramref name="sFileName"/>. Eine evtl vorhandene Datei wird ersetzt
    /// </summary>
    /// <param name="sFileName">Dateiname (incl Verzeichnis) der neuen Datei</param>
    /// <param name="sFileContent">Strings, der geschrieben werden soll</param>
    /// <param name="coding"></param>
    /// <returns>true =Alles hat geklappt</returns>
    public static bool CreateAndFillFile(String sFileName, String sFileContent, Encoding coding) {
      if (!string.IsNullOrEmpty(sFileContent) && !string.IsNullOrEmpty(sFileName)) {
        DeleteFileOnExist(sFileName);

        var info = new FileInfo(sFileName);
        if (!Directory.Exists(info.DirectoryName)) {
          Directory.CreateDirectory(info.DirectoryName);
        }
        StreamWriter sw = null;
        try {
          var fs = new FileStream(sFileName, FileMode.CreateNew, FileAccess.ReadWrite);
          sw = new StreamWriter(fs, coding);
          sw.Write(sFileContent);
        }
        catch (Exception) {
          return false;
        }
        finally {
          if (sw != null) {
            sw.Close();
          }
        }
      }

      return true;
    }
    #endregion
    public static string GetFileContentAsString(string fileName) {
      StreamReader sr = null;
      try {
        var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
        sr = new StreamReader(fs, Encoding.UTF8);
        return sr.ReadToEnd();
      }
      finally {
        if (sr != null)
          sr.Close();
      }
    }
  }
}
