/*
 * Serializable settings record that names a database, its server instance and the credentials, all
 * held as plain strings.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2
{
    [System.Serializable]
    public class DatabaseConnection
    {
        public string Database { get; set; }
        public string DatabaseServerInstance { get; set; }
        public string Password { get; set; }
        public string Username { get; set; }
    }
}
