/*
 * Holds a device type and a list of directory entries whose first three positions are exposed as
 * the log file, parameter files and positioning results locations. Each location property reads
 * and writes the DirInformation of the entry at a fixed index (0, 1 and 2), so the order of
 * entries in InfoLocations decides what each property means. A setter does nothing when the list
 * is too short or the value is unchanged. Otherwise it writes through to the entry, raises a
 * property change, sets HasChanged and runs Validate for that property name, whose recorded errors
 * IsValid then consults through HasErrors. Clone and Deserialize both go through
 * SerializationHelper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.HelperClasses;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.Interfaces;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.Properties;

namespace Pridanex.HRSoft.Framework.Modules.LogReport.BL.Entities
{
    /// <summary>
    /// Represents Reworks Information Object
    /// </summary>
    /// <since>2.0.13</since>
    [DataContract()]
    [KnownType(typeof (PridanexLogConfigurationEntity))]
    public class PridanexLogConfigurationEntity : BaseEntity, IPridanexLogConfigurationEntity
    {
        /// <inheritdoc cref="PridanexLogConfigurationEntity"/>
        public PridanexLogConfigurationEntity()
        {
            // The list starts empty, so until entries are added every location getter returns
            // string.Empty and every location setter is ignored.
            InfoLocations = new InfoLocations();
        }

        /// <summary>
        /// The type of the Device
        /// </summary>
        [DataMember()]
        public PridanexReworkDeviceType DeviceType { get; set; }

        /// <summary>
        /// Gets seilaize automatically; Gets or sets the information locations.
        /// </summary>
        /// <value>The information locations.</value>
        [DataMember()]
        public InfoLocations InfoLocations { get; set; }

        /// <summary>
        /// Gets or sets the log file location.
        /// </summary>
        /// <value>The log file location.</value>
        public string LogFileLocation
        {
            get
            {
                if (InfoLocations.Count <= 0)
                {
                    return string.Empty;
                }
                // With at least one entry, the first entry's DirInformation is the log file
                // location; this can still be null if that entry holds null.
                return InfoLocations?.ElementAt(0)?.DirInformation;
            }
            set
            {
                // Skips the write when there is no first entry to hold the value or when it
                // already equals value, so a no-op raises no notification and leaves HasChanged
                // alone; the static Equals treats two nulls as equal.
                if (InfoLocations == null || InfoLocations.Count == 0 ||
                    Equals(InfoLocations[0]?.DirInformation, value))
                {
                    return;
                }
                // The value lives only in the entry at index 0, so it is serialized as part of
                // InfoLocations rather than in a field of this class.
                InfoLocations[0].DirInformation = value;
                OnPropertyChanged(nameof(LogFileLocation));
                HasChanged = true;
                // Re-checks only this location; an error recorded under its name feeds HasErrors
                // and so IsValid.
                Validate(nameof(LogFileLocation));
            }
        }

        /// <summary>
        /// Paramteter file location
        /// </summary>
        public string ParameterFilesLocation
        {
            get
            {
                // With fewer than two entries this is string.Empty, e.g. a one-entry list yields
                // empty here while LogFileLocation still returns entry 0.
                return (InfoLocations?.Count > 1) ? InfoLocations?[1]?.DirInformation : string.Empty;
            }
            set
            {
                // Count <= 1 means there is no entry at index 1, so the value is dropped silently
                // and the list is not extended.
                if (InfoLocations == null || InfoLocations.Count <= 1 || Equals(InfoLocations[1].DirInformation, value)
                    )
                {
                    return;
                }
                InfoLocations[1].DirInformation = value;
                OnPropertyChanged(nameof(ParameterFilesLocation));
                HasChanged = true;
                Validate(nameof(ParameterFilesLocation));
            }
        }

        /// <summary>
        /// Gets or sets the positioning results location.
        /// </summary>
        /// <value>The positioning results location.</value>
        public string PositioningResultsLocation
        {
            get
            {
                // Needs at least three entries; otherwise string.Empty.
                return (InfoLocations?.Count > 2) ? InfoLocations?[2]?.DirInformation : string.Empty;
            }
            set
            {
                if (InfoLocations == null || InfoLocations.Count <= 2 || Equals(InfoLocations[2].DirInformation, value)
                    )
                {
                    return;
                }
                InfoLocations[2].DirInformation = value;
                OnPropertyChanged(nameof(PositioningResultsLocation));
                HasChanged = true;
                Validate(nameof(PositioningResultsLocation));
            }
        }

        ///<inheritdoc />
        public override object Clone()
        {
            // The location properties have no storage of their own, so in the copy they follow
            // whatever InfoLocations the round trip produces.
            return SerializationHelper.Deserialize<PridanexLogConfigurationEntity>(
                SerializationHelper.Serialize(this));
        }

        ///<inheritdoc />
        public override object Deserialize(string serialized)
        {
            return SerializationHelper.Deserialize<PridanexLogConfigurationEntity>(serialized);
        }

        ///<inheritdoc />
        public override bool IsValid()
        {
            // Validate runs only from the location setters, and those skip unchanged or
            // unreachable values, so a blank location that was never set records no error here.
            return base.IsValid() && !HasErrors;
        }

        ///<inheritdoc />
        [SuppressMessage("ReSharper", "ExceptionNotDocumentedOptional",
            Justification = "Reviewed. The collection never is read-only")]
        protected override void Validate([CallerMemberName] string memberName = "")
        {
            // A fresh list is built on each call and handed to SetErrors for this member alone, so
            // an empty list is passed once the value is filled in.
            IList<string> errors = new List<string>();

            if (memberName.Equals(nameof(PositioningResultsLocation)))
            {
                // IsNullOrWhiteSpace already covers null and empty, so a value such as "   " is
                // rejected as well.
                if (String.IsNullOrEmpty(PositioningResultsLocation) ||
                    String.IsNullOrWhiteSpace(PositioningResultsLocation))
                {
                    errors.Add(Resources.Report_PositioningResultsLocationNullError);
                }
            }
            else if (memberName.Equals(nameof(ParameterFilesLocation)))
            {
                if (String.IsNullOrEmpty(ParameterFilesLocation) || String.IsNullOrWhiteSpace(ParameterFilesLocation))
                {
                    errors.Add(
                        Resources.Report_ParameterFileLocationNullError
                        );
                }
            }
            else if (memberName.Equals(nameof(LogFileLocation)))
            {
                // Reads back through the getter, so it checks what is stored in entry 0.
                if (String.IsNullOrEmpty(LogFileLocation) || String.IsNullOrWhiteSpace(LogFileLocation))
                {
                    errors.Add(Resources.Report_LogFileLocationNullError);
                }
            }

            // Any other member name reaches this point with an empty list.
            SetErrors(memberName, errors);
            RaiseErrorsChanged(memberName);
        }
    }
}
