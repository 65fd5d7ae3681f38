/*
 * Declares storage and lookup for documents, profiles, templates, heater configs, archives and the
 * profile tree. Seven read-only lists expose each collection whole. Five GetNew methods hand out
 * blank instances, and finders query by guid, board, component, profile name or language. Save,
 * Delete and CheckIfDataAreValid are overloaded per entity type and return bool. Tree editing adds
 * profiles or named containers under a node and clones nodes.
 */
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

using System;
using System.Collections.Generic;

namespace EvdeNo.HRSoftControl.Interfaces
{
    public interface IProfileManager
    {
        List<IPridanexDocument> AllDocuments { get; }
        List<IPridanexProfile> AllProfiles { get; }
        List<IPridanexArchiveProfile> AllArchiveProfiles { get; }
        List<IPridanexProfile> AllProfileTemplates { get; }
        List<IPridanexHeaterConfig> AllHeaterConfigs { get; }
        List<IPridanexProfileTreeNode> AllProfileTreeNodes { get; }
        List<IPridanexArchive> AllArchives { get; }
        bool Init();
        event EventHandler<PridanexErrorEventArgs> ErrorOccurred;
        IPridanexProfile GetNewProfile();
        IPridanexHeaterConfig GetNewHeaterConfig();
        IPridanexPlacerData GetNewPlacerData();
        IPridanexArchive GetNewArchive();
        IPridanexDocumentSettings GetNewPridanexDocumentSettings();
        IPridanexProfile GetProfileByGuid(string guid);
        /// <summary>
        /// These finders return lists, so zero or several profiles may match, whereas
        /// GetProfileByGuid returns a single profile.
        /// </summary>
        List<IPridanexProfile> GetProfilesByBoardAndComponent(string boardName, string componentName);
        List<IPridanexProfile> GetProfilesByProfileNameOrBoardOrComponent(string profileName, string boardName, string componentName);
        List<IPridanexProfile> GetProfileTemplatesByLanguage(string language);
        /// <summary>
        /// Unlike the parameterless GetNew methods, creating a document takes a description, a path
        /// and an isCsvFile flag.
        /// </summary>
        IPridanexDocument CreateNewPridanexDocument(string description, string docPath, bool isCsvFile);  
        /// <summary>
        /// Save has four overloads: document, profile, tree node and archive.
        /// </summary>
        bool Save(IPridanexDocument pridanexDocument);
        bool Save(IPridanexProfile pridanexProfile);
        bool Save(IPridanexProfileTreeNode pridanexProfileTreeNode);
        bool Save(IPridanexArchive pridanexArchive);
        /// <summary>
        /// Delete has only three overloads, with no archive variant, unlike Save and
        /// CheckIfDataAreValid.
        /// </summary>
        bool Delete(IPridanexDocument pridanexDocument);
        bool Delete(IPridanexProfile pridanexProfile);
        bool Delete(IPridanexProfileTreeNode pridanexProfileTreeNode);
        bool CheckIfDataAreValid(IPridanexDocument pridanexDocument);
        bool CheckIfDataAreValid(IPridanexProfile pridanexProfile);
        bool CheckIfDataAreValid(IPridanexProfileTreeNode pridanexProfileTreeNode);
        bool CheckIfDataAreValid(IPridanexArchive pridanexArchive);
        bool AddProfileToTreeNode(IPridanexProfile pridanexProfile, IPridanexProfileTreeNode pridanexProfileTreeNode);
        /// <summary>
        /// AddContainerToTreeNode returns the tree node it creates from the name, while
        /// AddProfileToTreeNode returns only bool.
        /// </summary>
        IPridanexProfileTreeNode AddContainerToTreeNode(string containerName, IPridanexProfileTreeNode pridanexProfileTreeNode);
        IPridanexProfileTreeNode Clone(IPridanexProfileTreeNode pridanexProfileTreeNode);
        /// <summary>
        /// Takes both the current user and the full user list as input for building the returned
        /// tree nodes.
        /// </summary>
        List<IPridanexProfileTreeNode> GetProfileTreeNodes(IPridanexUser actualUser, List<IPridanexUser> allUsers);

        IPridanexProfileTreeNode GetProfileTemplateTreeNode(string folderName);
 
    }
}
