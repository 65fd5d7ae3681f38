/*
 * Holds a feedback entry with sender name and e-mail, the text, a short rating, and a creation
 * date callers can only read.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexFeedbackEntity : IBaseEntity
    {
        #region Properties

        DateTime CreationDate { get; }

        string EMailAddress { get; set; }

        string Feedback { get; set; }

        string Name { get; set; }
        short Rating { get; set; }

        #endregion
    }
}
