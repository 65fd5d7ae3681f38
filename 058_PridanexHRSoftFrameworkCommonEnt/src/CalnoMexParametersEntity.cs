/*
 * Holds a flat set of switches, integer edges, a zoom factor and short-typed green and red
 * threshold boundaries as a serializable entity built on BaseEntity. Every value lives in a
 * private field marked as a data member. Each public property reads that field and writes it
 * through the base SetProperty under the property's own name. Copying, equality and text
 * conversion go through shared helpers: Serialize and Deserialize wrap SerializationHelper, Clone
 * chains the two, and IsEqual hands both entities to ComparisonHelper. No setter checks or relates
 * values, so any combination of numbers is stored as given.
 */
using System;
using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Utils;

namespace Pridanex.HRSoft.Framework.Common.Entities
{
    /// <summary>
    /// The contract attributes sit on the private fields rather than on the properties, so
    /// serialization reads and writes field values directly and never runs the SetProperty setters.
    /// A new field needs its own DataMember attribute to survive Serialize, Deserialize and Clone.
    /// </summary>
    [DataContract]
    [KnownType(typeof(CalnoMexParametersEntity))]
    [KnownType(typeof(PridanexSplitChannelType))]
    public class CalnoMexParametersEntity : BaseEntity, ICalnoMexParametersEntity
    {
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Fields
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        [DataMember]
        private bool _showOverlap;

        [DataMember]
        private bool _splitChannelEnabled;

        /// <summary>
        /// The four split optic edges are separate ints and no order is enforced between them. A
        /// bottom smaller than the top, or a left larger than the right, is kept as given.
        /// </summary>
        [DataMember]
        private int _splitOpticBottom;

        [DataMember]
        private bool _splitOpticDebugModeEnabled;

        [DataMember]
        private bool _splitOpticEnabled;

        [DataMember]
        private int _splitOpticLeft;

        [DataMember]
        private int _splitOpticRight;

        [DataMember]
        private int _splitOpticTop;

        /// <summary>
        /// The zoom factor and the four threshold boundaries are short, so each holds -32768 to
        /// 32767. An int value must be cast by the caller before assignment.
        /// </summary>
        [DataMember]
        private short _splitOpticZoomFactor;

        /// <summary>
        /// The lower and upper boundary of each colour are independent fields and no setter
        /// compares them, so a lower value above its upper partner is accepted.
        /// </summary>
        [DataMember]
        private short _thresholdGreenUpperBoundary;

        [DataMember]
        private short _thresholdRedLowerBoundary;

        [DataMember]
        private short _thresholdRedUpperBoundary;

        /// <summary>
        /// The field and property names are used as they stand. The data member name defaults to
        /// the field name, so renaming the field changes the name used in serialized data.
        /// </summary>
        [DataMember]
        private short _threshouldGreenLowerBoundary;

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Properties
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        #region -------------------- ShowOverlap

        public bool ShowOverlap
        {
            get => _showOverlap;
            // Each setter passes nameof of its own property, so the name handed to SetProperty
            // stays in step if the property is renamed. Every property below follows the same
            // pattern.
            set => SetProperty(ref _showOverlap, value, nameof(ShowOverlap));
        }

        #endregion

        #region -------------------- SplitChannelEnabled

        public bool SplitChannelEnabled
        {
            get => _splitChannelEnabled;
            set => SetProperty(ref _splitChannelEnabled, value, nameof(SplitChannelEnabled));
        }

        #endregion

        #region -------------------- SplitOpticBottom

        public int SplitOpticBottom
        {
            get => _splitOpticBottom;
            set => SetProperty(ref _splitOpticBottom, value, nameof(SplitOpticBottom));
        }

        #endregion

        #region -------------------- SplitOpticDebugModeEnabled

        public bool SplitOpticDebugModeEnabled
        {
            get => _splitOpticDebugModeEnabled;
            set => SetProperty(ref _splitOpticDebugModeEnabled, value, nameof(SplitOpticDebugModeEnabled));
        }

        #endregion

        #region -------------------- SplitOpticEnabled

        public bool SplitOpticEnabled
        {
            get => _splitOpticEnabled;
            set => SetProperty(ref _splitOpticEnabled, value, nameof(SplitOpticEnabled));
        }

        #endregion

        #region -------------------- SplitOpticLeft

        public int SplitOpticLeft
        {
            get => _splitOpticLeft;
            set => SetProperty(ref _splitOpticLeft, value, nameof(SplitOpticLeft));
        }

        #endregion

        #region -------------------- SplitOpticRight

        public int SplitOpticRight
        {
            get => _splitOpticRight;
            set => SetProperty(ref _splitOpticRight, value, nameof(SplitOpticRight));
        }

        #endregion

        #region -------------------- SplitOpticTop

        public int SplitOpticTop
        {
            get => _splitOpticTop;
            set => SetProperty(ref _splitOpticTop, value, nameof(SplitOpticTop));
        }

        #endregion

        #region -------------------- SplitOpticZoomFactor

        public short SplitOpticZoomFactor
        {
            get => _splitOpticZoomFactor;
            set => SetProperty(ref _splitOpticZoomFactor, value, nameof(SplitOpticZoomFactor));
        }

        #endregion

        #region -------------------- ThresholdGreenUpperBoundary

        public short ThresholdGreenUpperBoundary
        {
            get => _thresholdGreenUpperBoundary;
            set => SetProperty(ref _thresholdGreenUpperBoundary, value, nameof(ThresholdGreenUpperBoundary));
        }

        #endregion

        #region -------------------- ThresholdRedLowerBoundary

        public short ThresholdRedLowerBoundary
        {
            get => _thresholdRedLowerBoundary;
            set => SetProperty(ref _thresholdRedLowerBoundary, value, nameof(ThresholdRedLowerBoundary));
        }

        #endregion

        #region -------------------- ThresholdRedUpperBoundary

        public short ThresholdRedUpperBoundary
        {
            get => _thresholdRedUpperBoundary;
            set => SetProperty(ref _thresholdRedUpperBoundary, value, nameof(ThresholdRedUpperBoundary));
        }

        #endregion

        #region -------------------- ThreshouldGreenLowerBoundary

        public short ThreshouldGreenLowerBoundary
        {
            get => _threshouldGreenLowerBoundary;
            set => SetProperty(ref _threshouldGreenLowerBoundary, value, nameof(ThreshouldGreenLowerBoundary));
        }

        #endregion

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Constructor(s)
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        #region -------------------- CalnoMexParametersEntity(Guid id)

        public CalnoMexParametersEntity(Guid id)
        {
            // Only the ID is set here; every other field keeps its type default (false or 0) until
            // a setter runs. The class offers no parameterless constructor.
            ID = id;
        }

        #endregion

        //*********************************************************************
        //*********************************************************************
        //*********************************************************************
        //***** Member Methods
        //*********************************************************************
        //*********************************************************************
        //*********************************************************************

        #region -------------------- Clone()

        public override object Clone()
        {
            // Copies by a round trip through the serialized string, so the clone holds only what
            // the DataMember fields carry. All fields here are value types, so the copy shares
            // nothing with this instance.
            return Deserialize(Serialize());
        }

        #endregion

        #region -------------------- Deserialize(string serialized)

        public override object Deserialize(string serialized)
        {
            // Rebuilds a CalnoMexParametersEntity from text produced by Serialize and returns it
            // typed as object, so callers cast it back.
            return SerializationHelper.Deserialize<CalnoMexParametersEntity>(serialized);
        }

        #endregion

        #region -------------------- IsEqual(IBaseEntity compare)

        public override bool IsEqual(IBaseEntity compare)
        {
            // Equality is decided entirely by ComparisonHelper; this class adds no field-by-field
            // comparison of its own.
            return ComparisonHelper.IsEqual(this, compare);
        }

        #endregion

        #region -------------------- Serialize()

        public override string Serialize()
        {
            // Produces the string form that Clone feeds straight into Deserialize, so the two
            // methods must stay symmetric for Clone to work.
            return SerializationHelper.Serialize(this);
        }

        #endregion

        //*********************************************************************
    }
}
