using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GarneVo.Basic {
  public class FileFactory {
    #region Ab-und zumie√üende Member
    private readonly LogWriter _log;
    #endregion

    #region Konstruktor
    public FileFactory(LogWriter log) {
      _log = log;
      _log.WriteMessage("Debug", "Create FileFactory");
    }
    #endregion

    #region get Dateinamen
    /// <summary>
    /// Gibt alle Dateien im Verzeichnis <paramref name="sFolder"/> mit der Extension <paramref name="sFileExtension"/> als Liste zurueck
    /// </summary>
    /// <param name="sFolder">Verzeichnis in welchem gesucht werden soll</param>
    /// <param name="sFileExtension">Die Extension der gesuchten Dateien</param>
    /// <returns>Liste mit gefundenen Dateien</returns>
    public List<string> GetFolderFileList(string sFolder, string sFileExtension) {
      List<string> result = new List<string>();
      try {
        DirectoryInfo dirinfo = new DirectoryInfo(sFolder);
        FileInfo[] files = dirinfo.GetFiles("*." + sFileExtension);
        result.AddRange(from fi in files select Path.Combine(sFolder, fi.Name));
      } catch (Exception e) {
        _log.WriteMessage("Error", "Exception: GetFolderFileList");
        _log.WriteMessage("Error", "Report: " + e.Message);
      }
      return result;
    }

    /// <summary>
    /// Gibt alle Dateien im Verzeichnis <paramref name="sFolder"/> mit der Extension <paramref name="sFileExtension"/> als Liste zurueck, welche nach dem Datum <paramref name="dateStart"/> editiert/erstellt wurden
    /// </summary>
    /// <param name="sFolder">Verzeichnis in welchem gesucht werden soll</param>
    /// <param name="sFileExtension">Die Extension der gesuchten Dateien</param>
    /// <param name="dateStart">Startdatum</param>
    /// <returns>Liste mit gefundenen Dateien</returns>
    public List<string> GetFolderFileListFromDateStart(string sFolder, string sFileExtension, DateTime dateStart) {
      List<string> result = new List<string>();
      try {
        DirectoryInfo dirinfo = new DirectoryInfo(sFolder);
        FileInfo[] files = dirinfo.GetFiles("*." + sFileExtension);
        result.AddRange(from fi in files
                        where
                        DateTime.Compare(dateStart, fi.CreationTime) < 0 ||
                        DateTime.Compare(dateStart, fi.LastWriteTime) < 0
                        select Path.Combine(sFolder, fi.Name));
      } catch (Exception e) {
        _log.WriteMessage("Error", "Exception: GetFolderFileListFromDateStart");
        _log.WriteMessage("Error", "Report: " + e.Message);
      }
      return result;
    }

    /// <summary>
    /// Gibt alle Dateien im Verzeichnis <paramref name="sFolder"/> mit der Extension <paramref name="sFileExtension"/> als Liste zurueck, welche bis (inkl) dem Datum <paramref name="dateEnd"/> editiert/erstellt wurden
    /// </summary>
    /// <param name="sFolder">Verzeichnis in welchem gesucht werden soll</param>
    /// <param name="sFileExtension">Die Extension der gesuchten Dateien</param>
    /// <param name="dateEnd">Endedatum</param>
    /// <returns>Liste mit gefundenen Dateien</returns>
    public List<string> GetFolderFileListUntilDateEnd(string sFolder, string sFileExtension, DateTime dateEnd) {
      List<string> result = new List<string>();
      try {
        DirectoryInfo dirinfo = new DirectoryInfo(sFolder);
        FileInfo[] files = dirinfo.GetFiles("*." + sFileExtension);
        result.AddRange(from fi in files
                        where
                        DateTime.Compare(dateEnd, fi.CreationTime) >= 0 ||
                        DateTime.Compare(dateEnd, fi.LastWriteTime) >= 0
                        select Path.Combine(sFolder, fi.Name));
      } catch (Exception e) {
        _log.WriteMessage("Error", "Exception: GetFolderFileListUntilDateEnd");
        _log.WriteMessage("Error", "Report: " + e.Message);
      }
      return result;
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
    public string RenameFile(string sOldFileName, string sNewFileName) {
      if (string.IsNullOrEmpty(sNewFileName) || string.IsNullOrEmpty(sOldFileName)) {
        return null;
      }
      FileInfo info = new FileInfo(sOldFileName);
      string newName;
      try {
        newName = Path.Combine(info.DirectoryName, Path.GetFileName(sNewFileName));
        File.Move(sOldFileName, newName);
      } catch (Exception e) {
        _log.WriteMessage("Error", "Exception: RenameFile");
        _log.WriteMessage("Error", "Datei konnte nicht umbenannt werden: " + sOldFileName);
        _log.WriteMessage("Error", "Report: " + e.Message);
        newName = string.Empty;
      }
      return newName;
    }
    #endregion

    #region CopyFile
    /// <summary>
    /// Kopiert Datei von <paramref name="sSourceFile"/> (mit Pfad) nach <paramref name="sTargetFile"/> (mit Pfad)
    /// </summary>
    /// <param name="sSourceFile"></param>
    /// <param name="sTargetFile"></param>
    /// <returns></returns>
    public bool CopyFile(string sSourceFile, string sTargetFile) {
      try {
        File.Copy(sSourceFile, sTargetFile);
      } catch (Exception e) {
        _log.WriteMessage("Error", "Exception: CopyFile");
        _log.WriteMessage("Error", "Datei konnte nicht kopiert werden: " + sSourceFile);
        _log.WriteMessage("Error", "Report: " + e.Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Kopiert alle eigent√ºmlichen Datein von <see cref="sourceFolder"/> nach <see cref="targetFolder"/> (Der Ordnername wird bei <see cref="sourceFolder"/> nicht angeh√§ngt!)
    /// <see cref="bCleanSourceFolder"/> entscheidet, ob im alten Verzeichnis aufger√§umt werden soll.
    /// </summary>
    /// <remarks>
    /// Ab PowerChar workflow 3.7.3 werden alle Unterordner mit kopiert. Datei <see cref="CopyFolderAndSubfolder"/> hinzugef√ºgt.
    /// </remarks>
    /// <param name="sourceFolder"></param>
    /// <param name="targetFolder"></param>
    /// <param name="bCleanSourceFolders"></param>
    /// <returns>true =Alles hat geklappt</returns>
    public bool CopyFolderAndSubfolder(string sourceFolder, string targetFolder, bool bCleanSourceFolders) {
      _log.WriteMessage("Debug", "Enter CopyFolderAndSubfolder");
      _log.WriteMessage("Info", "Kopiere Inhalt von " + sourceFolder + " nach " + targetFolder);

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
    /// <returns>true =Alles hat geklappt</returns>
    public bool CopyFolder(string sourceFolder, string targetFolder, bool bCleanSourceFolder) {
      _log.WriteMessage("Debug", "Enter CopyFolder");
      _log.WriteMessage("Info", "Kopiere Inhalt von " + sourceFolder + " nach " + targetFolder);

      if (!Directory.Exists(targetFolder)) {
        Directory.CreateDirectory(targetFolder);
      }
      bool bOk = true;
      string[] files = Directory.GetFiles(sourceFolder);
      _log.WriteMessage("Info", "Anzahl der zu kopierenden Dateien: " + Convert.ToString(files.Length));
      foreach (string file in files) {
        string targetFile = Path.Combine(targetFolder, Path.GetFileName(file));
        try {
          File.Delete(targetFile);
          File.Copy(file, targetFile, true);
          if (bCleanSourceFolder) {
            File.Delete(file);
          }
        } catch (Exception e) {
          _log.WriteMessage("Error", "Exception: CopyFolder");
          _log.WriteMessage("Error", "Report: " + e.Message);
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
    /// <returns></returns>
    public bool CopyFolderContents(string sourceFolder, string targetFolder) {
      bool bOk = true;
      _log.WriteMessage("Debug", "Enter CopyFolderContents");
      _log.WriteMessage("Info", "Kopiere Inhalt von " + sourceFolder + " nach " + targetFolder);
      if (!Directory.Exists(targetFolder)) {
        Directory.CreateDirectory(targetFolder);
      }
      string[] files = Directory.GetFiles(sourceFolder);
      _log.WriteMessage("Info", "Anzahl der zu kopierenden Dateien: " + Convert.ToString(files.Length));
      foreach (string file in files) {
        string targetFile = Path.Combine(targetFolder, Path.GetFileName(file));
        try {
          File.Delete(targetFile);
          File.Copy(file, targetFile, true);
        } catch (Exception e) {
          _log.WriteMessage("Error", "Exception: CopyFolderContents");
          _log.WriteMessage("Error", "Report: " + e.Message);
          bOk = false;
        }
      }
      return bOk;
    }
    #endregion

    #region Delete Files
    /// <summary>
    /// L√∂sche Dateien
    /// </summary>
    /// <param name="files"></param>
    /// <returns></returns>
    public bool CleanUpFiles(List<string> files) {
      bool bOk = true;
      _log.WriteMessage("Debug", "Enter CleanUpFiles");
      bOk = files.Aggregate(bOk, (current, sFileName) => current & DeleteFile(sFileName));
      return bOk;
    }

    /// <summary>
    /// L√∂sche alle Dateien aus <see cref="directoryPath"/>
    /// </summary>
    /// <param name="directoryPath"></param>
    /// <returns></returns>
    public bool DeleteAllFilesFromFolder(string directoryPath) {
      _log.WriteMessage("Debug", "Enter DeleteAllFilesFromFolder");
      string[] files = Directory.GetFiles(directoryPath);
      return files.Aggregate(true, (current, sFileName) => current & DeleteFile(sFileName));
    }

    /// <summary>
    /// Datei am Pfad <paramref name="sFile"/> l√∂schen
    /// </summary>
    /// <param name="sFile"></param>
    /// <returns></returns>
    public bool DeleteFileOnExist(string sFile) {
      return !File.Exists(sFile) || DeleteFile(sFile);
    }

    /// <summary>
    /// Datei am Pfad <paramref name="sFile"/> l√∂schen
    /// </summary>
    /// <param name="sFile"></param>
    /// <returns></returns>
    public bool DeleteFile(string sFile) {
      try {
        FileAttributes attributes = File.GetAttributes(sFile);
        // Check if our file has the read-only attribute, the bitwise AND will extract the read-only bit
        if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
          attributes = RemoveAttribute(attributes, FileAttributes.ReadOnly);
          File.SetAttributes(sFile, attributes);
        }
        File.Delete(sFile);
      } catch (Exception e) {
        _log.WriteMessage("Error", "Exception: DeleteFile");
        _log.WriteMessage("Error", "Datei konnte nicht gel√∂scht werden: " + sFile);
        _log.WriteMessage("Error", "Report: " + e.Message);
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
    /// <returns></returns>
    public bool CreateDirectoryFromFileName(string sFileName) {
      if (string.IsNullOrEmpty(sFileName)) {
        return false;
      }
      FileInfo info = new FileInfo(sFileName);
      try {
        if (!Directory.Exists(info.DirectoryName)) {
          Directory.CreateDirectory(info.DirectoryName);
        }
      } catch (Exception e) {
        _log.WriteMessage("Error", "Exception: CreateDirectoryFromFileName");
        _log.WriteMessage("Error", "Report: " + e.Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Erstellt das Verzeichnis <paramref name="sDirName"/>, falls es nicht existiert
    /// </summary>
    /// <param name="sDirName"></param>
    /// <returns></returns>
    public bool CreateDirectory(string sDirName) {
      if (string.IsNullOrEmpty(sDirName)) {
        return false;
      }
      try {
        if (!Directory.Exists(sDirName)) {
          Directory.CreateDirectory(sDirName);
        }
      } catch (Exception e) {
        _log.WriteMessage("Error", "Exception: CreateDirectory");
        _log.WriteMessage("Error", "Report: " + e.Message);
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
    public bool CreateAndFillFileANSI(string sFileName, string sFileContent) {
      return CreateAndFillFile(sFileName, sFileContent, Encoding.GetEncoding(1252));
    }

    /// <summary>
    /// Schreibt <paramref name="sFileContent"/> in die Datei mit Name <paramref name="sFileName"/> (UTF-8). Eine evtl vorhandene Datei wird ersetzt
    /// </summary>
    /// <param name="sFileName">Dateiname (incl Verzeichnis) der neuen Datei</param>
    /// <param name="sFileContent">Strings, der geschrieben werden soll</param>
    /// <returns>true =Alles hat geklappt</returns>
    public bool CreateAndFillFile(string sFileName, string sFileContent) {
      return CreateAndFillFile(sFileName, sFileContent, Encoding.UTF8);
    }

    /// <summary>
    /// Schreibt <paramref name="sFileContent"/> in die Datei mit Name <paramref name="sFileName"/>. Eine evtl vorhandene Datei wird ersetzt
    /// </summary>
    /// <param name="sFileName">Dateiname (incl Verzeichnis) der neuen Datei</param>
    /// <param name="sFileContent">Strings, der geschrieben werden soll</param>
    /// <returns>true =Alles hat geklappt</returns>
    public bool CreateAndFillFile(string sFileName, string sFileContent, Encoding coding) {
      if (!string.IsNullOrEmpty(sFileContent) && !string.IsNullOrEmpty(sFileName)) {
        DeleteFileOnExist(sFileName);
        FileInfo info = new FileInfo(sFileName);
        if (!Directory.Exists(info.DirectoryName)) {
          Directory.CreateDirectory(info.DirectoryName);
        }
        StreamWriter sw = null;
        try {
          FileStream fs = new FileStream(sFileName, FileMode.CreateNew, FileAccess.ReadWrite);
          sw = new StreamWriter(fs, coding);
          sw.Write(sFileContent);
        } catch (Exception e) {
          _log.WriteMessage("Error", "Exception: CreateAndFillFile");
          _log.WriteMessage("Error", "Report: " + e.Message);
          return false;
        } finally {
          if (sw != null) {
            sw.Close();
          }
        }
      }
      return true;
    }
    #endregion
  }
}
