/*
 * Byte-backed values where 0, the default, means Undefined.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
   [Serializable]
   public enum PridanexGenderType : byte
   {
       Undefined=0,
       Male=1,
       Female=2
   }
}
