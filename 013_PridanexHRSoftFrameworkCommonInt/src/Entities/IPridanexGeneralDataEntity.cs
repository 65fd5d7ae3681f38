/*
 * Holds a keyed data entry with a string value and a binary value side by side, plus a DataType
 * string and a creation time.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexGeneralDataEntity : IBaseEntity
    {
        #region Properties

        byte[] BinaryValue { get; set; }

        DateTime CreationTime { get; set; }

        string DataType { get; set; }

        string Key { get; set; }

        string StringValue { get; set; }

        #endregion
    }
}
