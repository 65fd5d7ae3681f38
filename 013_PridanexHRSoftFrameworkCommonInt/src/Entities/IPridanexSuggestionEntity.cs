/*
 * Holds a suggestion with title, description, sender name and e-mail, and a read-only creation
 * date.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexSuggestionEntity : IBaseEntity
    {
        #region Properties

        DateTime CreationDate { get; }

        string EMailAddress { get; set; }

        string Name { get; set; }

        string SuggestionDescription { get; set; }

        string SuggestionTitel { get; set; }

        #endregion
    }
}
