/*
 * Acts as a single shared entry point for profiles, documents, archives, heater configs and
 * profile trees, passing most work to the data manager that Init takes from ManagerFactory. Until
 * Init has set that data manager, the list properties return fresh empty lists, but the GetNew*,
 * lookup, Delete, document and tree-node methods read it directly and throw. Each Save first runs
 * the matching CheckIfDataAreValid and only then calls SaveData, reporting failures through the
 * ErrorOccurred event. Profiles are cached locally and the cache is emptied whenever a profile is
 * saved or deleted. Image documents are re-encoded as 640x480 JPEG before they are stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Enums;
using EvdeNo.HRSoftControl.Interfaces;
using log4net;

namespace EvdeNo.HRSoftControl
{
    public class ProfileManager : IProfileManager
    {
        #region Inits

        /// <summary>
        /// The constructor is private, so Instance is the only way to get an object; it is built on
        /// the first read of Instance and reused afterwards.
        /// </summary>
        private ProfileManager()
        {
        }

        #endregion

        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static IProfileManager _instance;
        private IDataManager _dataManager;
        /// <summary>
        /// Lazily filled copy of the data manager's profiles; AllProfiles reloads it only while it
        /// is empty.
        /// </summary>
        private readonly List<IPridanexProfile> _allProfiles = new List<IPridanexProfile>();

        #endregion

        #region IProfileManager Members

        public static IProfileManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _logger.Debug("Create new instance.");
                    _instance = new ProfileManager();
                }                        
                return _instance;
            }
        }

        /// <summary>
        /// Returns true when the data manager is already initialized or its own Init succeeds, and
        /// false when the factory gives no data manager. Each call reads the factory again and
        /// replaces the stored data manager.
        /// </summary>
        public bool Init()
        {
            _logger.Debug("Try to init.");
            _dataManager = ManagerFactory.Instance.DataManager;
            _logger.Debug("DataManager=" + (_dataManager != null ? _dataManager.GetType().ToString() : "<null>"));
            var allesGut = _dataManager != null && _dataManager.IsInitialized;
            if (!allesGut && _dataManager != null)
            {
                allesGut = _dataManager.Init();
            }
            
            return allesGut;
        }

        public List<IPridanexDocument> AllDocuments
        {
            get
            {
                if (_dataManager == null)
                    return new List<IPridanexDocument>();
                return _dataManager.AllPridanexDocuments;
            }
        }

        /// <summary>
        /// Returns the cached list itself, not a copy, so a caller holding it sees it emptied by
        /// Save or Delete of a profile. If the data manager has no profiles, the cache stays empty
        /// and every read queries again.
        /// </summary>
        public List<IPridanexProfile> AllProfiles
        {
            get
            {
                if (_dataManager == null)
                    return new List<IPridanexProfile>();
                if (_allProfiles.Count == 0)
                {
                    _allProfiles.AddRange(_dataManager.AllPridanexProfiles);
                }
                return _allProfiles;
            }
        }

        public List<IPridanexArchiveProfile> AllArchiveProfiles
        {
            get
            {
                if (_dataManager == null)
                    return new List<IPridanexArchiveProfile>();
                return _dataManager.AllPridanexArchiveProfiles;
            }
        }

        public List<IPridanexProfile> AllProfileTemplates
        {
            get
            {
                if (_dataManager == null)
                    return new List<IPridanexProfile>();
                return _dataManager.AllPridanexProfileTemplates;
            }
        }

        public List<IPridanexHeaterConfig> AllHeaterConfigs
        {
            get
            {
                if (_dataManager == null)
                    return new List<IPridanexHeaterConfig>();
                return _dataManager.AllPridanexHeaterConfigs;
            }
        }

        public List<IPridanexProfileTreeNode> AllProfileTreeNodes
        {
            get
            {
                if (_dataManager == null)
                    return new List<IPridanexProfileTreeNode>();
                return _dataManager.AllPridanexProfileTreeNodes;
            }
        }

        public List<IPridanexArchive> AllArchives
        {
            get
            {
                if (_dataManager == null)
                    return new List<IPridanexArchive>();
                return _dataManager.AllPridanexArchives;
            }
        }

        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        /// <summary>
        /// Like the other GetNew* methods, this needs a successful Init first; with a null data
        /// manager it throws NullReferenceException instead of returning null.
        /// </summary>
        public IPridanexProfile GetNewProfile()
        {
            return _dataManager.NewProfile;
        }

        public IPridanexHeaterConfig GetNewHeaterConfig()
        {
            return _dataManager.NewHeaterConfig;
        }

        public IPridanexPlacerData GetNewPlacerData()
        {
            return _dataManager.NewPlacerData;
        }

        public IPridanexArchive GetNewArchive()
        {
            return _dataManager.NewArchive;
        }

        public IPridanexDocumentSettings GetNewPridanexDocumentSettings()
        {
            return _dataManager.NewDocumentSettings;
        }        

        public IPridanexProfile GetProfileByGuid(string guid)
        {
            return _dataManager.GetProfileByGuid(guid);
        }

        public List<IPridanexProfile> GetProfilesByBoardAndComponent(string boardName, string componentName)
        {
            // Both names must match exactly and case-sensitively, so a profile with the right
            // board but another component is left out.
            return AllProfiles.Where(pridanexProfile => pridanexProfile.BoardName == boardName && pridanexProfile.Component == componentName).ToList();
        }

        public List<IPridanexProfile> GetProfilesByProfileNameOrBoardOrComponent(string profileName, string boardName, string componentName)
        {
            // Case-insensitive substring match where any one of the three fields is enough. An
            // empty argument matches every profile, because Contains("") is true: ("", "X", "Y")
            // returns all profiles. A null argument or a null profile field throws.
            return AllProfiles.Where(pridanexProfile => pridanexProfile.Name.ToLower().Contains(profileName.ToLower()) || pridanexProfile.BoardName.ToLower().Contains(boardName.ToLower()) || pridanexProfile.Component.ToLower().Contains(componentName.ToLower())).ToList();
        }

        public List<IPridanexProfile> GetProfileTemplatesByLanguage(string language)
        {
            // A blank or whitespace language returns a new list holding every template; any other
            // value needs an exact, case-sensitive Equals on the template's Language.
            if (string.IsNullOrWhiteSpace(language))
            {
                var retList = new List<IPridanexProfile>();
                retList.AddRange(AllProfileTemplates);
                return retList;
            }

            return AllProfileTemplates.Where(pridanexProfile => pridanexProfile.Language.Equals(language)).ToList();
        }

        /// <summary>
        /// Returns null when the file does not exist or SaveData fails. Otherwise it returns the
        /// stored document with a fresh GUID, the bare file name and the local time.
        /// </summary>
        public IPridanexDocument CreateNewPridanexDocument(string description, string docPath, bool isCsvFile)
        {
            if (!File.Exists(docPath))
            {
                return null;
            }

            //extract File-name from path
            var fileInfo = new FileInfo(docPath);

            var pridanexDocument = _dataManager.NewDocument;
            pridanexDocument.Guid = Guid.NewGuid().ToString();
            pridanexDocument.DocName = fileInfo.Name;
            pridanexDocument.Description = description;
            pridanexDocument.TimeStamp = DateTime.Now;

            MemoryStream data;
            if (isCsvFile) //only for csv-files, in case of other formats use StreamData
            {
                // The whole CSV file is read into memory with one Read call and wrapped in a
                // MemoryStream, so the stored bytes are exactly those of the file.
                var docFileStream = new FileStream(docPath, FileMode.Open, FileAccess.Read);
                var bytes = new byte[docFileStream.Length];
                docFileStream.Read(bytes, 0, Convert.ToInt32(docFileStream.Length));
                docFileStream.Close();
                data = new MemoryStream(bytes);
            }
            else
            {
                // For images this can be null when the file cannot be loaded as a bitmap; the
                // document is still saved with that null stream.
                data = GetStreamFormImagePath(docPath);
            }

            // The type comes only from the isCsvFile flag, not from the file's extension or
            // content.
            pridanexDocument.DocType = isCsvFile ? PridanexDocumentType.Csv : PridanexDocumentType.Image;

            pridanexDocument.Document = data;

            if (!_dataManager.SaveData(pridanexDocument))
            {
                _logger.Error("Could not save document: " + pridanexDocument);
                OnErrorOccurred(ProfileManagerErrorType.CouldNotSaveDocument);
                return null;
            }

            return pridanexDocument;
        }

        /// <summary>
        /// An invalid document raises ErrorOccurred twice: DocumentHasOneOrMoreInvalidFields from
        /// the check, then DocumentDataNotValid here. The Save overloads for tree nodes and
        /// archives follow the same pattern.
        /// </summary>
        public bool Save(IPridanexDocument pridanexDocument)
        {
            if (!CheckIfDataAreValid(pridanexDocument))
            {
                _logger.Debug("Data for " + pridanexDocument + " are not valid.");
                OnErrorOccurred(ProfileManagerErrorType.DocumentDataNotValid);
                return false;
            }

            return _dataManager.SaveData(pridanexDocument);
        }

        public bool Save(IPridanexProfile pridanexProfile)
        {
            if (!CheckIfDataAreValid(pridanexProfile))
            {
                _logger.Error("Data for " + pridanexProfile + " are not valid.");
                OnErrorOccurred(ProfileManagerErrorType.ProfileDataNotValid);
                return false;
            }
            // The cache is cleared before SaveData and whatever its result, so the next
            // AllProfiles read reloads from the data manager.
            _allProfiles.Clear();
            return _dataManager.SaveData(pridanexProfile);
        }

        public bool Save(IPridanexProfileTreeNode pridanexProfileTreeNode)
        {
            if (!CheckIfDataAreValid(pridanexProfileTreeNode))
            {
                _logger.Debug("Data for " + pridanexProfileTreeNode + " are not valid.");
                OnErrorOccurred(ProfileManagerErrorType.ProfileTreeNodeDataNotValid);
                return false;
            }

            return _dataManager.SaveData(pridanexProfileTreeNode);
        }

        public bool Save(IPridanexArchive pridanexArchive)
        {
            if (!CheckIfDataAreValid(pridanexArchive))
            {
                _logger.Debug("Data for " + pridanexArchive + " are not valid.");
                OnErrorOccurred(ProfileManagerErrorType.ArchiveDataNotValid);
                return false;
            }

            return _dataManager.SaveData(pridanexArchive);
        }

        /// <summary>
        /// No validation or null check is done here; what happens depends on the data manager's
        /// Delete.
        /// </summary>
        public bool Delete(IPridanexDocument pridanexDocument)
        {
            return _dataManager.Delete(pridanexDocument);
        }

        public bool Delete(IPridanexProfile pridanexProfile)
        {
            // Cleared before deleting, for the same reason as in Save, so the removed profile no
            // longer shows in AllProfiles.
            _allProfiles.Clear();
            return _dataManager.Delete(pridanexProfile);
        }

        public bool Delete(IPridanexProfileTreeNode pridanexProfileTreeNode)
        {
            return _dataManager.Delete(pridanexProfileTreeNode);
        }

        /// <summary>
        /// Fails on a null document or one whose HasValidData is false, and raises an error
        /// specific to documents. The other overloads differ only in the error type they raise.
        /// </summary>
        public bool CheckIfDataAreValid(IPridanexDocument pridanexDocument)
        {
            if (pridanexDocument == null || !pridanexDocument.HasValidData)
            {
                OnErrorOccurred(ProfileManagerErrorType.DocumentHasOneOrMoreInvalidFields);
                return false;
            }

            return true;
        }

        public bool CheckIfDataAreValid(IPridanexProfile pridanexProfile)
        {
            if (pridanexProfile == null || !pridanexProfile.HasValidData)
            {
                OnErrorOccurred(ProfileManagerErrorType.ProfileHasOneOrMoreInvalidFields);
                return false;
            }

            return true;
        }

        public bool CheckIfDataAreValid(IPridanexProfileTreeNode pridanexProfileTreeNode)
        {
            if (pridanexProfileTreeNode == null || !pridanexProfileTreeNode.HasValidData)
            {
                OnErrorOccurred(ProfileManagerErrorType.ProfileTreeNodeHasOneOrMoreInvalidFields);
                return false;
            }

            return true;
        }

        public bool CheckIfDataAreValid(IPridanexArchive pridanexArchive)
        {
            if (pridanexArchive == null || !pridanexArchive.HasValidData)
            {
                OnErrorOccurred(ProfileManagerErrorType.ArchiveHasOneOrMoreInvalidFields);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps the profile in a new ProfileNode under the given node. The caller's node is
        /// changed in place and the return value is only false for null arguments.
        /// </summary>
        public bool AddProfileToTreeNode(IPridanexProfile pridanexProfile, IPridanexProfileTreeNode pridanexProfileTreeNode)
        {
            if (pridanexProfile == null || pridanexProfileTreeNode == null)
            {
                _logger.Error("One or more Parameter was null");
                OnErrorOccurred(ProfileManagerErrorType.OneOrMoreParameterWasNull);
                return false;
            }

            var profileNode = _dataManager.NewProfileTreeNode;
            profileNode.NodeType = PridanexProfileTreeNodeType.ProfileNode;
            profileNode.Data = pridanexProfile;
            // Only the in-memory tree changes; Save(IPridanexProfileTreeNode) persists it.
            pridanexProfileTreeNode.ChildNodes.Add(profileNode);
            return true;
        }

        /// <summary>
        /// Returns the new container node, whose Data is the name and whose Parent is the given
        /// node. It returns null for a blank name or a null parent; nothing is persisted until the
        /// tree is saved.
        /// </summary>
        public IPridanexProfileTreeNode AddContainerToTreeNode(string containerName, IPridanexProfileTreeNode pridanexProfileTreeNode)
        {
            if (string.IsNullOrWhiteSpace(containerName) || pridanexProfileTreeNode == null)
            {
                _logger.Error("One or more Parameter was null");
                OnErrorOccurred(ProfileManagerErrorType.OneOrMoreParameterWasNull);
                return null;
            }

            var containerNode = _dataManager.NewProfileTreeNode;
            containerNode.NodeType = PridanexProfileTreeNodeType.ContainerNode;
            containerNode.Data = containerName;
            containerNode.Parent = pridanexProfileTreeNode;
            pridanexProfileTreeNode.ChildNodes.Add(containerNode);
            return containerNode;
        }

        public IPridanexProfileTreeNode Clone(IPridanexProfileTreeNode pridanexProfileTreeNode)
        {
            if (pridanexProfileTreeNode == null)
            {
                _logger.Error("One or more Parameter was null");
                OnErrorOccurred(ProfileManagerErrorType.OneOrMoreParameterWasNull);
                return null;
            }

            // The copying itself is done by the node's own Clone, which is handed the data
            // manager.
            return pridanexProfileTreeNode.Clone(_dataManager);
        }

        /// <summary>
        /// Returns an empty list for a null user. A non-admin gets only their own tree, even a null
        /// one. An admin gets every user's tree that has at least one child: with three users, one
        /// of them with an empty tree, the list has two entries.
        /// </summary>
        public List<IPridanexProfileTreeNode> GetProfileTreeNodes(IPridanexUser actualUser, List<IPridanexUser> allUsers)
        {
            var profileTreeNodes = new List<IPridanexProfileTreeNode>();
            if (actualUser != null)
            {
                if (actualUser.UserGroup != PridanexUserGroupType.AdminUser)
                    profileTreeNodes.Add(actualUser.ProfilTree);
                else
                {
                    foreach (IPridanexUser user in allUsers)
                    {
                        if (user.ProfilTree != null && user.ProfilTree.ChildNodes.Count > 0)
                        {
                            profileTreeNodes.Add(user.ProfilTree);
                        }
                    }
                }
            }

            return profileTreeNodes;
        }

        /// <summary>
        /// Builds a temporary tree outside the data manager: a container named folderName with one
        /// ProfileNode per template. With no templates the container has no children.
        /// </summary>
        public IPridanexProfileTreeNode GetProfileTemplateTreeNode(string folderName)
        {
            var templateTreeNode = new PridanexProfileTreeNode { NodeType = PridanexProfileTreeNodeType.ContainerNode, Data = folderName };

            IPridanexProfileTreeNode profileTreeNode;
            foreach (var pridanexProfile in AllProfileTemplates)
            {
                profileTreeNode = new PridanexProfileTreeNode {NodeType = PridanexProfileTreeNodeType.ProfileNode, Data = pridanexProfile};
                templateTreeNode.ChildNodes.Add(profileTreeNode);
            }

            return templateTreeNode;
        }

        #endregion

        #region Private

        /// <summary>
        /// Raised only when there are subscribers; the error type is wrapped in a
        /// ProfileManagerErrorDefinition inside the event args.
        /// </summary>
        private void OnErrorOccurred(ProfileManagerErrorType errorType)
        {
            //Raise the event
            if (ErrorOccurred != null)
            {
                ErrorOccurred(this, new PridanexErrorEventArgs(new ProfileManagerErrorDefinition(errorType)));
            }
        }

        /// <summary>
        /// Loads the image, scales it and encodes it as JPEG. Any exception, for example a file
        /// that is not an image, is logged and turned into a null return.
        /// </summary>
        private MemoryStream GetStreamFormImagePath(string imagePath)
        {
            MemoryStream data;
            try
            {
                var inputImage = new Bitmap(imagePath);
                // The target size is fixed and ignores the aspect ratio: a 1000x1000 image is
                // stretched to 640x480.
                var scaledImage = ScaleBitmap(inputImage, 640, 480, InterpolationMode.HighQualityBicubic);

                data = new MemoryStream();
                scaledImage.Save(data, ImageFormat.Jpeg);
                // Rewinds the stream after Save so that later readers start at the first byte
                // rather than at the end.
                data.Position = 0;
            }
            catch (Exception exception)
            {
                _logger.Error(exception.Message, exception);
                return null;
            }
            return data;
        }

        /// <summary>
        /// Returns the source bitmap unchanged when either dimension is zero or negative, or when
        /// any step throws. Otherwise it returns a new bitmap of exactly width by height pixels.
        /// </summary>
        public static Bitmap ScaleBitmap(Bitmap source, int width, int height, InterpolationMode interpolationMode)
        {
            if (width <= 0 || height <= 0)
                return source;

            Bitmap result;
            try
            {                
                result = new Bitmap(width, height);
                // Copies the source's metadata property items to the result, so that data such as
                // EXIF is carried into the scaled image.
                foreach (var property in source.PropertyItems)
                {
                    result.SetPropertyItem(property);
                }

                using (var graphics = Graphics.FromImage(result))
                {
                    graphics.InterpolationMode = interpolationMode;
                    // The full source rectangle is mapped onto the full target rectangle. A
                    // 1280x960 source drawn into 640x480 is halved on each axis with the given
                    // interpolation.
                    graphics.DrawImage(source, new Rectangle(0, 0, width, height), new Rectangle(0, 0, source.Width, source.Height), GraphicsUnit.Pixel);
                }
            }
            catch (Exception)
            {
                return source;
            }
            return result;
        }

        #endregion
    }
}
