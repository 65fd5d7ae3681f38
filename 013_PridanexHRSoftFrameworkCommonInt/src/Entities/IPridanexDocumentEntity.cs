/*
 * Describes a document tied to a profile by ProfileID. Its bytes sit in SerializedDocument, next
 * to a read-only Document object, a type string, name, comment, optional creation date and a WPF
 * thumbnail.
 */
using System;
using System.Windows.Media.Imaging;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexDocumentEntity : IBaseEntity
    {
        #region Properties

        string Comment { get; set; }

        DateTime? CreationDate { get; set; }

        object Document { get; }

        string DocumentType { get; set; }

        string Name { get; set; }

        Guid ProfileID { get; set; }

        byte[] SerializedDocument { get; set; }

        BitmapSource Thumbnail { get; set; }

        #endregion
    }
}
