/*
 * Describes one soldering profile as a data contract: names, calibration value and ids, time and
 * temperature steps, four heater configurations, placer data and several numeric codes. The
 * nAutomation field is a bit set; the public Has and Set methods for desolder, place, solder and
 * inspection each read or change one bit through three private helpers, leaving the other bits as
 * they were.
 */
namespace LanreRia.DataObjects
{
    //----------------------------------------------------------------------------------------------
    // ProfilDataObj
    //----------------------------------------------------------------------------------------------
    #region ProfilDataObj
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using LanreRia;

    [DataContract]
    public class ProfilDataObj
    {
        /// <summary>
        /// Each flag has a single bit set, 0x1, 0x10, 0x100 and 0x1000, so they combine in
        /// nAutomation without overlap; desolder plus solder, for example, gives 257.
        /// </summary>
        public const uint SolderAutomationDesolder = 1;
        public const uint SolderAutomationPlace = 16;
        public const uint SolderAutomationSolder = 256;
        public const uint SolderAutomationInspection = 4096;
        #region Instanz Daten
        [DataMember]
        public string Guid;

        [DataMember]
        public uint nProfilID;

        [DataMember]
        public string sProfilName = string.Empty;

        [DataMember]
        public uint nCalibrationValue;

        [DataMember]
        public uint nImageID;

        [DataMember]
        public uint nDocID;

        [DataMember]
        public uint nDeviceType;

        [DataMember]
        public string sBoardName = string.Empty;

        [DataMember]
        public string sComponent = string.Empty;

        [DataMember]
        public string sPrintPosX = string.Empty;

        [DataMember]
        public string sPrintPosY = string.Empty;

        [DataMember]
        public uint nTime1;

        [DataMember]
        public uint nTime2;

        [DataMember]
        public uint nTime3;

        [DataMember]
        public uint nTime4;

        [DataMember]
        public uint nTime4Desolder;

        [DataMember]
        public uint nTempInit;

        [DataMember]
        public uint nTemp1;

        [DataMember]
        public uint nTemp2;

        [DataMember]
        public uint nTemp3;

        [DataMember]
        public uint nTemp3Desolder;

        [DataMember]
        public uint nTempLiquid;

        [DataMember]
        public uint nTempPipette;
        
        [DataMember]
        public HeaterConfigDataObj HeatertConfig1;

        [DataMember]
        public HeaterConfigDataObj HeatertConfig2;

        [DataMember]
        public HeaterConfigDataObj HeatertConfig3;

        [DataMember]
        public HeaterConfigDataObj HeatertConfig4;

        /// <summary>
        /// Bit set of the four flags above; bits outside those flags are left untouched by the
        /// helper methods.
        /// </summary>
        [DataMember]
        public uint nAutomation;

        [DataMember]
        public uint nSynchronisation;

        [DataMember]
        public uint nOrientationResID;

        [DataMember]
        public PlacerDataObj PlacerData;

        [DataMember]
        public uint nSensor = 0;

        [DataMember]
        public uint nAdapterResID;

        [DataMember]
        public uint nHeadPos;

        [DataMember]
        public uint nProfilType;

        #endregion

        #region Methoden

        /// <summary>
        /// Creating the four heater configs and the placer data here keeps them non-null on new
        /// objects; DataContractSerializer does not call this constructor, so after deserialization
        /// they are null if the incoming data lacks them.
        /// </summary>
        public ProfilDataObj()
        {
            HeatertConfig1 = new HeaterConfigDataObj();
            HeatertConfig2 = new HeaterConfigDataObj();
            HeatertConfig3 = new HeaterConfigDataObj();
            HeatertConfig4 = new HeaterConfigDataObj();
            PlacerData = new PlacerDataObj();
        }

        /// <summary>
        /// True when any bit of the mask is set in nAutomation; with the single-bit flags used here
        /// that means the flag is on.
        /// </summary>
        private bool HasAutomation(uint automation)
        {
            return (nAutomation & automation) != 0;
        }

        /// <summary>
        /// Bitwise OR, so setting a flag that is already set changes nothing.
        /// </summary>
        private void SetAutomation(uint automation)
        {
            nAutomation |= automation;
        }

        /// <summary>
        /// Clears the mask bits with AND NOT; with nAutomation at 272 (solder plus place), removing
        /// 256 leaves 16.
        /// </summary>
        private void RemoveAutomation(uint automation)
        {
            nAutomation &= ~automation;
        }

        public bool HasDesolderAutomation()
        {
            return HasAutomation(SolderAutomationDesolder);
        }
        /// <summary>
        /// Routes to SetAutomation or RemoveAutomation, the same pattern as place, solder and
        /// inspection below. Trace: from 0, SetSolderAutomation(true) gives 256,
        /// SetPlaceAutomation(true) gives 272, and HasDesolderAutomation then returns false because
        /// 272 &amp; 1 is 0.
        /// </summary>
        public void SetDesolderAutomation(bool set)
        {
            if (set)
            {
                SetAutomation(SolderAutomationDesolder);
            }
            else
            {
                RemoveAutomation(SolderAutomationDesolder);
            }
        }

        public bool HasPlaceAutomation()
        {
            return HasAutomation(SolderAutomationPlace);
        }
        public void SetPlaceAutomation(bool set)
        {
            if (set)
            {
                SetAutomation(SolderAutomationPlace);
            }
            else
            {
                RemoveAutomation(SolderAutomationPlace);
            }
        }

        public bool HasSolderAutomation()
        {
            return HasAutomation(SolderAutomationSolder);
        }
        public void SetSolderAutomation(bool set)
        {
            if (set)
            {
                SetAutomation(SolderAutomationSolder);
            }
            else
            {
                RemoveAutomation(SolderAutomationSolder);
            }
        }

        public bool HasInspectionAutomation()
        {
            return HasAutomation(SolderAutomationInspection);
        }
        public void SetInspectionAutomation(bool set)
        {
            if (set)
            {
                SetAutomation(SolderAutomationInspection);
            }
            else
            {
                RemoveAutomation(SolderAutomationInspection);
            }
        }
        #endregion
    }
    #endregion ProfilDataObj
}
