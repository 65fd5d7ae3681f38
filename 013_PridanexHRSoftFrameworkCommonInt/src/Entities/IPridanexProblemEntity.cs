/*
 * Holds a reported problem with title, description and e-mail address, and a creation date callers
 * can only read.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexProblemEntity : IBaseEntity
    {
        #region Properties

        DateTime CreationDate { get; }

        string EMailAddress { get; set; }

        string ProblemDescription { get; set; }

        string ProblemTitle { get; set; }

        #endregion
    }
}
