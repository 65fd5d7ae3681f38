/*
 * Service contract for storing documents and images under uint ids. Inserting returns the new id,
 * and that id then drives replacing, reading, describing and deleting. Every operation takes the
 * transaction id as its first argument.
 */
namespace Pridanex.WCF.Lib.Interfaces
{
    using System.ServiceModel;
    using System.IO;
    [ServiceContract]
    public interface IDocumentManagerInterface
    {
        [OperationContract]
        uint InsertNewDocument(int nTransActionId, string sDescription, string sDocPath);
        [OperationContract]
        uint InsertNewImage(int nTransActionId, string sDescription, string sImagePath);
        [OperationContract]
        bool ReplaceDocument(int nTransActionId, uint nId, string sDocPath);

        [OperationContract]
        bool ReplaceImage(int nTransActionId, uint nId, string sImagePath);

        [OperationContract]
        string GetDocumentById(int nTransActionId, string sOutputPath, uint nId);

        /// <summary>
        /// As the return value, the Stream is the whole reply body, so the binding's transfer mode
        /// decides whether it is streamed or buffered.
        /// </summary>
        [OperationContract]
        Stream GetDocumentStreamById(int nTransActionId, uint nId);

        [OperationContract]
        string GetDocumentDescription(int nTransActionId, uint nId);
        [OperationContract]
        bool UpdateDocumentDescription(int nTransActionId, uint nId, string sDescription);
        [OperationContract]
        bool DeleteDocumentById(int nTransActionId, uint nId);
       
    }
}
