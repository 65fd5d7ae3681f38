/*
 * Declares WCF operations for user management. The first twelve share names and result types with
 * UserTable methods, taking an int nTransActionId where those methods take a SqlTransaction. The
 * last two take no transaction id.
 */
using System.IO;
using System.ServiceModel;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Interfaces
{
    [ServiceContract]
    public interface IAuthentificationInterface
    {
        [OperationContract]
        uint AddNewUser(int nTransActionId, AppUser user);

        [OperationContract]
        AppUser GetLastLoggedUser(int nTransActionId);

        [OperationContract]
        AppUser GetUserByCredentials(int nTransActionId, string sName, string sPassword);

        [OperationContract]
        AppUser GetUserById(int nTransActionId, uint nId);

        [OperationContract]
        AppUser GetUserByName(int nTransActionId, string sName);

        [OperationContract]
        bool LoggInUser(int nTransActionId, uint id);

        [OperationContract]
        bool LoggOutUser(int nTransActionId, uint id);

        [OperationContract]
        bool EditUser(int nTransActionId, AppUser user);

        [OperationContract]
        bool DeleteUserById(int nTransActionId, uint nId);

        [OperationContract]
        bool RemoveDeleteFlagByUserId(int nTransActionId, uint nId);

        [OperationContract]
        AppUser[] GetUserList(int nTransActionId, string sFilter);

        [OperationContract]
        uint GetUserCount(int nTransActionId);

        /// <summary>
        /// Takes no arguments and reports its result as a bool, while GetTestStream returns a
        /// Stream.
        /// </summary>
        [OperationContract]
        bool CheckUserToProfilTreeConsistence();

        [OperationContract]
        Stream GetTestStream();
    }
}
