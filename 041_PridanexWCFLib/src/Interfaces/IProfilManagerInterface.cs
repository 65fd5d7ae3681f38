/*
 * Service contract for solder profiles carried as ProfilDataObj. A profile is created under a
 * parent id, then read, updated or deleted, and single fields can be changed, such as linked
 * document and image ids, calibration value and positions. It also reads related heater and placer
 * data and queries profile lists, which come back as DataTable. Each operation takes the
 * transaction id first.
 */
namespace Pridanex.WCF.Lib.Interfaces
{
    using System.Data;
    using System.ServiceModel;
    using LanreRia.DataObjects;
    [ServiceContract]
    public interface IProfilManagerInterface
    {
        [OperationContract]
        DataTable GetAvailableIrsParameter(int nTransActionId, uint nDeviceTyp);
        /// <summary>
        /// Returns the uint id under which the profile is stored; GetProfilById and the
        /// single-field updates take such an id.
        /// </summary>
        [OperationContract]
        uint InsertNewProfil(int nTransActionId, ProfilDataObj data, uint parentId);
        [OperationContract]
        ProfilDataObj GetProfilById(int nTransActionId, uint nId);
        [OperationContract]
        bool UpdateProfil(int nTransActionId, ProfilDataObj data);
        [OperationContract]
        bool DeleteProfil(int nTransActionId, uint nId);
        [OperationContract]
        bool UpdateProfilDocId(int nTransActionId, uint nId, uint nDocId);
        [OperationContract]
        bool UpdateProfilImageId(int nTransActionId, uint nId, uint nImageId);
        [OperationContract]
        bool UpdateCalibrationValue(int nTransActionId, uint nId, uint nCalValue);

        [OperationContract]
        bool UpdatePrintPosition(int nTransActionId, uint nId, int nPosX, int nPosY);

        [OperationContract]
        bool UpdateTargetPosition(int nTransActionId, uint nId, int nPosX, int nPosY);

        [OperationContract]
        bool UpdatePlacerPosition(int nTransActionId, uint nId, int nPosition);

        [OperationContract]
        HeaterConfigDataObj GetHeaterConfigById(int nTransActionId, uint nId);
        [OperationContract]
        PlacerDataObj GetPositionBySolderId(int nTransActionId, uint nId);

        /// <summary>
        /// profilIdFilter has the string type that
        /// ISolderManagerTree.GetSolderProfilIdFilterFromContainerNode returns.
        /// </summary>
        [OperationContract]
        DataTable GetSolderProfilQueryFromMultipleParam(int nTransActionId, ProfilDataObj data, string profilIdFilter, int nSearchType);

        [OperationContract]
        DataTable GetSolderProfilQueryFromProfilIdToken(int nTransActionId, string profilIdToken);

        /// <summary>
        /// The filter arrives as one free string, so the implementation, not this contract, sets
        /// which syntax is accepted.
        /// </summary>
        [OperationContract]
        DataTable GetSolderProfilQuery(int nTransActionId, string sWhereStatement);

        [OperationContract]
        DataTable GetProfilTemplates(int nTransActionId, string language);

        [OperationContract]
        ProfilDataObj GetTemplateProfilById(int nTransActionId, uint nId);
    }
}
