/*
 * Holds one archived record: user and profile, CSV and image documents, document settings and
 * descriptive fields. HasValidData requires only a user and a profile, logging what it checked
 * when debug logging is on, while ToString builds a short label from the date, user, profile and
 * description.
 */
using System;
using System.Reflection;
using EvdeNo.Common.Interfaces;
using log4net;

namespace EvdeNo.Common
{
    public class PridanexArchive : IPridanexArchive
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool IsSaved { get; set; }

        #region IPridanexArchive Members

        public IPridanexUser User { get; set; }
        public IPridanexProfile Profile { get; set; }
        public IPridanexDocument CsvDocument { get; set; }
        public IPridanexDocument ImageDocument { get; set; }
        public long TimeSpan { get; set; }
        public string TrackingCode { get; set; }
        public string Description { get; set; }
        public DateTime ArchivDate { get; set; }
        public string ProfilCsvFile { get; set; }
        public string ImageFileName { get; set; }
        public virtual IPridanexDocumentSettings DocSetting { get; set; }

        public bool HasValidData
        {
            get
            {
                // The guard avoids building the log text when debug output is off.
                if (_logger.IsDebugEnabled)
                {
                    string user = User == null ? "[null]" : User.ToString();
                    string profile = Profile == null ? "[null]" : Profile.ToString();
                    _logger.Debug("User=" + user + ", Profile=" + profile + "Description='" + (Description ?? "[null]") + "'");
                }
                // Documents, tracking code and description are not part of the check.
                return User != null && Profile != null;
            }
        }

        #endregion

        public override string ToString()
        {
            string user = User == null ? "<null>" : User.ToString();
            string profil = Profile == null ? "<null>" : Profile.ToString();
            // Gives date:user,profile,description, with <null> for a missing user or profile; the
            // date format follows the current culture.
            return ArchivDate.ToShortDateString() + ":" + user + "," + profil + "," + Description;
        }
    }
}
