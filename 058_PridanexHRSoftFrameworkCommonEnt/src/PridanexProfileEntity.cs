namespace Pridanex.HRSoft.Framework.Common.Entities
{
	#region

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Runtime.Serialization;
	using System.Windows.Media.Imaging;
	using Properties;
	using Interfaces.Entities;
	using Interfaces.Enums;
	using Utils;

		#endregion

	/// <summary>
	///     Entity containing all information of the profile
	/// </summary>
	[DataContract]
	[KnownType(typeof(PridanexProfileEntity))]
	[KnownType(typeof(PridanexDocumentEntity))]
	[KnownType(typeof(PridanexTimeZoneEntity))]
	[KnownType(typeof(CalnoMexParametersEntity))]
	[KnownType(typeof(PridanexPlacerPositionEntity))]
	public class PridanexProfileEntity : BaseEntity, IPridanexProfileEntity
	{
		#region Fields

		/// <summary>
		/// The Adapter
		/// </summary>
		[DataMember] 
		private PridanexAdapterType _adapter;

		/// <summary>
		/// The Board Name
		/// </summary>
		[DataMember]
		private string _boardName;

		/// <summary>
		/// The Calibration Value
		/// </summary>
		[DataMember]
		private int _calibrationValue;

		/// <summary>
		/// The Circut Board Pos X Value
		/// </summary>
		[DataMember]
		private int _circuitBoardPosX;

		/// <summary>
		/// The Circut Board Pos Y Value
		/// </summary>
		[DataMember]
		private int _circuitBoardPosY;

		/// <summary>
		/// The Component Name
		/// </summary>
		[DataMember]
		private string _componentName;

		/// <summary>
		/// The Desolder Profile
		/// </summary>
		[DataMember]
		private byte _desolderProfile;

		/// <summary>
		/// The Document List
		/// </summary>
		[DataMember]
		private List<IPridanexDocumentEntity> _documents;

		/// <summary>
		/// The Heater Head
		/// </summary>
		[DataMember]
		private HeaterHeadType _heaterHead;

		/// <summary>
		/// The Heater Head Position
		/// </summary>
		[DataMember]
		private PridanexHeaterHeadPositionType _heaterHeadPosition;

		/// <summary>
		/// The Image Processing Parameters
		/// </summary>
		[DataMember]
		private ICalnoMexParametersEntity _imageProcessingParameter;

		/// <summary>
		/// The Initial Temperature
		/// </summary>
		[DataMember]
		private int _initialTemperature;

		/// <summary>
		/// Flag to ensure that the profile is synchron with the current parameters of the teaching module (true), or not (false)
		/// </summary>
		[DataMember]
		private bool _isSynchronized;

		/// <summary>
		/// The Max Temperature
		/// </summary>
		[DataMember]
		private int _maxTemperature;

		/// <summary>
		/// The Object Lens
		/// </summary>
		[DataMember]
		private ObjectLensType _objectLens;

		/// <summary>
		/// The Pin Orientation
		/// </summary>
		[DataMember]
		private PridanexPinOrientationType _orientation;

		/// <summary>
		/// The Pipette
		/// </summary>
		[DataMember]
		private PipetteType _pipette;

		/// <summary>
		/// The Component supply Type
		/// </summary>
		[DataMember]
		private SupplyType _componentSupplyType;

		/// <summary>
		/// The Placer Position
		/// </summary>
		[DataMember]
		private IPridanexPlacerPositionEntity _placerPosition;

		/// <summary>
		/// The Process Steps
		/// </summary>
		[DataMember]
		private PridanexProcessSteps _processSteps;

		/// <summary>
		/// The Profile Name
		/// </summary>
		[DataMember]
		private string _profileName;

		/// <summary>
		/// The Profile Thumbnail
		/// </summary>
		private BitmapSource _profileThumbnail;

		/// <summary>
		/// The Profile Type
		/// </summary>
		[DataMember]
		private ProfileType _profileType;

		/// <summary>
		/// The Sensor
		/// </summary>
		[DataMember]
		private PridanexSensorType _sensor;

		/// <summary>
		/// The temperature Liquid
		/// </summary>
		[DataMember]
		private int _temperaturLiquid;

		/// <summary>
		/// The temperature Pipette
		/// </summary>
		[DataMember]
		private int _tempraturePipette;

		/// <summary>
		/// The Timezone List
		/// </summary>
		[DataMember]
		private List<IPridanexTimeZoneEntity> _timeZones;

		/// <summary>
		/// The Users
		/// </summary>
		[DataMember]
		private List<Guid> _users;

		#endregion

		#region Constructor

		/// <summary>
		///     Constructor
		/// </summary>
		public PridanexProfileEntity()
		{
			// Lists start empty rather than null, so the Insert/Remove methods and the read-only
			// getters can use them without null checks.
			_users = new List<Guid>();
			_timeZones = new List<IPridanexTimeZoneEntity>();
			_documents = new List<IPridanexDocumentEntity>();
			_isSynchronized = true;
			_adapter = PridanexAdapterType.AD0Square60x60;
		    _initialTemperature = 30;
		    // The default of 300 sits at the upper bound that the MaxTemperature setter clamps to,
		    // so the range check in Validate passes for a new profile.
		    _maxTemperature = 300;
		    _profileType = ProfileType.Profile;
		    _temperaturLiquid = 60;
		    _tempraturePipette = 80;

			// Runs every member check once, so errors are visible before any property is set. A
			// fresh profile starts with errors recorded, because the names, image processing
			// parameters and placer position are still null.
			ValidateProperties();
		}

		/// <summary>
		///     Constructor
		/// </summary>
		public PridanexProfileEntity(Guid id)
			: this()
		{
			ID = id;
			// Repeats all checks after ID is assigned, so the ID entry reflects the given id.
			// Passing Guid.Empty still records an ID error.
			ValidateProperties();
		}
		
		#endregion

		#region Public Properties

        /// <summary>
        ///     Gets / sets the description of Adapter
        /// </summary>
        public PridanexAdapterType Adapter {
			get 
			{
				return _adapter;
			}
			set 
			{
			    SetProperty(ref _adapter, value);
            }
		}

        /// <summary>
        ///     Gets / sets the description of the _boardName
        /// </summary>
        public string BoardName
        {
            get
            {
                return _boardName;
            }
            set
            {
                // Re-validates only when SetProperty reports an actual change. ComponentName and
                // ProfileName follow the same pattern.
                if (SetProperty(ref _boardName, value))
                {
                    Validate();
                }
            }
        }

		/// <summary>
		///     Gets / sets the description of the calibration value
		/// </summary>
		public int CalibrationValue {
			get {
				return _calibrationValue;
			}
			set {
				SetProperty(ref _calibrationValue,value);
			}
		}

		/// <summary>
		///     Gets / sets the description of circuitBoardPosX
		/// </summary>
		public int CircuitBoardPosX {
			get {
				return _circuitBoardPosX;
			}
			set { SetProperty(ref _circuitBoardPosX,value);}
		}

		/// <summary>
		///     Gets / sets the description of circuitBoardPosY
		/// </summary>
		public int CircuitBoardPosY {
			get {
				return _circuitBoardPosY;
			}
			set { SetProperty(ref _circuitBoardPosY,value);}
		}

        /// <summary>
        ///     Gets / sets the description of Component
        /// </summary>
        public string ComponentName
        {
            get
            {
                return _componentName;
            }
            set
            {
                if (SetProperty(ref _componentName, value))
                {
                    Validate();
                }
            }
        }
        
		/// <summary>
		///     Gets  / sets the description of DesolderProfile
		/// </summary>
		public byte DesolderProfile {
			get 
			{
				return _desolderProfile;
			}
			set {
				SetProperty(ref _desolderProfile,value);
			}
		}

        /// <summary>
        ///     Gets / sets the description of documents
        /// </summary>
        public IReadOnlyList<IPridanexDocumentEntity> Documents 
        {
			get 
			{
				// AsReadOnly wraps the current list, so later InsertDocument or RemoveDocument
				// calls show through it. After the setter swaps in a new list, wrappers handed out
				// earlier still point at the old one.
				return _documents.AsReadOnly();
			}
			set
			{
				// Copies the given sequence, so later changes to the caller's collection do not
				// reach the profile. A null value throws ArgumentNullException from the List
				// constructor. HasChanged is set by hand because SetProperty is not used here.
				_documents = new List<IPridanexDocumentEntity>(value);
				HasChanged = true;
				Validate();
			}
		}

		/// <summary>
		///     Gets / sets the description of HeaterHead
		/// </summary>
		public HeaterHeadType HeaterHead {
			get 
			{
				return _heaterHead;
			}
			set 
			{
			    SetProperty(ref _heaterHead, value);
            }
		}

		/// <summary>
		///     Gets / sets the description of HeaterHeadPosition
		/// </summary>
		public PridanexHeaterHeadPositionType HeaterHeadPosition {
			get 
			{
				return _heaterHeadPosition;
			}
			set 
			{
			    SetProperty(ref _heaterHeadPosition, value);
            }
		}

		/// <summary>
		///     Gets / sets the description of ImageProcessingParameter
		/// </summary>
		public ICalnoMexParametersEntity ImageProcessingParameter {
			get 
			{
				return _imageProcessingParameter;
			}
			set
			{
				SetProperty(ref _imageProcessingParameter,value);
				// Validates even when SetProperty reports no change, so a null or invalid
				// parameter object is recorded as an error on every assignment.
				Validate();
			}
		}

		/// <summary>
		///     Gets / sets the description of InitialTemperature
		/// </summary>
		public int InitialTemperature {
			get 
			{
				return _initialTemperature;
			}
			set 
			{
			    SetProperty(ref _initialTemperature, value);
            }
		}

		/// <summary>
		///     Gets / sets the description of IsSynchronized
		/// </summary>
		public bool IsSynchronized {
			get 
			{
				return _isSynchronized;
			}
			set
			{
				SetProperty(ref _isSynchronized,value);
				// IsSynchronized has no branch in Validate, so this call only passes an empty
				// error list to SetErrors under its name.
				Validate();
			}
		}

		/// <summary>
		///     Gets / sets the description of MaxTemperature
		/// </summary>
		public int MaxTemperature {
			get 
			{
				return _maxTemperature;
			}
			set 
			{
				// Clamps into 20..300 instead of rejecting the value: 350 becomes 300 and 5
				// becomes 20. The range check in Validate therefore only catches values that reach
				// the field another way, such as deserialization.
				if (value > 300) 
				{
					value = 300;
				}
				else if (value < 20) 
				{
					value = 20;
				}
			    SetProperty(ref _maxTemperature, value);
                Validate();
			}
		}

		/// <summary>
		///     Gets / sets the description of ObjectLens
		/// </summary>
		public ObjectLensType ObjectLens {
			get 
			{
				return _objectLens;
			}
			set 
			{
			    SetProperty(ref _objectLens, value);
            }
		}

		/// <summary>
		///     Gets / sets the description of orientation
		/// </summary>
		public PridanexPinOrientationType Orientation {
			get
			{
				return _orientation;
			}
			set 
			{
			    SetProperty(ref _orientation, value);
            }
		}

		/// <summary>
		///  Gets / sets the Pipette
		/// </summary>
		public PipetteType Pipette {
			get 
			{
				return _pipette;
			}
			set 
			{
			    SetProperty(ref _pipette, value);
            }
		}

		/// <summary>
		///  Gets / sets the Component Supply Type
		/// </summary>
		public SupplyType ComponentSupplyType {
			get 
			{
				return _componentSupplyType;
			}
			set 
			{
			    SetProperty(ref _componentSupplyType, value);
            }
		}

		/// <summary>
		///     Gets / sets the description of PlacerPosition
		/// </summary>
		public IPridanexPlacerPositionEntity PlacerPosition {
			get 
			{
				return _placerPosition;
			}
			set
			{
				SetProperty(ref _placerPosition,value);
				Validate();
			}
		}

		/// <summary>
		///     Gets / sets the description of ProcessSteps
		/// </summary>
		public PridanexProcessSteps ProcessSteps {
			get 
			{
				return _processSteps;
			}
			set 
			{
			    SetProperty(ref _processSteps, value);
            }
		}

        /// <summary>
        ///     Gets / sets the description of ProfileName
        /// </summary>
        public string ProfileName
        {
            get
            {
                return _profileName;
            }
            set
            {
                if (SetProperty(ref _profileName, value))
                {
                    Validate();
                }
            }
        }

        /// <summary>
        ///     Gets / sets the description of profileThumbnail
        /// </summary>
        public BitmapSource ProfileThumbnail 
        {
			get 
			{
				return _profileThumbnail;
			}
			set 
			{
			    SetProperty(ref _profileThumbnail, value);
            }
		}

		/// <summary>
		///     Gets / sets the description of ProfileType
		/// </summary>
		public ProfileType ProfileType {
			get 
			{
				return _profileType;
			}
			set 
			{
			    SetProperty(ref _profileType, value);
            }
		}

		/// <summary>
		///     Gets / sets the Sensor Type
		/// </summary>
		public PridanexSensorType Sensor {
			get 
			{
				return _sensor;
			}
			set 
			{
			    SetProperty(ref _sensor, value);
            }
		}

		/// <summary>
		///     Gets / sets the description of Liquid temperature
		/// </summary>
		public int TemperaturLiquid {
			get 
			{
				return _temperaturLiquid;
			}
			set 
			{
			    SetProperty(ref _temperaturLiquid, value);
            }
		}

		/// <summary>
		///     Gets / sets the description of temperaturePipette
		/// </summary>
		public int TempraturePipette {
			get 
			{
				return _tempraturePipette;
			}
			set 
			{
			    SetProperty(ref _tempraturePipette, value);
            }
		}

        /// <summary>
        ///     Gets / sets the description of timeZones
        /// </summary>
        public IReadOnlyList<IPridanexTimeZoneEntity> TimeZones
        {
			get 
			{
				return _timeZones.AsReadOnly();
			}
			set
			{
				// Same copy semantics as Documents: the caller's collection is copied, null
				// throws, and HasChanged is set directly.
				_timeZones = new List<IPridanexTimeZoneEntity>(value);
				HasChanged = true;
				Validate();
			}
		}

		/// <summary>
		/// Gets / sets the users of profile
		/// </summary>
		public IReadOnlyList<Guid> Users {
			get 
			{
				return _users; 
			}
			set
			{ 
				// Copies the sequence as given. Unlike InsertUser, this does not sort, drop
				// duplicates or filter out Guid.Empty.
				_users = new List<Guid>(value);
				HasChanged = true;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		///     Implementation of the ICloneable interface
		/// </summary>
		public override object Clone()
		{
			// Makes a deep copy by round-tripping through the DataContract serializer. Only
			// [DataMember] fields survive, so the clone's ProfileThumbnail is null. Document, time
			// zone, parameter and placer objects come back as new instances rather than shared
			// references.
			return Deserialize(Serialize());
		}

		/// <summary>
		///     Reinstantiates a serialized object instead of the cloned object
		/// </summary>
		/// <param name="serialized">string containing the data of a serialized object</param>
		/// <returns>Instance of type PridanexProfileEntity</returns>
		public override object Deserialize(string serialized) {
			// DataContract deserialization does not run the constructor, so the constructor's
			// defaults and initial validation are not applied. Every field comes only from the
			// serialized data.
			return SerializationHelper.Deserialize<PridanexProfileEntity>(serialized);
		}

		/// <summary>
		///     Insert a document to the List
		/// </summary>
		/// <param name="document">IPridanexDocumentEntity</param>
		/// <returns>bool</returns>
		public bool InsertDocument(IPridanexDocumentEntity document)
		{
			if (document == null)
			{
				return false;
			}

			// Upsert keyed by ID: a new ID is appended, and an existing one replaces the first
			// entry with that ID in place.
			if (_documents.FirstOrDefault(p => p.ID.Equals(document.ID)) == null)
			{
				_documents.Add(document);
			}
			else
			{
				int index = _documents.FindIndex(p => p.ID.Equals(document.ID));
				if (index < 0)
				{
					return false;
				}

				_documents[index] = document;
			}
			// The passed document object itself is modified here, being stamped with this
			// profile's ID.
			document.ProfileID = ID;
			HasChanged = true;

			return true;
		}

		/// <summary>
		///     Insert a time zone
		/// </summary>
		/// <param name="timeZone">TimeZone to insert</param>
		/// <returns>true on success, false otherwise</returns>
		public bool InsertTimeZone(IPridanexTimeZoneEntity timeZone)
		{
			if (timeZone == null)
			{
				return false;
			}

			// Uses the same upsert-by-ID and ProfileID stamping as InsertDocument.
			if (_timeZones.FirstOrDefault(t => t.ID.Equals(timeZone.ID)) == null)
			{
				_timeZones.Add(timeZone);
			}
			else
			{
				int index = _timeZones.FindIndex(p => p.ID.Equals(timeZone.ID));
				if (index < 0)
				{
					return false;
				}

				_timeZones[index] = timeZone;
			}
			timeZone.ProfileID = ID;
			HasChanged = true;

			return true;
		}

		/// <summary>
		/// Insert user
		/// </summary>
		/// <param name="userID">The users ID</param>
		/// <returns>true if successful</returns>
		public bool InsertUser(Guid userID) {
			// Guid.Empty is refused with false. An ID that is already present returns true without
			// setting HasChanged.
			if (userID == Guid.Empty) {
				return false;
			}

			if (_users.Contains(userID)) {
				return true;
			}

			_users.Add(userID);
			// Keeps users in Guid order regardless of the order in which they were inserted.
			_users.Sort();
			HasChanged = true;
			return true;
		}

		/// <summary>
		///     Determines if the passed object is equal to the current object
		/// </summary>
		/// <param name="compare">object to be compared to the current object</param>
		/// <returns>boolean value indicating whether both objects are equal</returns>
		public override bool IsEqual(IBaseEntity compare) {
			return ComparisonHelper.IsEqual(this, compare);
		}

		/// <summary>
		///     Checks if all the fields of this instance have a valid value
		/// </summary>
		/// <returns>boolean value indicating whether the value of this instance are valid</returns>
		public override bool IsValid()
		{
            // Full check of the whole entity. Image processing parameters and placer position must
            // be present and valid. Null or empty document and time zone lists pass, and the names
            // must meet CheckValuesValide. MaxTemperature is not checked here.
            if (base.IsValid()
			    && CheckValuesValide() 
                && _imageProcessingParameter != null && _imageProcessingParameter.IsValid()
                && _placerPosition != null && _placerPosition.IsValid()
			    && (_documents == null || _documents.All(doc => doc.IsValid()))
			    && (_timeZones == null || _timeZones.All(timeZone => timeZone.IsValid())))
            {
			    return true; 
			}
            
            return false;
		}

        /// <summary>
        ///    Removes the document with the ID
        /// </summary>
        /// <param name="documentID">document to remove</param>
        public void RemoveDocument(Guid documentID)
        {
            // An unknown ID is ignored, and only the first matching entry is removed.
            int index = _documents.FindIndex(p => p.ID.Equals(documentID));
            if (index < 0)
            {
                return;
            }
            _documents.RemoveAt(index);
            HasChanged = true;
        }

		/// <summary>
		///     Removes the time zone with the ID
		/// </summary>
		/// <param name="timeZoneID">time zone to remove</param>
		public void RemoveTimeZone(Guid timeZoneID) {
			int index = _timeZones.FindIndex(p => p.ID.Equals(timeZoneID));
			if (index < 0) {
				return;
			}
			_timeZones.RemoveAt(index);
			HasChanged = true;
		}

		/// <summary>
		/// Remove User
		/// </summary>
		/// <param name="userID">The Users ID</param>
		public void RemoveUser(Guid userID) {
			// Guid.Empty is ignored. Any other ID marks the profile as changed, even if that ID
			// was not in the list.
			if (userID == Guid.Empty) {
				return;
			}

			_users.Remove(userID);
			_users.Sort();
			HasChanged = true;
		}

		/// <summary>
		///     Serialize the object
		/// </summary>
		/// <returns>string</returns>
		public override string Serialize() {
			return SerializationHelper.Serialize(this);
		}

		#endregion 

		#region Protected Methods

		/// <summary>
		///     Validates the property
		/// </summary>
		/// <param name="memberName">the name of the validation method (filled by the compiler)</param>
		protected override void Validate([CallerMemberName] string memberName = "")
		{
			// memberName is filled with the calling property's name through CallerMemberName. An
			// empty or whitespace name does nothing.
			if (string.IsNullOrWhiteSpace(memberName))
			{
				return;
			}

			IList<string> errors = new List<string>();

			// Each call checks only the named member. A name without a branch here passes an empty
			// error list to SetErrors for that name.
			if (memberName.Equals(nameof(ImageProcessingParameter)))
			{
				if (_imageProcessingParameter == null || !_imageProcessingParameter.IsValid())
				{
					errors.Add(Resources.PridanexProfileEntity_ImageProcessingParameters_Invalid_Message);
				}
			}
			else if (memberName.Equals(nameof(PlacerPosition)))
			{
				if (_placerPosition == null || !_placerPosition.IsValid())
				{
					errors.Add(Resources.PridanexProfileEntity_PlacerPosition_Invalid_Message);
				}
			}
			else if (memberName.Equals(nameof(Documents)))
			{
				if (_documents != null && !_documents.All(doc => doc.IsValid()))
				{
					errors.Add(Resources.InvalidEntityData_Message);
				}
			}
			else if (memberName.Equals(nameof(TimeZones)))
			{
				if (_timeZones != null && !_timeZones.All(tz => tz.IsValid()))
				{
					errors.Add(Resources.InvalidEntityData_Message);
				}
			}
			else if (memberName.Equals(nameof(ID)))
			{
				if (ID == Guid.Empty)
				{
					errors.Add(Resources.PridanexProfileEntity_ID_Invalid_Message);
				}
			}
			else if (memberName.Equals(nameof(ProfileName)))
			{
				// The blank check comes first, then the 100-character limit: 100 characters pass
				// and 101 record the too-long message. BoardName and ComponentName use the same
				// rule.
				if (string.IsNullOrWhiteSpace(_profileName))
				{
					errors.Add(Resources.PridanexProfileEntity_ProfileName_null_Message);
				}
				else if (_profileName.Length > 100)
				{
					errors.Add(Resources.PridanexProfileEntity_ProfileName_Toolong_Message);
				}
			}
            else if (memberName.Equals(nameof(BoardName)))
            {
                if (string.IsNullOrWhiteSpace(_boardName))
                {
                    errors.Add(Resources.PridanexProfileEntity_BoardName_Null_Message);
                }
                else if (_boardName.Length > 100)
                {
                    errors.Add(Resources.PridanexProfileEntity_BoardName_Toolong_Message);
                }
            }
            else if (memberName.Equals(nameof(ComponentName)))
			{
				if (string.IsNullOrWhiteSpace(_componentName))
				{
					errors.Add(Resources.PridanexProfileEntity_ComponentName_Null_Message);
				}
				else if (_componentName.Length > 100)
				{
					errors.Add(Resources.PridanexProfileEntity_ComponentName_TooLong_Message);
				}
			}
			else if (memberName.Equals(nameof(MaxTemperature)))
			{
				if (MaxTemperature < 20 || MaxTemperature > 300)
				{
					errors.Add(Resources.PridanexProfileEntity_MaxTemperature_OutOfRange_Message);
				}
			}

			// Errors are stored before ErrorsChanged is raised, so handlers that read them see the
			// new list.
			SetErrors(memberName, errors);

			RaiseErrorsChanged(memberName);
		}

		#endregion

		#region Private Methods

		private bool CheckValuesValide()
		{
			// Mirrors the ID and name rules in Validate: ID must not be Guid.Empty, and each name
			// must be non-blank and at most 100 characters.
			return (!ID.Equals(Guid.Empty) 
					&& !string.IsNullOrWhiteSpace(_profileName)
					&& _profileName.Length <= 100
                    && !string.IsNullOrWhiteSpace(_boardName)
                    && _boardName.Length <= 100
					&& !string.IsNullOrWhiteSpace(_componentName)
					&& _componentName.Length <= 100);
		}
        // ReSharper disable once ExplicitCallerInfoArgument
        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument", Justification = "Validation of all Members called on one place")]
		private void ValidateProperties()
		{
			// Covers every member that has a branch in Validate. A newly checked member needs a
			// line here as well to be validated at construction.
			Validate(nameof(ImageProcessingParameter));
			Validate(nameof(PlacerPosition));
			Validate(nameof(Documents));
			Validate(nameof(TimeZones));
			Validate(nameof(ID));
			Validate(nameof(ProfileName));
            Validate(nameof(BoardName));
			Validate(nameof(ComponentName));
			Validate(nameof(MaxTemperature));
		}

		#endregion
	}
}
