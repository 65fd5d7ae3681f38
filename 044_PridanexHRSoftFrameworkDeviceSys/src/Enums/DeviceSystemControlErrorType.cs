namespace Pridanex.HRSoft.Framework.Device.SystemControl.Enums {
    /// <summary>
    /// HRJet SystemControl Receipt errors
    /// </summary>
    public enum DeviceSystemControlErrorType {
        /// <summary>
        /// -1 sits below NoError and outside the device code ranges listed here, so it marks a
        /// result not yet known.
        /// </summary>
        ErrorPending = -1,                      //Default undefined state

        NoError = 0x00,                         //No Error (Operation OK)
                                                //0x01-0x0F reserved (device specific messages which are not part of the general protocol definition)

        FunctionCodeUndefined = 0x01,           //Error source : Message

        AddressNotDefined = 0x02,               //Error source : Message

        InvalidData = 0x03,                     //Error source : Message

        ChecksumError = 0x04,                   //Error source : Message

        Timeout = 0x05,                         //Error source : Message

        NotWritable = 0x06,                     //Error source : Message

        DataOutOfRange = 0x07,                  //Error source : Message

        /// <summary>
        /// 0x08 and 0x09 have no member; casting such a value gives an unnamed enum whose ToString
        /// shows the number.
        /// </summary>
        AddressNotReached = 0x0A,               //Error source : Message

        NotReadable = 0x0B,                     //Error source : Message

        NoFreeRam = 0x0C,                       //Error source : Message

        TaskNotFound = 0x0D,                    //Error source : Message

        NoTaskToChange = 0x0E,                  //Error source : Message

        //0x1F-0x6F -> Application Message Error Code (application side specific errors)

        //0x70-0x7F reserved (device specific errors – for messages and application side)

    }
}
