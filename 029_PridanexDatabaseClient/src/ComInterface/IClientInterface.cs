namespace Pridanex.Database.Client.ComInterface
{
    /// <summary> PRIDANEX database client: all client operations in one interface.</summary>
    public interface IClientInterface : IDbClientBaseInterface, IDbClientTransactionInterface,
                                        IDbClientDataManagerInterface, IDbClientDocumentInterface,
                                        IDbClientProfilManagerInterface, ISettingsManagerBase,
                                        IDbClientAuthentificationInterface, IClientArchivManagerBase
    {
    }
}
