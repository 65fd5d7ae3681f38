using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using GarneVo.Basic;
using Pridanex.Database.Client.ComInterface;
using LanreRia.DataObjects;
using Pridanex.WCF.Lib.Interfaces;

namespace Pridanex.Database.Client.Base
{
    /// <summary>
    /// Base class for PRIDANEX database client handling.
    /// </summary>
    public class DBClientArchivManagerBase : DBClientAuthentificationBase, IClientArchivManagerBase
    {
        /// <summary>
        /// Results of the last query. The row-to-token methods read from these tables, so the
        /// matching query method must run first. Each query replaces the previous table.
        /// </summary>
        private DataTable _archivTable;
        private DataTable _trackingTable;
        /// <summary>
        /// Last fetched archive entry. The per-archive getters reuse it when the id matches and
        /// fetch again otherwise.
        /// </summary>
        private ArchiveObj _archiveObj;
        /// <summary>
        /// Rows from the last ReadArchivCsv call. The temporary file is deleted right after
        /// parsing, so these rows are the only copy.
        /// </summary>
        private List<string[]> _archiveCsv; 

        /// <summary>
        /// Insert a new archive entry.
        /// </summary>
        /// <returns>Index of new archive entry, zero otherwise</returns>
        public uint InsertNewArchivEntry(int nTransActionId, ArchiveObj data)
        {
            return IsHostAvailable() ? MyHost.InsertNewArchivEntry(nTransActionId, data) : (uint)0;
        }

        /// <summary>
        /// Get all tracking informations referring to sWhereStatement.
        /// </summary>
        /// <returns> Number of entries matching the statement.</returns>
        public int GetUserTrackingResult(string sWhereStatement)
        {
            if (IsHostAvailable())
            {
                // Assigned even when the host returns null, so later row reads return an empty
                // string instead of stale rows.
                _trackingTable = MyHost.GetUserTrackingResult(sWhereStatement);
                if (_trackingTable != null)
                    return _trackingTable.Rows.Count;
            }
            return 0;
        }

        /// <summary>
        /// Get archiv entries referring to sWhereStatement.
        /// </summary>
        /// <returns> Number of entries matching the statement.</returns>
        public int GetArchivQueryResult(string sWhereStatement)
        {
            if (IsHostAvailable())
            {
                // Assigned even when the host returns null, so later row reads return an empty
                // string instead of stale rows.
                _archivTable = MyHost.GetArchivQueryResult(sWhereStatement);
                if (_archivTable != null)
                    return _archivTable.Rows.Count;
            }
            return 0;
        }

        /// <summary>
        /// Get archiv entry by unique record identifier.
        /// </summary>
        public bool GetArchivEntry(int nTransActionId, uint nId)
        {
            if (IsHostAvailable())
            {
                // A failed lookup stores null and clears the cache, so the next getter fetches
                // again rather than using an old entry.
                _archiveObj = MyHost.GetArchivEntry(nTransActionId, nId);
                if (_archiveObj != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Convert single row from archiv entry to token representation.
        /// </summary>
        /// <param name="rowIndex"> Row index into archiv result.</param>
        /// <returns> Empty string if not found.</returns>
        public string GetArchivRowToToken(int rowIndex)
        {
            // Returns empty before any query, or when the index is at or beyond the row count.
            if (_archivTable == null || (rowIndex >= _archivTable.Rows.Count))
                return string.Empty;

            var toRet = string.Empty;
            // A missing column, or DBNull in a converted field, throws here and is turned into an
            // empty string.
            try
            {
                var row = _archivTable.Rows[rowIndex];
                if (row != null)
                {
                    // C008 is split into two fields. The date has no leading zeros and the time
                    // uses 24-hour format, with ':' replaced by the current culture's time
                    // separator.
                    var date = Convert.ToDateTime(row["C008"]);
                    // The list order defines the token field positions, so do not reorder or
                    // insert fields.
                    var list = new List<string>
                    {
                        Convert.ToString(row["C000"]),//id
                        Convert.ToString(row["C001"]),//aid
                        Convert.ToString(row["C002"]),//pid
                        Convert.ToString(row["C003"]),//uid
                        Convert.ToString(row["C004"]),//did
                        Convert.ToString(row["C005"]),//iid
                        Convert.ToString(row["C006"]),//descr
                        string.Format("{0:d.M.yyyy}", date), //date
                        string.Format("{0:HH:mm}", date), //time
                        Convert.ToString(row["profilname"]),//profil's name
                        Convert.ToString(row["board"]),//board
                        Convert.ToString(row["component"]),//component
                        Convert.ToString(row["type"]),//type
                        Convert.ToString(row["imgid"]),//image id
                        Convert.ToString(row["docid"]),//document id
                        Convert.ToString(row["username"]),//user name
                    };
                    toRet = InterfaceFunctions.GetParameterArray(list);
                }
            }
            catch (Exception) { toRet = string.Empty; }
            return toRet;
        }

        /// <summary>
        /// Convert single row from tracking informations to token representation.
        /// </summary>
        /// <param name="rowIndex"> Row index into tracking result.</param>
        /// <returns> Empty string if not found.</returns>
        public string GetTrackingRowToToken(int rowIndex)
        {
            if (_trackingTable == null || (rowIndex >= _trackingTable.Rows.Count))
                return string.Empty;

            var toRet = string.Empty;
            try
            {
                var row = _trackingTable.Rows[rowIndex];
                if (row != null)
                {
                    // Fields go out in year, month, day, count order, so keep that order.
                    var list = new List<string>
                    {
                        Convert.ToString(row["year"]),//year
                        Convert.ToString(row["month"]),//month
                        Convert.ToString(row["day"]),//day
                        Convert.ToString(row["count"]),//count
                    };
                    toRet = InterfaceFunctions.GetParameterArray(list);
                }
            }
            catch (Exception) { toRet = string.Empty; }
            return toRet;
        }


        /// <summary>
        /// Get description of archiv pointed to by archivId.
        /// </summary>
        public string GetArchivDescription(uint archivId)
        {
            // Uses the cached entry when the ids match. Otherwise it fetches with transaction id
            // 0.
            if (_archiveObj == null || (_archiveObj.ArchivId != archivId))
            {
                if (!GetArchivEntry(0, archivId))
                    return string.Empty;
            }

            return _archiveObj != null ? _archiveObj.Description : string.Empty;
        }

        /// <summary>
        /// Get user's name by archivId.
        /// </summary>
        public string GetArchivUserName(uint archivId)
        {
            if (_archiveObj == null || (_archiveObj.ArchivId != archivId))
            {
                if (!GetArchivEntry(0, archivId))
                    return string.Empty;
            }

            if (_archiveObj != null)
            {
                // A second host call resolves the user name. The result is empty when that user is
                // not found.
                var user = GetUserById(0, _archiveObj.UserId);
                if (user != null)
                    return user.sUserName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Zero means no entry was found or the entry has no CSV document, and ReadArchivCsv treats
        /// it as nothing to read.
        /// </summary>
        private uint GetArchivCsvId(uint archivId)
        {
            if (_archiveObj == null || (_archiveObj.ArchivId != archivId))
            {
                if (!GetArchivEntry(0, archivId))
                    return 0;
            }

            return _archiveObj != null ? _archiveObj.CsvId : (uint) 0;
        }

        /// <summary>
        /// Get archived model settings for archiv entry pointed to by archivId 
        /// in token representation.
        /// </summary>
        public string GetArchivModelToken(uint archivId)
        {
            if (_archiveObj == null || (_archiveObj.ArchivId != archivId))
            {
                if (!GetArchivEntry(0, archivId))
                    return string.Empty;
            }

            if (_archiveObj == null)
                return string.Empty;

            var toRet = string.Empty;
            try
            {
                // Returns an empty string when the entry has no device settings.
                if (_archiveObj.DocSetting != null)
                {
                    // The list order defines the token field positions.
                    var list = new List<string>
                    {
                        _archiveObj.DocSetting.SerialNumber,
                        _archiveObj.DocSetting.FirmwareVersion,
                        _archiveObj.DocSetting.OstrBusyTime,
                        _archiveObj.DocSetting.IrBusyTime,
                        _archiveObj.DocSetting.InteriorTemp,
                        _archiveObj.DocSetting.DeviceId,
                        _archiveObj.DocSetting.TrackingId,
                        Convert.ToString(_archiveObj.DocSetting.AutoRecordStart),
                        Convert.ToString(_archiveObj.DocSetting.AutoRecordStop),
                        Convert.ToString(_archiveObj.DocSetting.TopCoolingType),
                        Convert.ToString(_archiveObj.DocSetting.BotCoolingType),
                        _archiveObj.DocSetting.DocName,
                        _archiveObj.DocSetting.RecordDate,

                    };
                    toRet = InterfaceFunctions.GetParameterArray(list);
                }
            }
            catch (Exception) { toRet = string.Empty; }
            return toRet;
        }

        /// <summary>
        /// Read archived record data file into List of string[] with given delimater.
        /// Use GetArchivCsvRow afterwards to read single rows.
        /// </summary>
        /// <returns> List entry count.</returns>
        public int ReadArchivCsv(string delimater, uint archivId)
        {
            // Steps run in this order: fetch the document into the temp folder, parse it, then
            // delete the temp copy.
            var csvId = GetArchivCsvId(archivId);
            if (csvId == 0)
                return 0;

            var filePath = GetDocumentById(0, SpecialFolder.GetMyTempDir(), csvId);
            var parser = new CsvWriter{Delimiter = delimater};
            // Replaces the previous rows. A null result gives a count of zero.
            _archiveCsv = parser.ParseCsv(filePath);
            FileUtil.DeleteFile(filePath);

            return _archiveCsv != null ? _archiveCsv.Count : 0;
        }

        /// <summary>
        /// Get single row entry from archived record log file in token representation.
        /// </summary>
        /// <returns> Empty string if not found.</returns>
        public string GetArchivCsvRow(int rowIndex)
        {
            // Returns empty before ReadArchivCsv has run or when the index is past the last row.
            if (_archiveCsv == null || (rowIndex >= _archiveCsv.Count))
                return string.Empty;

            string toRet;
            try
            {
                // A null row makes ToList throw, and the catch turns that into an empty string.
                var list = _archiveCsv[rowIndex].ToList();
                toRet = InterfaceFunctions.GetParameterArray(list);
            }
            catch (Exception)
            {
                toRet = string.Empty;
            }
            return toRet;
        }
    }
}
