namespace EvdeNo.Common
{
    using System;
    using System.Diagnostics;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    using log4net;

    /// <summary>
    /// An implementation of <see cref="IPridanexProfile"/> with properties.
    /// </summary>
    public class PridanexProfile : IPridanexProfile
    {
        #region public members

        /// <summary>
        /// Gets or sets the adapter resource ID.
        /// </summary>
        /// <value>The adapter resource ID.</value>
        public int AdapterResID
        {
            get
            {
                return this._adapterResId;
            }

            set
            {
                // The raw value is stored first. If it names no PridanexAdapterType member, Adapter
                // becomes Undefined, and that setter then rewrites this field to (int)Undefined. So
                // setting an ID with no matching member reads back as (int)Undefined, not as the ID
                // that was set.
                this._adapterResId = value;
                // Skipped when Adapter already has this value, so no round trip through the
                // Adapter setter happens.
                if ((int)this.Adapter != value)
                {
                    this.Adapter = Enum.IsDefined(typeof(PridanexAdapterType), this._adapterResId)
                                       ? (PridanexAdapterType)this._adapterResId
                                       : PridanexAdapterType.Undefined;
                }
            }
        }

        /// <summary>
        /// Gets or sets the adapter.
        /// </summary>
        /// <value>The adapter.</value>
        public PridanexAdapterType Adapter
        {
            get
            {
                return this._adapter;
            }

            set
            {
                this._adapter = value;
                // Keeps the raw ID in step with the enum. Both setters write both fields, so
                // AdapterResID and Adapter always agree after either is set.
                this._adapterResId = (int)(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [automation desolder].
        /// </summary>
        /// <value><c>true</c> if [automation desolder]; otherwise, <c>false</c>.</value>
        public bool AutomationDesolder
        {
            get
            {
                // Automation is a set of flag bits: desolder 0x1, place 0x10, solder 0x100 and
                // inspection 0x1000, one hex digit each. Setting a flag to true ORs its bit in, so
                // 0x10 with desolder turned on becomes 0x11.
                return (this.Automation & 0x1L) != 0;
            }

            set
            {
                if (value)
                {
                    this.Automation = this.Automation | 0x1L;
                }
                else
                {
                    this.Automation &= 0x11111110L;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [automation inspection].
        /// </summary>
        /// <value><c>true</c> if [automation inspection]; otherwise, <c>false</c>.</value>
        public bool AutomationInspection
        {
            get
            {
                return (this.Automation & 0x1000L) != 0;
            }

            set
            {
                if (value)
                {
                    this.Automation = this.Automation | 0x1000L;
                }
                else
                {
                    this.Automation &= 0x11110111L;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [automation place].
        /// </summary>
        /// <value><c>true</c> if [automation place]; otherwise, <c>false</c>.</value>
        public bool AutomationPlace
        {
            get
            {
                return (this.Automation & 0x10L) != 0;
            }

            set
            {
                if (value)
                {
                    this.Automation = this.Automation | 0x10L;
                }
                else
                {
                    this.Automation &= 0x11111101L;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [automation solder].
        /// </summary>
        /// <value><c>true</c> if [automation solder]; otherwise, <c>false</c>.</value>
        public bool AutomationSolder
        {
            get
            {
                return (this.Automation & 0x100L) != 0;
            }

            set
            {
                if (value)
                {
                    this.Automation = this.Automation | 0x100L;
                }
                else
                {
                    this.Automation &= 0x11111011L;
                }
            }
        }

        /// <summary>
        /// Gets or sets the time4 desolder.
        /// </summary>
        /// <value>The time4 desolder.</value>
        public long Time4Desolder
        {
            get
            {
                // While Synchronisation is non-zero, the desolder time follows Time4 and the
                // stored value is not used. The stored value is kept and shows again once
                // Synchronisation is 0. Example: Time4=60 and stored 45 give 60 when
                // Synchronisation=1 and 45 when it is 0.
                if (this.Synchronisation != 0)
                {
                    return this.Time4;
                }

                return this._time4Desolder;
            }

            set
            {
                // Writes always go to the separate field, even while synchronised, so a set has no
                // visible effect until Synchronisation is 0.
                this._time4Desolder = value;
            }
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>The image.</value>
        public virtual IPridanexDocument Image => this._image;

        /// <summary>
        /// Gets or sets the heater head position value.
        /// </summary>
        /// <value>The heater head position value.</value>
        public int HeadPos
        {
            get
            {
                return this._headPos;
            }

            set
            {
                // Same raw/enum pairing as AdapterResID. A position with no enum member becomes
                // Undefined, and the field is then rewritten to (int)Undefined.
                this._headPos = value;
                if ((int)this.HeaterHeadPosition != value)
                {
                    this.HeaterHeadPosition = Enum.IsDefined(typeof(PridanexHeaterHeadPositionType), this._headPos)
                                                  ? (PridanexHeaterHeadPositionType)this._headPos
                                                  : PridanexHeaterHeadPositionType.Undefined;
                }
            }
        }

        /// <summary>
        /// Gets or sets the heater head position.
        /// </summary>
        /// <value>The heater head position.</value>
        public PridanexHeaterHeadPositionType HeaterHeadPosition
        {
            get
            {
                return this._heaterHeadPosition;
            }

            set
            {
                this._heaterHeadPosition = value;
                this._headPos = (int)(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IPridanexProfile"/> is valid.
        /// </summary>
        /// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
        public bool HasValidData
        {
            get
            {
                // Logs at Debug level on every read, so frequent validity checks show up in the
                // log.
                _logger.Debug($"Name='{this.Name ?? "[null]"}'");
                // A name of only whitespace counts as invalid. The document, document settings and
                // calibration types test with IsNullOrEmpty instead.
                return !string.IsNullOrWhiteSpace(this.Name);
            }
        }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>The language.</value>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the name of the board.
        /// </summary>
        /// <value>The name of the board.</value>
        public string BoardName { get; set; }

        /// <summary>
        /// Gets or sets the calibration value.
        /// </summary>
        /// <value>The calibration value.</value>
        public long CalibrationValue { get; set; }

        /// <summary>
        /// Gets or sets the component.
        /// </summary>
        /// <value>The component.</value>
        public string Component { get; set; }

        /// <summary>
        /// Gets or sets the device type.
        /// </summary>
        /// <value>The device type.</value>
        public long DeviceType { get; set; }

        /// <summary>
        /// Gets or sets the doc ID.
        /// </summary>
        /// <value>The doc ID.</value>
        public long DocID { get; set; }

        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        /// <value>The GUID.</value>
        public string Guid { get; set; }

        /// <summary>
        /// Gets or sets the heater head.
        /// </summary>
        /// <value>The heater head.</value>
        public PridanexHeaterHeadType HeaterHead { get; set; }

        /// <summary>
        /// Gets or sets the heatert config1.
        /// </summary>
        /// <value>The heatert config1.</value>
        public IPridanexHeaterConfig HeatertConfig1 { get; set; }

        /// <summary>
        /// Gets or sets the heatert config2.
        /// </summary>
        /// <value>The heatert config2.</value>
        public IPridanexHeaterConfig HeatertConfig2 { get; set; }

        /// <summary>
        /// Gets or sets the heatert config3.
        /// </summary>
        /// <value>The heatert config3.</value>
        public IPridanexHeaterConfig HeatertConfig3 { get; set; }

        /// <summary>
        /// Gets or sets the heatert config4.
        /// </summary>
        /// <value>The heatert config4.</value>
        public IPridanexHeaterConfig HeatertConfig4 { get; set; }

        /// <summary>
        /// Gets or sets the image ID.
        /// </summary>
        /// <value>The image ID.</value>
        public long ImageID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the resource ID of the orientation of profiles component.
        /// </summary>
        /// <value>The resource ID of the orientation.</value>
        public long OrientationResID { get; set; }

        /// <summary>
        /// Gets or sets the object lens.
        /// </summary>
        /// <value>The object lens.</value>
        public PridanexSplitOpticLensType ObjectLens { get; set; }

        /// <summary>
        /// Gets or sets the placer data.
        /// </summary>
        /// <value>The placer data.</value>
        public IPridanexPlacerData PlacerData { get; set; }

        /// <summary>
        /// Gets the primary key.
        /// </summary>
        /// <value>The primary key.</value>
        public virtual string PrimaryKey => this.Name + '|' + this.BoardName + '|' + this.Component;

        /// <summary>
        /// Gets or sets the print position x.
        /// </summary>
        /// <value>The print position x.</value>
        public string PrintPosX { get; set; }

        /// <summary>
        /// Gets or sets the print position y.
        /// </summary>
        /// <value>The print position Y.</value>
        public string PrintPosY { get; set; }

        /// <summary>
        /// Gets or sets the type of the profil.
        /// </summary>
        /// <value>The type of the profil.</value>
        public long ProfilType { get; set; }

        /// <summary>
        /// Gets or sets the pipette.
        /// </summary>
        /// <value>The pipette.</value>
        public PridanexPipetteType Pipette { get; set; }

        /// <summary>
        /// Gets or sets the sensor.
        /// </summary>
        /// <value>The sensor.</value>
        public int Sensor
        {
            get
            {
                return this._sensor;
            }

            set
            {
                // Same raw/enum pairing as AdapterResID. A sensor value with no enum member
                // becomes Undefined, and the field is then rewritten to (int)Undefined.
                this._sensor = value;
                if ((int)this.TemperatureSensor != value)
                {
                    this.TemperatureSensor = Enum.IsDefined(typeof(PridanexTemperatureSensorType), this._sensor)
                                                 ? (PridanexTemperatureSensorType)this._sensor
                                                 : PridanexTemperatureSensorType.Undefined;
                }
            }
        }

        /// <summary>
        /// Gets or sets the temperature sensor.
        /// </summary>
        /// <value>The temperature sensor.</value>
        public PridanexTemperatureSensorType TemperatureSensor
        {
            get
            {
                return this._temperatureSensor;
            }

            set
            {
                this._temperatureSensor = value;
                this._sensor = (int)(value);
            }
        }

        /// <summary>
        /// Gets or sets the synchronisation.
        /// </summary>
        /// <value>The synchronisation.</value>
        public long Synchronisation { get; set; }

        /// <summary>
        /// Gets or sets the temperature1.
        /// </summary>
        /// <value>The temperature1.</value>
        public long Temp1 { get; set; }

        /// <summary>
        /// Gets or sets the temperature2.
        /// </summary>
        /// <value>The temperature2.</value>
        public long Temp2 { get; set; }

        /// <summary>
        /// Gets or sets the temperature3.
        /// </summary>
        /// <value>The temperature3.</value>
        public long Temp3 { get; set; }

        /// <summary>
        /// Gets or sets the temperature3 desolder.
        /// </summary>
        /// <value>The temperature3 desolder.</value>
        public long Temp3Desolder
        {
            get
            {
                // Same rule as Time4Desolder. While synchronised this returns Temp3, and the
                // stored value waits until Synchronisation is 0.
                if (this.Synchronisation != 0)
                {
                    return this.Temp3;
                }

                return this._temp3Desolder;
            }

            set
            {
                this._temp3Desolder = value;
            }
        }

        /// <summary>
        /// Gets or sets the temperature liquid.
        /// </summary>
        /// <value>The temperature liquid.</value>
        public long TempLiquid { get; set; }

        /// <summary>
        /// Gets or sets the temperature pipette.
        /// </summary>
        /// <value>The temperature pipette.</value>
        public long TempPipette { get; set; }

        /// <summary>
        /// Gets or sets the temperature initialize.
        /// </summary>
        /// <value>The temperature initialize.</value>
        public long TempInit { get; set; }

        /// <summary>
        /// Gets or sets the max temperature.
        /// </summary>
        /// <value>The max temperature.</value>
        public long MaxTemperature { get; set; }

        /// <summary>
        /// Gets or sets the time1.
        /// </summary>
        /// <value>The time1.</value>
        public long Time1 { get; set; }

        /// <summary>
        /// Gets or sets the time2.
        /// </summary>
        /// <value>The time2.</value>
        public long Time2 { get; set; }

        /// <summary>
        /// Gets or sets the time3.
        /// </summary>
        /// <value>The time3.</value>
        public long Time3 { get; set; }

        /// <summary>
        /// Gets or sets the time4.
        /// </summary>
        /// <value>The time4.</value>
        public long Time4 { get; set; }

        /// <summary>
        /// Gets or sets the automation.
        /// </summary>
        /// <value>The automation.</value>
        public long Automation { get; set; }

        /// <summary>
        /// Clones the profile.
        /// </summary>
        /// <returns>A copy of the current profile.</returns>
        public virtual IPridanexProfile Clone()
        {
            // Always creates a plain PridanexProfile. A derived type that does not override this
            // clones without its own type and fields; an PridanexArchiveProfile copy, for example,
            // has no AutoPlace or TargetPosX.
            IPridanexProfile retVal = new PridanexProfile();

            return this.CopyTo(retVal);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is write protected.
        /// </summary>
        /// <value><c>true</c> if this instance is write protected; otherwise, <c>false</c>.</value>
        public bool WriteProtected { get; set; }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="destination">The destination.</param>
        /// <returns>An instance of <see cref="IPridanexProfile"/> as destination.</returns>
        public virtual IPridanexProfile CopyTo(IPridanexProfile destination)
        {
            // Every value goes through the destination's setters. The enum properties Adapter,
            // HeaterHeadPosition and TemperatureSensor are not copied directly; they are rebuilt
            // from the raw IDs.
            destination.AdapterResID = this.AdapterResID;
            // Automation must come before the four flag properties, which read and write its bits.
            // Copying it after them would overwrite whatever they set.
            destination.Automation = this.Automation;
            destination.AutomationDesolder = this.AutomationDesolder;
            destination.AutomationInspection = this.AutomationInspection;
            destination.AutomationPlace = this.AutomationPlace;
            destination.AutomationSolder = this.AutomationSolder;
            destination.BoardName = this.BoardName;
            destination.CalibrationValue = this.CalibrationValue;
            destination.Component = this.Component;
            destination.DeviceType = this.DeviceType;
            destination.DocID = this.DocID;
            destination.Guid = this.Guid;
            destination.HeadPos = this.HeadPos;
            // Clone() is called on each heater config and on PlacerData, so the source needs all
            // four configs and PlacerData set.
            destination.HeatertConfig1 = this.HeatertConfig1.Clone();
            destination.HeatertConfig2 = this.HeatertConfig2.Clone();
            destination.HeatertConfig3 = this.HeatertConfig3.Clone();
            destination.HeatertConfig4 = this.HeatertConfig4.Clone();
            destination.ImageID = this.ImageID;
            destination.Language = this.Language;
            destination.Name = this.Name;
            destination.OrientationResID = this.OrientationResID;
            destination.PlacerData = this.PlacerData.Clone();
            destination.PrintPosX = this.PrintPosX;
            destination.PrintPosY = this.PrintPosY;
            destination.ProfilType = this.ProfilType;
            destination.Sensor = this.Sensor;
            destination.Synchronisation = this.Synchronisation;
            destination.Temp1 = this.Temp1;
            destination.Temp2 = this.Temp2;
            destination.Temp3 = this.Temp3;
            // Reads through the getter. With Synchronisation non-zero, the destination stores
            // Temp3 as its own desolder value: Temp3=230 and a stored 200 give a copy holding 230
            // in both.
            destination.Temp3Desolder = this.Temp3Desolder;
            destination.TempInit = this.TempInit;
            destination.TempLiquid = this.TempLiquid;
            destination.TempPipette = this.TempPipette;
            destination.Time1 = this.Time1;
            destination.Time2 = this.Time2;
            destination.Time3 = this.Time3;
            destination.Time4 = this.Time4;
            // Same as Temp3Desolder. While synchronised, the destination receives Time4 here.
            destination.Time4Desolder = this.Time4Desolder;
            destination.HeaterHead = this.HeaterHead;
            destination.ObjectLens = this.ObjectLens;
            destination.Pipette = this.Pipette;
            destination.MaxTemperature = this.MaxTemperature;

            return destination;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime type must match, so an PridanexProfile and an PridanexArchiveProfile
            // with the same key are not equal here.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            // From here equality depends only on PrimaryKey, not on temperatures, times or any
            // other setting.
            return this.Equals((IPridanexProfile)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash follows PrimaryKey, as Equals does. Null parts join as empty, so Name "P1",
            // BoardName null and Component "U3" give "P1||U3". Changing Name, BoardName or
            // Component changes the hash, so a profile must not have them changed while it is a
            // key in a dictionary or set.
            return this.PrimaryKey != null ? this.PrimaryKey.GetHashCode() : 0;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Returns null when Name is not set.
            return this.Name;
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="leftObject">The left object.</param>
        /// <param name="rightObject">The right object.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(PridanexProfile leftObject, IPridanexProfile rightObject)
        {
            // Also true when both sides are null.
            if (ReferenceEquals(leftObject, rightObject))
            {
                return true;
            }

            // The cast to object keeps this test from calling this operator again. rightObject is
            // an interface, so its comparison with null is by reference.
            if ((object)leftObject == null || rightObject == null)
            {
                return false;
            }

            // Inside the class this binds to Equals(IPridanexProfile). That compares PrimaryKey
            // only, without the exact-type check of Equals(object), so == can be true where
            // Equals(object) is false.
            return leftObject.Equals(rightObject);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="leftObject">The left object.</param>
        /// <param name="rightObject">The right object.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(PridanexProfile leftObject, IPridanexProfile rightObject)
        {
            return !(leftObject == rightObject);
        }

        /// <summary>
        /// Determines whether the specified <see cref="IPridanexProfile"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="IPridanexProfile"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        protected bool Equals(IPridanexProfile other)
        {
            // No == operator applies between two IPridanexProfile operands, so other != null is a
            // reference check.
            return other != null && string.Equals(this.PrimaryKey, other.PrimaryKey);
        }

        #endregion public members

        #region private members

        /// <summary>Defines the logger instance.</summary>
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>The private image</summary>
        private readonly IPridanexDocument _image;

        /// <summary>The private temperature sensor type</summary>
        private PridanexTemperatureSensorType _temperatureSensor;

        /// <summary>The private Time4 value if desolder</summary>
        private long _time4Desolder;

        /// <summary>The private temp3 value if desolder</summary>
        private long _temp3Desolder;

        /// <summary>The private sensor value</summary>
        private int _sensor;

        /// <summary>The private heater head position type</summary>
        private PridanexHeaterHeadPositionType _heaterHeadPosition;

        /// <summary>The private head pos value</summary>
        private int _headPos;

        /// <summary>The private adapter type</summary>
        private PridanexAdapterType _adapter;

        /// <summary>The private adapter resource ID</summary>
        private int _adapterResId;

        #endregion private members
    }
}
