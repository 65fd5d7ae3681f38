/*
 * Holds one application user as a data contract with public fields: id, name, password, a numeric
 * group, description, block, login and deprecation flags, app name and two timestamps.
 */
namespace LanreRia.DataObjects
{
    //----------------------------------------------------------------------------------------------
    // AppUser
    //----------------------------------------------------------------------------------------------
    #region AppUser
    using System.Runtime.Serialization;
    using LanreRia;
    
    [DataContract]
    public class AppUser
    {
        #region Instanz Daten
        
        [DataMember]
        public uint nUserId;
        
        [DataMember]
        public string sUserName = string.Empty;
        
        [DataMember]
        public string sPassword = string.Empty;
        
        [DataMember]
        public uint nUserGroup;
        
        [DataMember]
        public string sDescription = string.Empty;
        
        /// <summary>
        /// Initializers such as DateTime.Now here, and true for the two flags below, run only on
        /// construction; DataContractSerializer skips constructors, so members absent from incoming
        /// data come back as null, false or default dates.
        /// </summary>
        [DataMember]
        public System.DateTime dateCreate = System.DateTime.Now;
        
        [DataMember]
        public bool bUserBlocked;
        
        [DataMember]
        public uint nLogginCount;
        
        [DataMember]
        public bool bUserLoggedIn;

        [DataMember]
        public bool bUserDeprecated;

        [DataMember]
        public string sAppName = string.Empty;
        
        [DataMember]
        public System.DateTime dateLastLock = System.DateTime.Now;

        [DataMember]
        public bool bUserShowDocs = true;

        [DataMember]
        public bool bAutoArchiv = true;

        #endregion
    }
    #endregion AppUser
}
