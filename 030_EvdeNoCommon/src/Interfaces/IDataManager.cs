using System.Collections.Generic;

namespace EvdeNo.Common.Interfaces
{
  /// <summary>
  /// Interface mit dessen Hilfe die verschiedenen DataManger ersetzt werden können.
  /// </summary>
  public interface IDataManager
  {
    /// <summary>
    /// Neuen Pridanex-User erstellen.
    /// </summary>
    IPridanexUser              NewUser { get; }
    /// <summary>
    /// Each New property yields an instance of its record type. LastCalibration is the only one
    /// that is not a New instance.
    /// </summary>
    IPridanexProfileTreeNode   NewProfileTreeNode { get; }
    IPridanexSettings          NewSettings { get; }
    IPridanexCalibration       LastCalibration { get; }
    IPridanexCalibration       NewCalibration { get; }
    IPridanexDocument          NewDocument { get; }
    IPridanexProfile           NewProfile { get; }
    IPridanexHeaterConfig      NewHeaterConfig { get; }
    IPridanexPlacerData        NewPlacerData { get; }
    IPridanexArchive           NewArchive { get; }
    IPridanexDocumentSettings  NewDocumentSettings { get; }
    /// <summary>
    /// Reports the state set up by Init, which returns false when initialisation fails.
    /// </summary>
    bool                   IsInitialized { get; }

    /// <summary>
    /// Initialisiert den DataManager.
    /// </summary>
    /// <returns>false wenn was nichts geklappt hat.</returns>
    bool Init();

    /// <summary>
    /// Alle Pridanex-User
    /// </summary>
    List<IPridanexUser>            AllPridanexUsers { get; }
    /// <summary>
    /// Alle Pridanex-Dokumente
    /// </summary>
    List<IPridanexDocument>        AllPridanexDocuments { get; }
    /// <summary>
    /// Alle Pridanex-Profile
    /// </summary>
    List<IPridanexProfile>         AllPridanexProfiles { get; }
    /// <summary>
    /// Alle Pridanex-ArchiveProfile
    /// </summary>
    List<IPridanexArchiveProfile>  AllPridanexArchiveProfiles { get; }
    /// <summary>
    /// Alle Pridanex-Profile-Vorlagen
    /// </summary>
    List<IPridanexProfile>         AllPridanexProfileTemplates { get; }
    /// <summary>
    /// Alle Pridanex-HeaterConfigs
    /// </summary>
    List<IPridanexHeaterConfig>    AllPridanexHeaterConfigs { get; }
    /// <summary>
    /// Alle Pridanex-ProfileTreeNodes
    /// </summary>
    List<IPridanexProfileTreeNode> AllPridanexProfileTreeNodes { get; }
    /// <summary>
    /// Alle Pridanex-Archive
    /// </summary>
    List<IPridanexArchive>         AllPridanexArchives { get; }

    /// <summary>
    /// Pridanex-User über den Namen suchen.
    /// </summary>
    /// <param name="userName">Name des Users</param>
    /// <returns>Pridanex-User</returns>
    IPridanexUser     GetUserByName(string userName);
    /// <summary>
    /// Pridanex-Settings über den Typ-Code suchen.
    /// </summary>
    /// <param name="code"></param>
    /// <returns>Pridanex-Settings</returns>
    IPridanexSettings GetSettingsByCode(string code);
    /// <summary>
    /// Pridanex-Profile über die GUID suchen.
    /// </summary>
    /// <param name="guid"></param>
    /// <returns>Pridanex-Profile</returns>
    IPridanexProfile  GetProfileByGuid(string guid);

    /// <summary>
    /// Prüft ob ein Namens bzw. Code-Duplikat exitiert (weil die eindeutig sein sollen)
    /// </summary>
    /// <param name="pridanexUser"></param>
    /// <returns>true = Duplikat existiert</returns>
    bool CheckIfDublicateAllreadyExists(IPridanexUser pridanexUser);
    /// <summary>
    /// The same duplicate check as for users. True means a duplicate already exists.
    /// </summary>
    bool CheckIfDublicateAllreadyExists(IPridanexSettings pridanexSettings);
    bool CheckIfDublicateAllreadyExists(IPridanexCalibration pridanexCalibration);

    /// <summary>
    /// Benutzer speichern
    /// </summary>
    /// <param name="pridanexUser"></param>
    /// <returns></returns>
    bool SaveData(IPridanexUser pridanexUser);
    /// <summary>
    /// Dokument speichern
    /// </summary>
    /// <param name="pridanexDocument"></param>
    /// <returns></returns>
    bool SaveData(IPridanexDocument pridanexDocument);
    /// <summary>
    /// Profil speichern / ändern
    /// </summary>
    /// <param name="pridanexProfile"></param>
    /// <returns></returns>
    bool SaveData(IPridanexProfile pridanexProfile);
    /// <summary>
    /// Baumstruktur einfügen
    /// </summary>
    /// <param name="pridanexProfileTreeNode"></param>
    /// <returns></returns>
    bool SaveData(IPridanexProfileTreeNode pridanexProfileTreeNode);
    /// <summary>
    /// Archiv einfügen
    /// </summary>
    /// <param name="pridanexArchive"></param>
    /// <returns></returns>
    bool SaveData(IPridanexArchive pridanexArchive);
    /// <summary>
    /// Settings einfügen
    /// </summary>
    /// <param name="pridanexSettings"></param>
    /// <returns></returns>
    bool SaveData(IPridanexSettings pridanexSettings);
    /// <summary>
    /// Kalibrierung einfügen
    /// </summary>
    /// <param name="pridanexCalibration"></param>
    /// <returns></returns>
    bool SaveData(IPridanexCalibration pridanexCalibration);
    /// <summary>
    /// Neue PlacerData einfügen
    /// </summary>
    /// <param name="pridanexPlacerData"></param>
    /// <returns></returns>
    bool SaveData(IPridanexPlacerData pridanexPlacerData);
    /// <summary>
    /// Neue HeaterConfig einfügen
    /// </summary>
    /// <param name="pridanexHeaterConfig"></param>
    /// <returns></returns>
    bool SaveData(IPridanexHeaterConfig pridanexHeaterConfig);
    /// <summary>
    /// Neue ArchivProfil einfügen
    /// </summary>
    /// <param name="pridanexArchiveProfile"></param>
    /// <returns></returns>
    bool SaveData(IPridanexArchiveProfile pridanexArchiveProfile);
    /// <summary>
    /// Neue ArchivHeaterConfig einfügen
    /// </summary>
    /// <param name="pridanexArchiveHeaterConfig"></param>
    /// <returns></returns>
    bool SaveData(IPridanexArchiveHeaterConfig pridanexArchiveHeaterConfig);

    /// <summary>
    /// Löscht Pridanex-User.
    /// </summary>
    /// <param name="pridanexUser">Pridanex-User</param>
    /// <returns>false wenn was nicht geklappt hat.</returns>
    bool Delete(IPridanexUser pridanexUser);
    /// <summary>
    /// Löscht das Dokument.
    /// </summary>
    /// <param name="pridanexDocument"></param>
    /// <returns>false wenn was nicht geklappt hat.</returns>
    bool Delete(IPridanexDocument pridanexDocument);
    /// <summary>
    /// Löscht das Profil.
    /// </summary>
    /// <param name="pridanexProfile"></param>
    /// <returns>false wenn was nicht geklappt hat.</returns>
    bool Delete(IPridanexProfile pridanexProfile);
    /// <summary>
    /// Löscht die TreeNode.
    /// </summary>
    /// <param name="profileTreeNode"></param>
    /// <returns>false wenn was nicht geklappt hat.</returns>
    bool Delete(IPridanexProfileTreeNode profileTreeNode);
    /// <summary>
    /// Löscht die Placerdaten.
    /// </summary>
    /// <param name="pridanexPlacerData"></param>
    /// <returns>false wenn was nicht geklappt hat.</returns>
    bool Delete(IPridanexPlacerData pridanexPlacerData);
    /// <summary>
    /// Löscht die HeaterConfig.
    /// </summary>
    /// <param name="pridanexHeaterConfig"></param>
    /// <returns>false wenn was nicht geklappt hat.</returns>
    bool Delete(IPridanexHeaterConfig pridanexHeaterConfig);
  }
}
