/*
 * Holds constants for database files and schema versions: the SQL Server data and log file
 * extensions, one constant for each schema version from 1 to 9, and a text describing what each
 * upgrade step changed. CurrentDbVersion exposes the private Dbversion as the version the schema
 * is expected to have.
 */
using System;

namespace Pridanex.WCF.Lib.Constants
{
    public static class DbServiceConstants
    {
        #region datamember

        public const string SqlFileExtensionMdf = ".mdf";
        public const string SqlFileExtensionLdf = ".ldf";

        // make change in this file to alter db version
        public const int DbStartVersion = 1;
        public const int DbVersion2 = 2;
        public const int DbVersion3 = 3;
        public const int DbVersion4 = 4;
        public const int DbVersion5 = 5;
        public const int DbVersion6 = 6;
        public const int DbVersion7 = 7;
        public const int DbVersion8 = 8;
        public const int DbVersion9 = 9;
        /// <summary>
        /// Must equal the highest DbVersionN constant; raising it without adding a matching
        /// constant and a case in GetVersionDescription leaves the new version described by an
        /// empty string.
        /// </summary>
        private const int Dbversion = 9;

        #endregion

        public static int CurrentDbVersion
        {
            get { return Dbversion;}
        }

        /// <summary>
        /// Describes the step that upgrades to the given version; DbStartVersion and any number
        /// outside 2 to 9 fall through the switch and return an empty string.
        /// </summary>
        public static string GetVersionDescription(int version)
        {
            var sDesc = string.Empty;

            switch (version)
            {
                case DbVersion2:
                    // Each text embeds the version number through Convert.ToString, e.g. version 6
                    // yields a text starting "alter to version 6", and versions 6 to 9 add a note
                    // on what changed.
                    sDesc = string.Format("alter to version {0} from 21.09.2012", Convert.ToString(DbVersion2));
                    break;
                case DbVersion3:
                    sDesc = string.Format("alter to version {0} from 12.10.2012", Convert.ToString(DbVersion3));
                    break;
                case DbVersion4:
                    sDesc = string.Format("alter to version {0} from 04.11.2012", Convert.ToString(DbVersion4));
                    break;
                case DbVersion5:
                    sDesc = string.Format("alter to version {0} from 04.11.2012", Convert.ToString(DbVersion5));
                    break;
                case DbVersion6:
                    sDesc = string.Format("alter to version {0} from 12.12.2012. New calibration table", Convert.ToString(DbVersion6));
                    break;
                case DbVersion7:
                    sDesc = string.Format("alter to version {0} from 26.05.2013. Add UUID for profil and document tables.", Convert.ToString(DbVersion7));
                    break;
                case DbVersion8:
                    sDesc = string.Format("alter to version {0} from 30.05.2013. Alter profil table for new desolder and solder automation.", Convert.ToString(DbVersion8));
                    break;
                case DbVersion9:
                    sDesc = string.Format("alter to version {0} from 22.10.2013. Alter profil table for revoke profil type and shift solder automation field.", Convert.ToString(DbVersion9));
                    break;
            }

            return sDesc;
        }
    }
}
