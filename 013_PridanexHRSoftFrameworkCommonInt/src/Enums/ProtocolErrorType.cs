namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    using System;

    /// <summary>
    /// Codes 1 to 7 and 10 to 23 are explicit; 8 and 9 are unassigned, so code that walks a numeric
    /// range must skip them. Codes 1 to 14 carry the PridanexProtocol prefix, and from 15 on the
    /// names do not.
    /// </summary>
    public enum ProtocolErrorType
    {
        /// <summary>
        /// Undefined is 0, so a zeroed or default value carries no error. Any int, including 8 or
        /// 9, casts to this type without error, so a received number may not match a named member.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// The function code is not available for board.  
        /// </summary>
        PridanexProtocolFunctionCodeUnknown = 1,

        /// <summary>
        /// Register address is unknown in board   
        /// </summary>
        PridanexProtocolRegisterAddressUnknown = 2,

        /// <summary>
        /// This value is not possible in this situation. 
        /// </summary>
        PridanexProtocolDataNotAllowed = 3,

        /// <summary>
        /// This telegram has wrong count (0x00 to 0x0F).  
        /// </summary>
        PridanexProtocolChecksumNotCorrect = 4,

        /// <summary>
        /// The board did not get an answer.    
        /// </summary>
        PridanexProtocolTimeout = 5,

        /// <summary>
        /// A writing attempt was made to a read-only address.  
        /// </summary>
        PridanexProtocolReadOnly = 6,

        /// <summary>
        /// There are within one telegram more data values than forseen.   
        /// </summary>
        PridanexProtocolDataLengthToLong = 7,

        /// <summary>
        /// A task is already starting.   
        /// </summary>
        PridanexProtocolNotReached = 10,

        /// <summary>
        /// ReadRegister that cannot be read was requested.  
        /// </summary>
        PridanexProtocolNotReadable = 11,

        /// <summary>
        /// There is not free job for starting.  
        /// </summary>
        PridanexProtocolTaskNoSpace = 12,

        /// <summary>
        /// It was no task found for stopping.   
        /// </summary>
        PridanexProtocolTaskNotFound = 13,

        /// <summary>
        /// Task can not be changed.   
        /// </summary>
        PridanexProtocolTaskNoChange = 14,

        /// <summary>
        /// Index in Global_Error_Index is unknown    
        /// </summary>
        UnknownErrorIndex = 15,

        /// <summary>
        /// Index in   --global error code is unknown  
        /// </summary>
        UnknownErrorCode = 16,

        /// <summary>
        /// command in cmd register isn't available 
        /// </summary>
        UnknownCommandType = 17,

        /// <summary>
        /// CommandKey wasn't defined 
        /// </summary>
        UnknownCommandKey = 18,

        /// <summary>
        /// It is possible to parse reseive value
        /// </summary>
        CouldNotParseResultValue = 19,

        /// <summary>
        /// received value can not be assigned to command
        /// </summary>
        UnknownResultValues = 20,

        /// <summary>
        /// Parameter null is not allowed.
        /// </summary>
        NullParameterNotAllowed = 21,

        /// <summary>
        /// Message type do not with in PridanexProtocolVersion 
        /// </summary>
        WrongProtocol = 22,

        /// <summary>
        /// Parameter has wrong value
        /// </summary>
        UnknownParameterValue = 23
    }
}
