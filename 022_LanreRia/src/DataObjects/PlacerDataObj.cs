/*
 * Stores placement settings as a data contract: an id, filter value, automation code, target X and
 * Y, a Z position, place mode, X and Y scale and two image invert flags.
 */
namespace LanreRia.DataObjects
{
    //----------------------------------------------------------------------------------------------
    // PlacerDataObj
    //----------------------------------------------------------------------------------------------
    #region PlacerDataObj
    using System.Runtime.Serialization;
    using LanreRia;

    [DataContract]
    public class PlacerDataObj
    {
        #region Instanz Daten

        [DataMember]
        public uint nPlacerID;

        [DataMember]
        public uint nFilterValue;

        [DataMember]
        public int nAutomation;

        [DataMember]
        public int nTargetPosX;

        [DataMember]
        public int nTargetPosY;

        [DataMember]
        public int nPlacerPosZ;

        [DataMember]
        public int nPlaceMode;

        [DataMember]
        public int nScaleX;

        [DataMember]
        public int nScaleY;

        /// <summary>
        /// Despite the n prefix, this and the next member are bools and start as false.
        /// </summary>
        [DataMember]
        public bool nInvertTargetImageOperator;

        [DataMember]
        public bool nInvertComponentImageOperator;

        #endregion
    }
    #endregion PlacerDataObj
}
