/*
 * Records one calibration as a data contract: its date, the user name, and a gain and offset pair
 * for each of Te1 and Te2, with a static TokenSize of 5.
 */
namespace LanreRia.DataObjects
{
    using System.Runtime.Serialization;
    using System;
    using LanreRia;

    [DataContract]
    public class CalibrationObj
    {
        [DataMember]
        public System.DateTime CalDate { get; set; }
        [DataMember]
        public string User { get; set; }
        [DataMember]
        public double GainTe1 { get; set; }
        [DataMember]
        public double OffsetTe1 { get; set; }
        [DataMember]
        public double GainTe2 { get; set; }
        [DataMember]
        public double OffsetTe2 { get; set; }
        [DataMember]
        public static int TokenSize = 5;

        public CalibrationObj()
        {
            

        }

    }
}
