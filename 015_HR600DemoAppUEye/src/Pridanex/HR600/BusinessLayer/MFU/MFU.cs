/*
 * Reads three analog input channels of a data acquisition device on a repeating timer, averages a
 * configured number of samples, turns the averages into an angle and x/y offsets, and appends the
 * results to two CSV files and an Excel workbook. OnLoad loads the parameter profile, opens the
 * first device found and creates the timer. The Start button validates the form and raises
 * StartDurationNumber; OnMFUReady or OnMfuReadyPending then starts the timer. Each tick runs
 * timer1_Tick, which adds one sample to the running sums. After the configured sample count it
 * releases the device, computes and writes the averages, and clears the sums with ResetRun, so
 * each run averages only its own samples.
 */
namespace Pridanex.HR600.BusinessLayer.MFU
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using System.Windows.Media;
    using EvdeNo.Common.FromBase;
    using log4net;
    using MeasurementComputing.DAQFlex;

    using Excel = Microsoft.Office.Interop.Excel;
    using Application = Microsoft.Office.Interop.Excel.Application;
    using Vector = System.Windows.Vector;

    /// <summary>
    ///     Form for handling the MFU measurement and calculation.
    /// </summary>
    public class MFU : Form
    {
        /// <summary>
        /// CSV File path of Average measurements
        /// </summary>
        private const string ONLY_AVERAGE_PATH = "C:/ProgramData/PRIDANEX GmbH/ OnlyAverage.csv";

        /// <summary>
        /// CSV File path of all measurements data
        /// </summary>
        private const string ALL_MEASUREMENT_PATH = "C:/ProgramData/PRIDANEX GmbH/ AllMeasurement.csv";

        /// <summary>
        /// Name of INI file containing the values for offset sensor 1,2 and 3 
        /// </summary>
        private const string FILE_NAME_INIT_MESEAREMENT = "\\Pridanex GmbH\\InitMFU";

        /// <summary>
        /// the path of excel table that calculating messure on it.
        /// </summary>
        private const string PATH = "C:/ProgramData/PRIDANEX GmbH/MFU1.xlsx";

        /// <summary>
        /// value of gain
        /// </summary>
        private const double GAIN_S = 125.0;

        /// <summary>
        /// distance betwen sensor 1 and sensor 2 
        /// </summary>
        private const double YD = 15000.0;

        /// <summary>
        /// Handlers of the StartDurationNumber event.
        /// </summary>
        private Action<int> startDurationNumberHandler;

        /// <summary>
        /// Handlers of the EndDurationNumber event.
        /// </summary>
        private Action<int> endDurationNumberHandler;

        /// <summary>
        ///     Logger object to log the messages to a file
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// the distanc between sensor 1 and sensor 2
        /// </summary>
        private double _distanceS1S2 = YD;

        // the row of excel table to write meseremnts value in column
        private int _excelRow = 2;

        /// <summary>
        /// the length of the IC
        /// </summary>
        private double _icLength = 30000;

        /// <summary>
        /// the width of the IC
        /// </summary>
        private double _icWidth = 30000;

        /// <summary>
        /// Created only in InitTimer, so it stays null when OnLoad finds no device. OnStartButton
        /// reports "Offline" in that case.
        /// </summary>
        private System.Timers.Timer _aInTimer;

        /// <summary>
        /// Set to 0 before each per-sample CSV row, so the Phi column of those rows is always 0.
        /// </summary>
        private double _alpha;

        /// <summary>
        /// Raw-volt average of channel 0 over one run (sum divided by tick count), written to the
        /// Average row. The next two fields hold the same for channels 1 and 2.
        /// </summary>
        private double _averCh0;

        private double _averCh1;

        private double _averCh2;

        /// <summary>
        /// Gain-scaled average of channel 0 over one run. It is passed to CalcXy2 as yu1, and the
        /// next two fields as yu2 and xu.
        /// </summary>
        private double _averSens1;

        private double _averSens2;

        private double _averSens3;

        /// <summary>
        /// First name returned by the device manager at load. OnStartButton uses it again to
        /// recreate the device, because every finished run releases it.
        /// </summary>
        private string _deviceName;

        /// <summary>
        ///      if measuremnt with error it will change to =true.
        /// </summary>
        public bool _erroMeasurement;

        /// <summary>
        /// flag for BD mode as true only for measurment
        /// </summary>
        private bool _onlyMeasurement;

        /// <summary>
        /// application created by COM class 
        /// </summary>
        private Application _excelApplication;

        /// <summary>
        /// the open work book in excel file
        /// </summary>
        private Excel._Workbook _excelWorkbook;

        /// <summary>
        /// active sheet in excel table 
        /// </summary>
        private Excel._Worksheet _excelWorksheet;

        /// <summary>
        /// Initial values for offsets for sensor 1-3 stored as xml file in C:/ProgramData/Pridanex GmbH/InitMFU
        /// </summary>
        private PridanexXmlParameter _initMfu;

        /// <summary>
        /// False after OnMFUReady and true after OnMfuReadyPending. GetIcState turns it into the
        /// text written to the CSV files and the workbook.
        /// </summary>
        private bool _isPending;

        /// <summary>
        /// Ticks counted in the current run. It is the Index column of per-sample rows and the
        /// divisor of every average. ResetRun sets it back to 0.
        /// </summary>
        private int _loopCounter;

        /// <summary>
        /// Set only when the cycles text box loses focus with a valid number. It stays 0 until
        /// then, so the Start button refuses to run. It is the value passed to StartDurationNumber
        /// handlers.
        /// </summary>
        private int _numberDurationSet;

        /// <summary>
        ///     Offset value of Sensor 1
        /// </summary>
        private double _offsetSensor1;

        /// <summary>
        ///     Offset value of Sensor 2
        /// </summary>
        private double _offsetSensor2;

        /// <summary>
        ///     Offset value of Sensor 3
        /// </summary>
        private double _offsetSensor3;

        /// <summary>
        /// phi value in degree
        /// </summary>
        private double _phiDeg;

        /// <summary>
        /// position of mfu as string to show in UI and write in CSV files
        /// </summary>
        private string _position;

        /// <summary>
        /// sample of mfu from initial mfu file
        /// </summary>
        private int _samples;

        /// <summary>
        /// selected position to store in CSV files
        /// </summary>
        private int _selectPos;

        /// <summary>
        /// serial number of mfu as string to write in CSV files and show in UI
        /// </summary>
        private string _serialNr;

        /// <summary>
        /// the name of user to write in CSV files and show in UI
        /// </summary>
        private string _user;

        /// <summary>
        /// Running sum of the gain-scaled channel 0 readings, divided by _loopCounter at the end of
        /// a run.
        /// </summary>
        private double _summe1;

        /// <summary>
        /// summe of value that reade by daqdevice 
        /// </summary>
        private double _summe2;

        /// <summary>
        /// summe of value that reade by daqdevice 
        /// </summary>
        private double _summe3;

        /// <summary>
        /// summeCh0 is the sum of voltage in first chanell of daqdevice 
        /// </summary>
        private double _summeCh0;

        /// <summary>
        /// summeCh1 is the sum of voltage in Second chanell of daqdevice 
        /// </summary>
        private double _summeCh1;

        /// <summary>
        /// summeCh2 is the sum of voltage in third chanell of daqdevice 
        /// </summary>
        private double _summeCh2;

        /// <summary>
        ///     timer tick value
        /// </summary>
        private int _timerTick;

        /// <summary>
        /// Cleaned result - the px value of mesurement in x axe
        /// </summary>
        private double _tx;

        /// <summary>
        ///  Cleaned result - the px value of mesurement in Y axe
        /// </summary>
        private double _ty;

        /// <summary>
        /// X result written by CalcXy and CalcXy2 and copied to _tx when a run ends.
        /// </summary>
        private double _xtrot;

        /// <summary>
        /// the div in y axe when rotate 
        /// </summary>
        private double _ytrot;

        /// <summary>
        /// Handle of the acquisition device; it is null while offline and between runs. It is
        /// released at the end of each run, on Stop and on closing.
        /// </summary>
        private DaqDevice _device;

        private Button OpenFileB;
        private TextBox PhitextBox;
        private TextBox PositionTxtBox;
        private TextBox SNrTextBox;
        /// <summary>
        /// Despite its name, this box supplies the cycle number (_numberDurationSet). The per-run
        /// sample count comes from the profile's Samples value instead.
        /// </summary>
        private TextBox SamplestextBox;
        /// <summary>
        /// Main status display. The separate statusLabel is only written by InitData when building
        /// the profile path fails.
        /// </summary>
        private Label Statuslbl;
        private Label Positionlbl;
        private Button StratOnlyMFU;
        private TextBox XtextBox;
        private TextBox YtextBox;
        private Button cancelButton;
        /// <summary>
        /// Its selected index (0 to 11, the same as the item texts) is the position written to the
        /// CSV files and used to pick the Excel sheet. With nothing selected the index is -1.
        /// </summary>
        private ComboBox cbPosition;
        private IContainer components;
        /// <summary>
        /// Written through SetActualDurationNumber, which can be called from any thread.
        /// </summary>
        private TextBox actualNoDurationTextBox;
        private Label actualNoDurationLabel;

        private Button startButton;
        private Label lblPhi;
        private Label lblSamples;

        private Label lblX;

        private Label lblY;

        private Label setDurationNoLabel;

        private Label statusLabel;

        private System.Windows.Forms.Timer timer1;

        private TextBox userBox;
        private Label label1;

        /// <summary>
        /// Builds the controls only; parameters, device and timer are set up in OnLoad.
        /// </summary>
        public MFU()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Dll is iported from thw User32.dll in in windows to Get the process id of excell
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out int ProcessId);

        /// <summary>
        /// The parameter profile must exist before InitTimer reads TimerTick from it, so AinCom
        /// runs first. A device that fails to open leaves _device null. In that case no timer is
        /// created and the form shows "Offline".
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            this.AinCom();
            this._device = null;
            // Only the first listed device is used. With none listed the form stays offline.
            string[] devices = DaqDeviceManager.GetDeviceNames(DeviceNameFormat.NameOnly);
            if (devices.Length > 0)
            {
                this._deviceName = devices[0];
                if (this._deviceName != null)
                {
                    try
                    {
                        this._device = DaqDeviceManager.CreateDevice(this._deviceName);
                        _logger.Info("Device name: " + this._device);
                    }
                    catch (Exception exception)
                    {
                        this.Statuslbl.Text = exception.Message;
                    }
                }
            }

            if (this._device != null)
            {
                this.InitTimer();
                this.Statuslbl.Text = "Online";
            }
            else
            {
                this.Statuslbl.Text = "Offline";
            }

            // Called last, so handlers of the Load event see the final online/offline state.
            base.OnLoad(e);
        }

        /// <summary>
        /// Initializes the parameters for MFU measurement
        /// </summary>
        public void AinCom()
        {
            // A new profile object is created on every call; InitData must name its file before
            // LoadAinParameter reads from it.
            this._initMfu = new PridanexXmlParameter();
            this.InitData();
            this.LoadAinParameter();
        }

        /// <summary>
        /// Sets the name of the INI file to open for "ProgramData/Pridanex GmbH/InitMFU'
        /// </summary>
        public void InitData()
        {
            try
            {
                // The profile path is built from the common application data folder plus a fixed
                // relative name.
                string apFolder =
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\\\Pridanex GmbH\\InitMFU";
                this._initMfu.Name = apFolder;
            }
            catch (Exception exp)
            {
                // Reports on statusLabel, not on Statuslbl.
                this.statusLabel.Text = exp.Message;
            }
        }

        /// <summary>
        /// Updates the INI file paramerts for sensor's, mfu chip and forbard/backward offset values.
        /// </summary>
        public void LoadAinParameter()
        {
            // Each call copies one value from the profile's "General" section into the field by
            // reference. CalcAlpha, InitTimer and timer1_Tick read several of these keys from the
            // profile again, so those values follow the profile at the moment they are used.
            PRIDANEX.Profile.Inspector.LoadParameter(this._initMfu, "General", "Sensor1", ref this._offsetSensor1);
            PRIDANEX.Profile.Inspector.LoadParameter(this._initMfu, "General", "Sensor2", ref this._offsetSensor2);
            PRIDANEX.Profile.Inspector.LoadParameter(this._initMfu, "General", "Sensor3", ref this._offsetSensor3);
            PRIDANEX.Profile.Inspector.LoadParameter(this._initMfu, "General", "ICLength", ref this._icLength);
            PRIDANEX.Profile.Inspector.LoadParameter(this._initMfu, "General", "ICWidth", ref this._icWidth);
            PRIDANEX.Profile.Inspector.LoadParameter(this._initMfu, "General", "DistanceS1toS2", ref this._distanceS1S2);
            PRIDANEX.Profile.Inspector.LoadParameter(this._initMfu, "General", "SensivityS1", ref this._sensivS1);
            PRIDANEX.Profile.Inspector.LoadParameter(this._initMfu, "General", "SensivityS2", ref this._sensivS2);
            PRIDANEX.Profile.Inspector.LoadParameter(this._initMfu, "General", "SensivityS3", ref this._sensivS3);
            PRIDANEX.Profile.Inspector.LoadParameter(this._initMfu, "General", "Samples", ref this._samples);
            PRIDANEX.Profile.Inspector.LoadParameter(this._initMfu, "General", "TimerTick", ref this._timerTick);
        }

        private void InitTimer()
        {
            // int.Parse throws FormatException when the stored text is not an integer, and OnLoad
            // does not catch it. A value of 0 or less gives a 100 ms interval.
            this._timerTick = int.Parse(this._initMfu.GetValue("General", "TimerTick").ToString());
            this._aInTimer = new System.Timers.Timer
                             {
                                 SynchronizingObject = this,
                                 Interval =
                                     this._timerTick > 0 ? this._timerTick : 100 
                             };

            // The handler runs on the UI thread because SynchronizingObject is the form.
            // timer1_Tick stops the timer on entry, so ticks never overlap.
            this._aInTimer.Elapsed += this.OnAInTimer;
        }

        private void OnAInTimer(object source, System.Timers.ElapsedEventArgs e)
        {
            // Passes null event args; timer1_Tick does not use its arguments.
            this.timer1_Tick(this, null);
        }

        /// <summary>
        /// Default of 8 for the three sensitivities; LoadAinParameter overwrites them from the
        /// profile.
        /// </summary>
        private double _sensivS1 = 8;
        private double _sensivS2 = 8;
        private double _sensivS3 = 8;

        /// <summary>
        ///     Calculates the angle from two voltage values.
        /// </summary>
        /// <param name="s1">First voltage value from sensor 1</param>
        /// <param name="s2">Second voltage value from sensor 2</param>
        /// <returns>the angle in degress</returns>
        public double CalcAlpha(double s1, double s2)
        {
            // Refreshes the offsets and IC size from the profile as a side effect. CalcXy relies
            // on this, because it calls CalcAlpha before it reads those fields.
            _offsetSensor1 = double.Parse(_initMfu.GetValue("General", "Sensor1").ToString());
            _offsetSensor2 = double.Parse(_initMfu.GetValue("General", "Sensor2").ToString());
            _offsetSensor3 = double.Parse(_initMfu.GetValue("General", "Sensor3").ToString());
            _icLength = double.Parse(_initMfu.GetValue("General", "ICLength").ToString());
            _icWidth = double.Parse(_initMfu.GetValue("General", "ICWidth").ToString());
            // Example: s1 = 150, s2 = 0 gives tan = 150 / 15000 = 0.01, which is about 0.573
            // degrees.
            var tanAlpha = (s1 - s2) / YD;
            return Math.Atan(tanAlpha) * 180 / Math.PI;
        }

        /// <summary>
        ///     Converts the two voltages form the sensor 1 and 2 and the voltage
        ///     from sensor 3 (forward und backward) to the corrected angle alpha and the correcte x and y value.
        /// </summary>
        /// <param name="yu1">Voltage value of sensor 1</param>
        /// <param name="yu2">Voltage value of sensor 2</param>
        /// <param name="xu">First Voltage value of sensor 3</param>
        public void CalcXy(double yu1, double yu2, double xu)
        {
            // Same ratio as in CalcAlpha. The CalcAlpha call must stay before the v1 and v2 lines,
            // because it reloads the offsets they use.
            var tanAlpha = (yu1 - yu2) / YD;
            var alpha = this.CalcAlpha(yu1, yu2) * Math.PI / 180;
            // v1 is the mean of the offset-corrected sensor 1 and 2 values; v2 is the
            // offset-corrected sensor 3 value.
            var v1 = (yu1 - this._offsetSensor1 + (yu2 - this._offsetSensor2)) / 2;
            var v2 = xu - this._offsetSensor3;
            // Since sin(90° + alpha) = cos(alpha), v3 = half the diagonal · sin 45° / cos alpha −
            // length / 2. Example: for a 30000 × 30000 IC, half the diagonal is 21213.2;
            // multiplied by sin 45° that is 15000. At alpha = 0 this gives v3 = 15000 − 15000 = 0.
            var v3 = Math.Sqrt((this._icLength * this._icLength / 4) + (this._icWidth * this._icWidth / 4)) * Math.Sin(
                Math.PI / 4) / Math.Sin(Math.PI / 2 + alpha) - (this._icLength / 2);
            // Example: at alpha = 0, tanAlpha is 0, so _ytrot = v1 + v3 and _xtrot = v2 + v3.
            this._ytrot = (v1 + v3 - (tanAlpha * v2) - (tanAlpha * v3)) / (1 + (tanAlpha * tanAlpha));
            this._xtrot = v2 + v3 + (tanAlpha * this._ytrot);
        }

        /// <summary>
        /// Alternative calculation for tx, ty and angle alpha. 
        /// </summary>
        /// <param name="yu1">Voltage value of sensor 1</param>
        /// <param name="yu2">Voltage value of sensor 2</param>
        /// <param name="xu">Voltage value of sensor 3</param>
        public void CalcXy2(double yu1, double yu2, double xu)
        {
            // Reference point that the final result is measured from: x = YD, y = −YD.
            var laser = new Vector(YD, -YD);

            // Subtracts the offsets last loaded by LoadAinParameter or CalcAlpha. Only the local
            // copies of the parameters change.
            yu1 -= this._offsetSensor1;
            yu2 -= this._offsetSensor2;
            xu -= this._offsetSensor3;

            // The difference is sensor 2 minus sensor 1. Example: yu1 = 0, yu2 = 150 gives 0.01,
            // an angle of about 0.573 degrees in _phiDeg.
            var vobenrefun = yu2 - yu1;
            var atanic = vobenrefun / YD;
            var alpharef = Math.Atan(atanic);
            this._phiDeg = alpharef / (Math.PI * 2) * 360;

            // WPF Matrix(M11, M12, M21, M22, 0, 0). Vector.Multiply treats the vector as a row and
            // ignores the offsets, so (x, y) becomes (x·cos − y·sin, x·sin + y·cos).
            var rotation = new Matrix(Math.Cos(alpharef), Math.Sin(alpharef), -Math.Sin(alpharef), Math.Cos(alpharef), 0, 0);

            // dir1 is the y direction before rotation. c1 and c2 lie at x = 22500 and x = 7500,
            // which are YD apart, with y equal to the negated sensor 1 and 2 readings. p1 uses the
            // sensor 3 reading as x.
            var dir1 = new Vector(0, 1);
            var c1 = new Vector(22500, -yu1);
            var c2 = new Vector(7500, -yu2);
            var p1 = new Vector(xu, -YD);

            // diff2 and det are the same vector, c2 − c1. diff2 feeds the solve, and det is used
            // below to step along the line from c1.
            var diff2 = c2 - c1;
            var dir1Rot = Vector.Multiply(dir1, rotation);
            var det = c2 - c1;

            // det1 is 1 over the determinant of the 2×2 system with columns diff2 and −dir1Rot. If
            // the two directions are parallel this divides by zero, which for doubles gives
            // infinity rather than an exception.
            var det1 =1.0 / (diff2.X * -dir1Rot.Y - (-dir1Rot.X * diff2.Y));
            // Inverse of that system arranged for row-vector multiplication. p1Sol.X is the factor
            // s along c1→c2 where the line through p1 in direction dir1Rot crosses it, and p1Sol.Y
            // is the factor along dir1Rot.
            var m1 = new Matrix(-dir1Rot.Y * det1, -diff2.Y * det1, dir1Rot.X * det1, diff2.X * det1, 0, 0);

            var p1Sol = Vector.Multiply(p1 - c1, m1);
            // Example with all corrected inputs 0: c1 = (22500, 0), p1 − c1 = (−22500, −15000), s
            // = 22500 / 15000 = 1.5, and the crossing point is (0, 0). With xu = 100 the crossing
            // point becomes (100, 0).
            var p1Sol1 = c1 + p1Sol.X * det;
            
            var dirAbstand = new Vector(YD, -YD);
            var laser2 = p1Sol1 + Vector.Multiply(dirAbstand, rotation);
            // At angle 0, laser2 − laser equals the crossing point itself. Example: xu = 100 gives
            // tx = 100, and yu1 = yu2 = 50 gives y = −50.
            var vector3 = (laser2 - laser);
            this._xtrot = vector3.X;
            this._ytrot = vector3.Y;

            // Negated so that positive sensor 1/2 readings give a positive ty; the example above
            // becomes 50.
            this._ytrot = -this._ytrot;
        }

        /// <summary>
        ///     Returns actual status of MFU chip as string
        /// </summary>
        /// <returns>the name of as string</returns>
        private string GetIcState()
        {
            // Gives the text written to the ICState column and to the workbook.
            if (this._isPending == false)
            {
                return "discharged";
            }

            return "pending";
        }

        /// <summary>
        ///     Generates an event if mfu parameters setup is finished and the mfu process is about to star
        /// </summary>
        public event Action<int> StartDurationNumber
        {
            // Lock-free add: the combined delegate is stored only if the field still holds the
            // delegate that was read. Otherwise CompareExchange returns the newer one and the loop
            // retries with it. Combining with a null field yields just the new handler.
            add
            {
                var previousHandler = this.startDurationNumberHandler;
                Action<int> currentHandler;
                do
                {
                    currentHandler = previousHandler;
                    var expectedHandler = currentHandler + value;
                    previousHandler = Interlocked.CompareExchange(ref this.startDurationNumberHandler, expectedHandler, currentHandler);
                }
                while (previousHandler != currentHandler);
            }

            // Same retry loop for removal; removing the last handler leaves the field null.
            remove
            {
                var previousHandler = this.startDurationNumberHandler;
                Action<int> currentHandler;
                do
                {
                    currentHandler = previousHandler;
                    var expectedHandler = currentHandler - value;
                    previousHandler = Interlocked.CompareExchange(ref this.startDurationNumberHandler, expectedHandler, currentHandler);
                }
                while (previousHandler != currentHandler);
            }
        }

        /// <summary>
        ///     Generates an event if mfu process has been finished
        /// </summary>
        public event Action<int> EndDurationNumber
        {
            // Same compare-and-retry pattern as StartDurationNumber, on its own handler field.
            add
            {
                var previousHandler = this.endDurationNumberHandler;
                Action<int> currentHandler;
                do
                {
                    currentHandler = previousHandler;
                    var expectedHandler = currentHandler + value;
                    previousHandler = Interlocked.CompareExchange(ref this.endDurationNumberHandler, expectedHandler, currentHandler);
                }
                while (previousHandler != currentHandler);
            }

            // Removal counterpart of the loop above.
            remove
            {
                var previousHandler = this.endDurationNumberHandler;
                Action<int> currentHandler;
                do
                {
                    currentHandler = previousHandler;
                    var expectedHandler = currentHandler - value;
                    previousHandler = Interlocked.CompareExchange(ref this.endDurationNumberHandler, expectedHandler, currentHandler);
                }
                while (previousHandler != currentHandler);
            }
        }

        /// <summary>
        ///     Fires the Durationcounter event
        /// </summary>
        /// <param name="durationCounter">Amount of mfu cyles</param>
        protected virtual void OnEndDurationNumber(int durationCounter)
        {
            // Without subscribers nothing happens. CancelButtonClick raises it with 0.
            if (this.endDurationNumberHandler != null)
            {
                this.endDurationNumberHandler(durationCounter);
            }
        }

        /// <summary>
        ///     Updates the amount of measurement cycles
        /// </summary>
        /// <param name="number">mfu cycle</param>
        public void SetActualDurationNumber(int number)
        {
            // Called from another thread, the update is posted to the UI thread without waiting,
            // and this call returns at once.
            if (this.actualNoDurationTextBox.InvokeRequired)
            {
                this.actualNoDurationTextBox.BeginInvoke(new Action<int>(this.SetActualDurationNumber), number);
                return;
            }

            this.actualNoDurationTextBox.Text = number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     presses the startButton.
        /// </summary>
        /// <param name="sender">the button object</param>
        /// <param name="e">event args</param>
        private void StartButtonClick(object sender, EventArgs e)
        {
            // Clears only-measurement mode so that WriteToMfuExcell writes the workbook again.
            this._onlyMeasurement = false;

            // Workaround damit bei erster Messung der Aktuelle Schritt auch korrekt im Excell angegeben wird:
            this._excelRow = 2;

            // The checks run in this order; the first failure shows a message and returns before
            // any file is created or any handler is called.
            if (this._numberDurationSet <= 0)
            {
                MessageBox.Show("Please give a valid duration number");
                return;
            }

            if (string.IsNullOrEmpty(this.userBox.Text))
            {
                MessageBox.Show("Please give a valid user name");
                return;
            }

            if (string.IsNullOrEmpty(this.SNrTextBox.Text))
            {
                MessageBox.Show("Please give a valid Serial Number");
                return;
            }

            try
            {
                // Header lines are written only when a file is missing. Per-sample rows later fill
                // the first eleven columns, and the Average row fills all fifteen.
                if (!File.Exists(ALL_MEASUREMENT_PATH))
                {
                    using (StreamWriter sw = File.CreateText(ALL_MEASUREMENT_PATH))
                    {
                        sw.WriteLine(
                            "Index; VoltageCH0; VoltageCH1; VoltageCH2; Sensor1; Sensor2; Sensor3; Phi; Tx; Ty; Error; UserM; Position; SrNr; ICState");
                        sw.Close();
                    }
                }

                if (!File.Exists(ONLY_AVERAGE_PATH))
                {
                    using (StreamWriter sw = File.CreateText(ONLY_AVERAGE_PATH))
                    {
                        sw.WriteLine("Winkel; Tx; Ty; SrNr; UserM; Position; ICState");
                        sw.Close();
                    }
                }
            }
            catch (Exception)
            {
                this.Statuslbl.Text = "Can not create CSV file!!";
                _logger.Error(this.Statuslbl.Text);
            }

            // The form does not start the timer itself here; measurement starts when OnMFUReady or
            // OnMfuReadyPending is called.
            if (this.startDurationNumberHandler != null)
            {
                this.startDurationNumberHandler(this._numberDurationSet);
            }
        }

        /// <summary>
        ///     Checks if the check if the value of samples given in from are
        ///     of typ digit, else clears the field
        /// </summary>
        /// <param name="sender">the textfild object</param>
        /// <param name="e">event args</param>
        private void SetDurationNoTextBoxLeave(object sender, EventArgs e)
        {
            int durationNumber;
            // Checking the first character rejects text such as "-3" or " 5" that int.TryParse
            // would accept. "0" passes here but is refused by the Start button. Clearing the box
            // leaves the previous number in place.
            if (this.SamplestextBox.Text.Length > 0 && char.IsDigit(this.SamplestextBox.Text.ToCharArray()[0])
                && int.TryParse(this.SamplestextBox.Text, out durationNumber))
            {
                this._numberDurationSet = durationNumber;
            }
            else
            {
                this.SamplestextBox.Clear();
            }
        }

        /// <summary>
        ///     Realeases mfu device instance and closes the form
        /// </summary>
        private void CancelButtonClick(object sender, EventArgs e)
        {
            // Stopping the timer first keeps a tick from reading the device while it is being
            // released. ResetRun discards the sums of an unfinished run.
            if (this._aInTimer != null)
            {
                this._aInTimer.Stop();
            }

            this.ResetRun();
            try
            {
                if (this._device != null)
                {
                    DaqDeviceManager.ReleaseDevice(this._device);
                    this._device = null;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                this.Statuslbl.Text = "Error Release Device ";
            }

            // The form is hidden rather than closed, so FormClosing does not run and the same
            // instance can be shown again.
            this.Hide();
            this.OnEndDurationNumber(0);
        }

        private void cbPosition_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The index doubles as the position number; with no selection it is -1 and the text is
            // "-1".
            this._selectPos = this.cbPosition.SelectedIndex;
            this._position = this._selectPos.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     Sets initial mfu chip discharged
        /// </summary>
        /// <param name="ready">bit for mfu ready</param>
        public void OnMFUReady(int ready)
        {
            // Expects the timer created by OnLoad. When the form loaded offline, _aInTimer is null
            // here.
            if (this._aInTimer.Enabled)
            {
                this._aInTimer.Stop();
            }

            // Marks the chip state as discharged. It also resets the tick counter and takes
            // serial, user and position from the text boxes, which OnMfuReadyPending does not do.
            this._isPending = false;
            this.OnStartButton();
            this._loopCounter = 0;
            this._position = this.PositionTxtBox.Text;
            this._serialNr = this.SNrTextBox.Text;
            this._user = this.userBox.Text;
            this._aInTimer.Start();
            // Processes pending window messages before returning to the caller.
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        ///     Sets initial mfu chip pending
        /// </summary>
        /// <param name="ready">bit for mfu ready</param>
        public void OnMfuReadyPending(int ready)
        {
            if (this._aInTimer.Enabled)
            {
                this._aInTimer.Stop();
            }

            // Only the chip state differs from OnMFUReady; the counter and the text-box values are
            // left as they are.
            this._isPending = true;
            this.OnStartButton();
            this._aInTimer.Start();
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Starts the measurement algorithm with reading the voltage from the analog digital converter 
        /// and calculates the angle alpha and the corrected x and y position of the 
        /// input tooth.
        /// </summary>
        private void OnStartButton()
        {
            _logger.Info("***********Start Event **********");
            // A null timer means OnLoad found no device.
            if (this._aInTimer == null)
            {
                this.Statuslbl.Text = "Offline";
                return;
            }

            // Each finished run releases the device, so it is created again from the stored name.
            if (this._device == null)
            {
                this._device = DaqDeviceManager.CreateDevice(this._deviceName);
            }

            this._aInTimer.Start();
        }

        /// <summary>
        ///     Writes the measurement values to Ms.Excel Table
        /// </summary>
        /// <param name="winkel">Average of alpha in Degrees</param>
        /// <param name="deltaX">Spannung für Tx</param>
        /// <param name="deltaY">Spannung für Ty</param>
        /// <param name="srNr">Serial Number of MFU</param>
        /// <param name="user">the name of person to measuring the mfu</param>
        /// <param name="position">the position of mfu to measuring</param>
        /// <param name="icState">chip¨profile's state in process of measurement</param>
        private void WriteToMfuExcell(double winkel, double deltaX, double deltaY, string srNr, string user, int position,
            string icState)
        {
            // In only-measurement mode the workbook is never opened or written.
            if (this._onlyMeasurement)
            {
                return;
            }

            try
            {
                try
                {
                    this._excelApplication = new Application { Visible = false };
                    this._excelWorkbook = this._excelApplication.Workbooks.Open(PATH);

                    var file = File.ReadAllLines(@"C:\ProgramData\PRIDANEX GmbH\MFUTargetPositions.txt");

                    double mfuNenn_X = Convert.ToDouble(file[0]);
                    double mfuNenn_Y = Convert.ToDouble(file[1]);
                    double mfuNenn_Phi = Convert.ToDouble(file[2]);
                    double mfuNenn_mm_X = Convert.ToDouble(file[3]);
                    double mfuNenn_mm_Y = Convert.ToDouble(file[4]);

                    //sheet for writing down the values
                    this._excelWorksheet = this._excelWorkbook.Sheets[position + 5];
                    // Interop sheet indexes start at 1: position 0 writes to sheet 5 and position
                    // 11 to sheet 16. Columns 1 to 12 of row _excelRow take the result and the
                    // five target values.
                    this._excelWorksheet.Cells[this._excelRow, 1] = winkel;
                    this._excelWorksheet.Cells[this._excelRow, 2] = deltaX;
                    this._excelWorksheet.Cells[this._excelRow, 3] = deltaY;
                    this._excelWorksheet.Cells[this._excelRow, 4] = srNr;
                    this._excelWorksheet.Cells[this._excelRow, 5] = user;
                    this._excelWorksheet.Cells[this._excelRow, 6] = position;
                    this._excelWorksheet.Cells[this._excelRow, 7] = icState;

                    this._excelWorksheet.Cells[this._excelRow, 8] = mfuNenn_X;
                    this._excelWorksheet.Cells[this._excelRow, 9] = mfuNenn_Y;
                    this._excelWorksheet.Cells[this._excelRow, 10] = mfuNenn_Phi;
                    this._excelWorksheet.Cells[this._excelRow, 11] = mfuNenn_mm_X;
                    this._excelWorksheet.Cells[this._excelRow, 12] = mfuNenn_mm_Y;

                    // Cell A2 of sheet 17 always holds the position of the latest write.
                    this._excelWorksheet = this._excelWorkbook.Sheets[17];
                    this._excelWorksheet.Cells[2, 1] = position;

                    this._excelApplication.Visible = false;
                    this._excelApplication.UserControl = false;

                    // The row advances only after a successful save. Consecutive runs after one
                    // Start therefore land on consecutive rows, and a failed write leaves its row
                    // to be reused.
                    this._excelWorkbook.Save();
                    this._excelWorkbook.Close(Missing.Value, Missing.Value, Missing.Value);
                    this._excelRow++;
                    this._excelApplication.Quit();
                }
                catch (Exception exp)
                {
                    // On failure the workbook is closed without saving and Excel is told to quit;
                    // the row is not advanced.
                    _logger.Error(exp.Message, exp);
                    this.CloseExcel();
                    MessageBox.Show("Kann Excell Datei nicht Öffnen");
                }
            }
            finally
            {
                // This pause precedes the COM release, and the release runs on both success and
                // failure. Objects that are no COM objects have nothing to release.
                Thread.Sleep(1000);
                if (this._excelApplication != null && Marshal.IsComObject(this._excelApplication))
                {
                    Marshal.FinalReleaseComObject(this._excelApplication);
                }

                // Fields are cleared after release, so a later CloseExcel finds null and skips
                // them.
                this._excelApplication = null;
                if (this._excelWorkbook != null && Marshal.IsComObject(this._excelWorkbook))
                {
                    Marshal.FinalReleaseComObject(this._excelWorkbook);
                }

                this._excelWorkbook = null;
                if (this._excelWorksheet != null && Marshal.IsComObject(this._excelWorksheet))
                {
                    Marshal.FinalReleaseComObject(this._excelWorksheet);
                }

                this._excelWorksheet = null;
            }
        }

        /// <summary>
        ///     Closes the workbook without saving and quits Ms.Excel.
        /// </summary>
        private void CloseExcel()
        {
            try
            {
                // Each step has its own try, so Quit still runs when closing the workbook fails.
                // Close(false) discards unsaved changes.
                if (this._excelWorkbook != null)
                {
                    this._excelWorkbook.Close(false, Missing.Value, Missing.Value);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }

            try
            {
                if (this._excelApplication != null)
                {
                    this._excelApplication.Quit();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        ///     Kills Ms.Excel process in memory.
        /// </summary>
        /// <param name="theApp">Excel Application</param>
        private void KillExcel(Application theApp)
        {
            // Looks up the process that owns Excel's main window by its handle, then kills it.
            // Errors are shown in a message box rather than thrown.
            var lpdwProcessId = 0;
            var myIntptr = new IntPtr(theApp.Hwnd);
            Process myProcess = null;
            try
            {
                GetWindowThreadProcessId(myIntptr, out lpdwProcessId);
                myProcess = Process.GetProcessById(lpdwProcessId);
                if (myProcess != null)
                {
                    myProcess.Kill();
                    myProcess.Dispose();
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show("KillExcel:" + ee.Message);
            }
        }

        /// <summary>
        ///     Reads voltage value from one channel of daqdevice
        /// </summary>
        /// <param name="number">The channel number of daqdevice </param>
        private double ReadVoltageFromChannel(int number)
        {
            // Only channels 0 to 2 are accepted; any other number is logged and throws
            // ArgumentException.
            if (number < 0 || number > 2)
            {
                _logger.Error("Falsche nummer!");
                throw new ArgumentException("Number is not in the right range between [0..2]. number=" + number);
            }

            // Two device messages per reading: one sets the channel's input range, the next
            // queries its value in volts.
            this._device.SendMessage("AI{" + number + "}:RANGE=BIP5V");
            DaqResponse response1 = this._device.SendMessage("?AI{" + number + "}:VALUE/VOLTS");
            double voltage = response1.ToValue();
            _logger.Info("Channel" + number + ":  " + voltage);
            return voltage;
        }

        /// <summary>
        ///     Reads one sample from each of the three channels and logs it. After the configured
        ///     number of samples the averages are calculated and the result is stored.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopping first means no new tick starts while this one reads the device. The timer
            // is restarted only when the run needs more samples.
            _logger.Info("************Timer Tick **********");
            this._aInTimer.Stop();
            try
            {
                // Re-read from the profile every tick. A value that cannot be parsed goes to the
                // catch and ends the run.
                this._samples = int.Parse(this._initMfu.GetValue("General", "Samples").ToString());
                this._loopCounter++;
                this.Statuslbl.Text = "Start Measuring";

                //Get the Voltage of Channel 0 and save all value to csv File
                var channel0Volts = this.ReadVoltageFromChannel(0);
                // Raw volts are summed for the channel averages.
                this._summeCh0 += channel0Volts;
                // Scaled by GAIN_S; example: 0.2 V × 125 = 25.
                var voltage0 = channel0Volts * GAIN_S;
                this._summe1 += voltage0;
                
                this.XtextBox.Text = voltage0.ToString(CultureInfo.InvariantCulture);

                var channel1Volts = this.ReadVoltageFromChannel(1);
                this._summeCh1 += channel1Volts;
                var voltage1 = channel1Volts*GAIN_S;
                this._summe2 += (voltage1);
                this.YtextBox.Text = voltage1.ToString(CultureInfo.InvariantCulture);

                var channel2Volts = this.ReadVoltageFromChannel(2);
                this._summeCh2 += channel2Volts;
                var voltage2 = channel2Volts * GAIN_S;
                this._summe3 += voltage2;
                this.PhitextBox.Text = voltage2.ToString(CultureInfo.InvariantCulture);

                // The Error column carries the flag as the previous tick left it.
                using (StreamWriter file = File.AppendText(ALL_MEASUREMENT_PATH))
                {
                    this._alpha = 0;
                    this._tx = 0;
                    this._ty = 0;
                    file.WriteLine(this._loopCounter + ";" + channel0Volts + ";" + channel1Volts + ";" + channel2Volts + ";" + voltage0 + ";" + voltage1 + ";"
                                   + voltage2 + ";" + this._alpha + ";" + this._tx + ";" + this._ty + ";" + this._erroMeasurement + ";");
                    file.Close();
                }

                // Example: with Samples = 10, ticks 1 to 9 restart the timer and tick 10 finishes
                // the run. With Samples ≤ 0 the first tick already finishes, because the counter
                // is 1.
                if (this._loopCounter >= this._samples && this._loopCounter > 0)
                {
                    this.Statuslbl.Text = "Stop Measuring";
                    // Released before averaging; the next OnStartButton recreates it.
                    DaqDeviceManager.ReleaseDevice(this._device);
                    this._device = null;
                    using (StreamWriter file = File.AppendText(ALL_MEASUREMENT_PATH))
                    {
                        // The counter is at least 1 here, so none of these divisions is by zero.
                        this._averSens1 = this._summe1 / this._loopCounter;
                        this._averSens2 = this._summe2 / this._loopCounter;
                        this._averSens3 = this._summe3 / this._loopCounter;
                        this._averCh0 = this._summeCh0 / this._loopCounter;
                        this._averCh1 = this._summeCh1 / this._loopCounter;
                        this._averCh2 = this._summeCh2 / this._loopCounter;
                        // Receives the gain-scaled averages and leaves its results in _xtrot,
                        // _ytrot and _phiDeg.
                        this.CalcXy2(this._averSens1, this._averSens2, this._averSens3);
                        this._ty = this._ytrot;
                        this._tx = this._xtrot;
                        // Serial, user and position are read from the form again at the end of the
                        // run, so edits made during the run appear in the result rows.
                        this._serialNr = this.SNrTextBox.Text;
                        this._user = this.userBox.Text;
                        this._selectPos = this.cbPosition.SelectedIndex;
                        file.WriteLine(
                            "Average;" + this._averCh0 + ";" + this._averCh1 + ";" + this._averCh2 + ";" + this._averSens1 + ";" + this._averSens2
                            + ";" + this._averSens3 + ";" + this._phiDeg + ";" + this._xtrot + ";"
                            + this._ytrot + ";" + this._erroMeasurement + ";" + this._user + ";" + this._selectPos + ";" + this._serialNr + ";" 
                            + this.GetIcState() + ";");
                        file.Close();
                        file.Dispose();

                        // The text boxes switch from the last sample to the run averages.
                        this.XtextBox.Text = this._averSens1.ToString(CultureInfo.InvariantCulture);
                        this.YtextBox.Text = this._averSens2.ToString(CultureInfo.InvariantCulture);
                        this.PhitextBox.Text = this._averSens3.ToString(CultureInfo.InvariantCulture);
                    }

                    // Short result row: angle, tx, ty, serial, user, position and chip state.
                    using (StreamWriter file = File.AppendText(ONLY_AVERAGE_PATH))
                    {
                        file.WriteLine(this._phiDeg + ";" + this._tx + ";" + this._ty 
                                       + ";" + this._serialNr + ";" + this._user + ";" + this._selectPos + ";" + this.GetIcState());
                        file.Close();
                    }

                    this.WriteToMfuExcell(this._phiDeg, this._tx, this._ty, this._serialNr, this._user, this._selectPos, GetIcState());

                    // Sums and counter are cleared after a completed run or a failed tick, so the
                    // next run averages fresh samples only.
                    this.Statuslbl.Text = "";
                    this.ResetRun();
                }
                else
                {
                    this._aInTimer.Start();
                }

                // Cleared after every tick that completes without an exception.
                this._erroMeasurement = false;
            }
            catch (Exception)
            {
                // Any failure while reading, writing or calculating ends the run. The timer stays
                // stopped from the top of the tick, and the partial sums are discarded. The device
                // stays open when the failure happens before its release.
                this.Statuslbl.Text = "Error measurement ";
                this._erroMeasurement = true;
                this.ResetRun();
            }
        }

        /// <summary>
        /// Clears only the sums and the counter; the averages, _excelRow and the device are left as
        /// they are.
        /// </summary>
        private void ResetRun()
        {
            this._summe1 = 0;
            this._summe2 = 0;
            this._summe3 = 0;
            this._summeCh0 = 0;
            this._summeCh1 = 0;
            this._summeCh2 = 0;
            this._loopCounter = 0;
        }

        private void OpenFileB_Click(object sender, EventArgs e)
        {
            // Opens the per-sample CSV with the program the shell associates with it.
            Process.Start(ALL_MEASUREMENT_PATH);
            this.Statuslbl.Text = "Open File";
        }

        private void MFU_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Same stop-and-release order as CancelButtonClick, without ResetRun or the end event.
            if (this._aInTimer != null)
            {
                this._aInTimer.Stop();
            }

            try
            {
                if (this._device != null)
                {
                    DaqDeviceManager.ReleaseDevice(this._device);
                    this._device = null;
                }
            }
            catch (Exception)
            {
                this.Statuslbl.Text = "Error Release Device ";
            }
        }

        private void StratOnlyMFU_Click(object sender, EventArgs e)
        {
            // Unlike Start, this path skips the form checks, does not raise StartDurationNumber
            // and calls OnStartButton directly. The header lines differ only in spacing.
            this._onlyMeasurement = true;
            try
            {
                if (!File.Exists(ALL_MEASUREMENT_PATH))
                {
                    using (StreamWriter sw = File.CreateText(ALL_MEASUREMENT_PATH))
                    {
                        sw.WriteLine(
                            "Index;VoltageCH0 ;VoltageCH1;VoltageCH2;Sensor1; Sensor2; Sensor3; Phi; Tx; Ty;Error;UserM ;Position;SrNr ; ICState");
                        sw.Close();
                    }
                }

                if (!File.Exists(ONLY_AVERAGE_PATH))
                {
                    using (StreamWriter sw = File.CreateText(ONLY_AVERAGE_PATH))
                    {
                        sw.WriteLine(" Winkel;Tx; Ty; SrNr;UserM;Position;ICState;");
                        sw.Close();
                    }
                }
            }
            catch (Exception)
            {
                this.Statuslbl.Text = "Can not Creat CSV File!!";
                _logger.Error("Can not Creat CSV File");
            }

            this.OnStartButton();
        }

        private void CheckForTabAfterKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Tab)
            {
                return;
            }

            // Moves focus by hand among the form's direct controls that have TabStop set, using
            // the nearest higher or lower TabIndex.
            var control = sender as Control;

            if (control == null)
            {
                return;
            }

            var prev = control;
            var next = control;
            var first = control;
            var last = control;

            var current = control.TabIndex;
            var nextTabIndex = int.MaxValue;
            var prevTabIndex = -1;
            var firstTabIndex = int.MaxValue;
            var lastTabIndex = -1;

            if (current > -1)
            {
                foreach (Control ctrl in this.Controls)
                {
                    if (!ctrl.TabStop)
                    {
                        continue;
                    }

                    // Strict comparisons mean that among equal TabIndex values the first one in
                    // Controls order wins. Controls sharing the current index are never chosen as
                    // next or previous.
                    if (ctrl.TabIndex < firstTabIndex)
                    {
                        firstTabIndex = ctrl.TabIndex;
                        first = ctrl;
                    }

                    if (ctrl.TabIndex > lastTabIndex)
                    {
                        lastTabIndex = ctrl.TabIndex;
                        last = ctrl;
                    }

                    if (ctrl.TabIndex < nextTabIndex
                        && ctrl.TabIndex > current)
                    {
                        nextTabIndex = ctrl.TabIndex;
                        next = ctrl;
                    }

                    if (ctrl.TabIndex > prevTabIndex
                        && ctrl.TabIndex < current)
                    {
                        prevTabIndex = ctrl.TabIndex;
                        prev = ctrl;
                    }
                }

                // Example: tab stops with indexes 0, 2 and 5. Tab from 5 finds no higher index, so
                // next is still the sender and focus wraps to 0. Shift+Tab from 0 wraps to 5.
                if (e.Shift)
                {
                    control = prev;
                    if (control == sender)
                    {
                        control = last;
                    }
                }
                else
                {
                    control = next;
                    if (control == sender)
                    {
                        control = first;
                    }
                }
            }

            // When no other tab stop is found, focus stays on the sender.
            control.Focus();
        }

        /// <summary>
        ///     handler for Dipose event
        /// </summary>
        /// <param name="disposing">flag to dispose the MFU instance if true</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the designer container, which holds timer1.
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(MFU));
            this.cancelButton = new Button();
            this.SNrTextBox = new TextBox();
            this.actualNoDurationTextBox = new TextBox();
            this.setDurationNoLabel = new Label();
            this.actualNoDurationLabel = new Label();
            this.startButton = new Button();
            this.Positionlbl = new Label();
            this.lblSamples = new Label();
            this.XtextBox = new TextBox();
            this.YtextBox = new TextBox();
            this.PhitextBox = new TextBox();
            this.lblX = new Label();
            this.lblY = new Label();
            this.lblPhi = new Label();
            this.SamplestextBox = new TextBox();
            this.OpenFileB = new Button();
            this.statusLabel = new Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.userBox = new TextBox();
            this.label1 = new Label();
            this.PositionTxtBox = new TextBox();
            this.Statuslbl = new Label();
            this.StratOnlyMFU = new Button();
            this.cbPosition = new ComboBox();
            this.SuspendLayout();

            // 
            // cancelButton
            // 
            this.cancelButton.BackColor = Color.Tomato;
            this.cancelButton.Font = new Font("Arial monospaced for SAP", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cancelButton.Location = new Point(258, 333);
            this.cancelButton.Margin = new Padding(4, 4, 4, 4);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(160, 65);
            this.cancelButton.TabIndex = 0;
            this.cancelButton.Text = "Stop MFU";
            this.cancelButton.UseVisualStyleBackColor = false;
            this.cancelButton.Click += this.CancelButtonClick;
            this.cancelButton.KeyUp += this.CheckForTabAfterKeyUp;

            // 
            // SNrTextBox
            // 
            this.SNrTextBox.Font = new Font("Arial monospaced for SAP", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.SNrTextBox.Location = new Point(16, 37);
            this.SNrTextBox.Margin = new Padding(4, 4, 4, 4);
            this.SNrTextBox.Multiline = true;
            this.SNrTextBox.Name = "SNrTextBox";
            this.SNrTextBox.Size = new Size(79, 33);
            this.SNrTextBox.TabIndex = 1;
            this.SNrTextBox.TabStop = false;
            this.SNrTextBox.KeyUp += this.CheckForTabAfterKeyUp;

            // 
            // actualNoDurationTextBox
            // 
            this.actualNoDurationTextBox.BackColor = Color.White;
            this.actualNoDurationTextBox.Font = new Font("Arial monospaced for SAP", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.actualNoDurationTextBox.Location = new Point(282, 141);
            this.actualNoDurationTextBox.Margin = new Padding(4, 4, 4, 4);
            this.actualNoDurationTextBox.Multiline = true;
            this.actualNoDurationTextBox.Name = "actualNoDurationTextBox";
            this.actualNoDurationTextBox.Size = new Size(145, 35);
            this.actualNoDurationTextBox.TabIndex = 40;
            this.actualNoDurationTextBox.TextAlign = HorizontalAlignment.Right;
            this.actualNoDurationTextBox.KeyUp += this.CheckForTabAfterKeyUp;

            // 
            // setDurationNoLabel
            // 
            this.setDurationNoLabel.AutoSize = true;
            this.setDurationNoLabel.Font = new Font("Arial monospaced for SAP", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.setDurationNoLabel.Location = new Point(28, 10);
            this.setDurationNoLabel.Margin = new Padding(4, 0, 4, 0);
            this.setDurationNoLabel.Name = "setDurationNoLabel";
            this.setDurationNoLabel.Size = new Size(39, 20);
            this.setDurationNoLabel.TabIndex = 3;
            this.setDurationNoLabel.Text = "SN:";

            // 
            // actualNoDurationLabel
            // 
            this.actualNoDurationLabel.AutoSize = true;
            this.actualNoDurationLabel.Font = new Font("Arial monospaced for SAP", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.actualNoDurationLabel.Location = new Point(278, 117);
            this.actualNoDurationLabel.Margin = new Padding(4, 0, 4, 0);
            this.actualNoDurationLabel.Name = "actualNoDurationLabel";
            this.actualNoDurationLabel.Size = new Size(149, 20);
            this.actualNoDurationLabel.TabIndex = 4;
            this.actualNoDurationLabel.Text = "Cycle counter:";

            // 
            // startButton
            // 
            this.startButton.BackColor = Color.LimeGreen;
            this.startButton.Font = new Font("Arial monospaced for SAP", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.startButton.Location = new Point(499, 331);
            this.startButton.Margin = new Padding(4, 4, 4, 4);
            this.startButton.Name = "startButton";
            this.startButton.Size = new Size(160, 65);
            this.startButton.TabIndex = 5;
            this.startButton.Text = "Start MFU";
            this.startButton.UseVisualStyleBackColor = false;
            this.startButton.Click += this.StartButtonClick;
            this.startButton.KeyUp += this.CheckForTabAfterKeyUp;

            // 
            // Positionlbl
            // 
            this.Positionlbl.AutoSize = true;
            this.Positionlbl.Font = new Font("Arial monospaced for SAP", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.Positionlbl.Location = new Point(363, 7);
            this.Positionlbl.Name = "Positionlbl";
            this.Positionlbl.Size = new Size(99, 20);
            this.Positionlbl.TabIndex = 9;
            this.Positionlbl.Text = "Position:";

            // 
            // lblSamples
            // 
            this.lblSamples.AutoSize = true;
            this.lblSamples.Font = new Font("Arial monospaced for SAP", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblSamples.Location = new Point(28, 117);
            this.lblSamples.Name = "lblSamples";
            this.lblSamples.Size = new Size(79, 20);
            this.lblSamples.TabIndex = 42;
            this.lblSamples.Text = "Cycles:";

            // 
            // XtextBox
            // 
            this.XtextBox.Font = new Font("Arial monospaced for SAP", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.XtextBox.Location = new Point(16, 255);
            this.XtextBox.Multiline = true;
            this.XtextBox.Name = "XtextBox";
            this.XtextBox.Size = new Size(180, 40);
            this.XtextBox.TabIndex = 13;
            this.XtextBox.KeyUp += this.CheckForTabAfterKeyUp;

            // 
            // YtextBox
            // 
            this.YtextBox.Font = new Font("Arial monospaced for SAP", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.YtextBox.Location = new Point(248, 255);
            this.YtextBox.Multiline = true;
            this.YtextBox.Name = "YtextBox";
            this.YtextBox.Size = new Size(180, 40);
            this.YtextBox.TabIndex = 14;
            this.YtextBox.KeyUp += this.CheckForTabAfterKeyUp;

            // 
            // PhitextBox
            // 
            this.PhitextBox.Font = new Font("Arial monospaced for SAP", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.PhitextBox.Location = new Point(479, 255);
            this.PhitextBox.Multiline = true;
            this.PhitextBox.Name = "PhitextBox";
            this.PhitextBox.Size = new Size(180, 40);
            this.PhitextBox.TabIndex = 15;
            this.PhitextBox.KeyUp += this.CheckForTabAfterKeyUp;

            // 
            // lblX
            // 
            this.lblX.AutoSize = true;
            this.lblX.Font = new Font("Arial monospaced for SAP", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblX.Location = new Point(45, 223);
            this.lblX.Name = "lblX";
            this.lblX.Size = new Size(89, 20);
            this.lblX.TabIndex = 16;
            this.lblX.Text = "Channel1";

            // 
            // lblY
            // 
            this.lblY.AutoSize = true;
            this.lblY.Font = new Font("Arial monospaced for SAP", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblY.Location = new Point(279, 223);
            this.lblY.Name = "lblY";
            this.lblY.Size = new Size(89, 20);
            this.lblY.TabIndex = 17;
            this.lblY.Text = "Channel2";

            // 
            // lblPhi
            // 
            this.lblPhi.AutoSize = true;
            this.lblPhi.Font = new Font("Arial monospaced for SAP", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblPhi.Location = new Point(535, 223);
            this.lblPhi.Name = "lblPhi";
            this.lblPhi.Size = new Size(89, 20);
            this.lblPhi.TabIndex = 18;
            this.lblPhi.Text = "Channel3";

            // 
            // SamplestextBox
            // 
            this.SamplestextBox.BackColor = Color.White;
            this.SamplestextBox.Font = new Font("Arial monospaced for SAP", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.SamplestextBox.Location = new Point(16, 141);
            this.SamplestextBox.Multiline = true;
            this.SamplestextBox.Name = "SamplestextBox";
            this.SamplestextBox.Size = new Size(118, 35);
            this.SamplestextBox.TabIndex = 4;
            this.SamplestextBox.KeyUp += this.CheckForTabAfterKeyUp;
            this.SamplestextBox.Leave += this.SetDurationNoTextBoxLeave;

            // 
            // OpenFileB
            // 
            this.OpenFileB.BackColor = SystemColors.Info;
            this.OpenFileB.Font = new Font("Arial monospaced for SAP", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.OpenFileB.Location = new Point(16, 333);
            this.OpenFileB.Name = "OpenFileB";
            this.OpenFileB.Size = new Size(155, 60);
            this.OpenFileB.TabIndex = 20;
            this.OpenFileB.Text = "Open File";
            this.OpenFileB.UseVisualStyleBackColor = false;
            this.OpenFileB.Click += this.OpenFileB_Click;
            this.OpenFileB.KeyUp += this.CheckForTabAfterKeyUp;

            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new Point(200, 10);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(0, 17);
            this.statusLabel.TabIndex = 24;

            // 
            // timer1
            // 
            this.timer1.Tick += this.timer1_Tick;

            // 
            // userBox
            // 
            this.userBox.Font = new Font("Arial monospaced for SAP", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.userBox.Location = new Point(175, 37);
            this.userBox.Multiline = true;
            this.userBox.Name = "userBox";
            this.userBox.Size = new Size(138, 33);
            this.userBox.TabIndex = 2;
            this.userBox.KeyUp += this.CheckForTabAfterKeyUp;

            this.label1.AutoSize = true;
            this.label1.Font = new Font("Arial monospaced for SAP", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label1.Location = new Point(206, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(59, 20);
            this.label1.TabIndex = 39;
            this.label1.Text = "User:";

            // 
            // PositionTxtBox
            // 
            this.PositionTxtBox.Font = new Font("Arial monospaced for SAP", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.PositionTxtBox.Location = new Point(616, 12);
            this.PositionTxtBox.Multiline = true;
            this.PositionTxtBox.Name = "PositionTxtBox";
            this.PositionTxtBox.Size = new Size(95, 31);
            this.PositionTxtBox.TabIndex = 3;
            this.PositionTxtBox.TabStop = false;
            this.PositionTxtBox.Visible = false;

            // 
            // Statuslbl
            // 
            this.Statuslbl.AutoSize = true;
            this.Statuslbl.Font = new Font("Arial monospaced for SAP", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.Statuslbl.Location = new Point(590, 96);
            this.Statuslbl.Name = "Statuslbl";
            this.Statuslbl.Size = new Size(69, 20);
            this.Statuslbl.TabIndex = 41;
            this.Statuslbl.Text = "Status";

            // 
            // StratOnlyMFU
            // 
            this.StratOnlyMFU.BackColor = Color.GhostWhite;
            this.StratOnlyMFU.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.StratOnlyMFU.Location = new Point(248, 437);
            this.StratOnlyMFU.Name = "StratOnlyMFU";
            this.StratOnlyMFU.Size = new Size(180, 48);
            this.StratOnlyMFU.TabIndex = 43;
            this.StratOnlyMFU.Text = "Start Only Measurement";
            this.StratOnlyMFU.UseVisualStyleBackColor = false;
            this.StratOnlyMFU.Click += this.StratOnlyMFU_Click;
            this.StratOnlyMFU.KeyUp += this.CheckForTabAfterKeyUp;

            // 
            // cbPosition
            // 
            this.cbPosition.Font = new Font("Arial monospaced for SAP", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cbPosition.FormattingEnabled = true;
            this.cbPosition.Items.AddRange(
                new object[]
                {
                    "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11"
                });
            this.cbPosition.Location = new Point(362, 39);
            this.cbPosition.Name = "cbPosition";
            this.cbPosition.Size = new Size(100, 31);
            this.cbPosition.TabIndex = 44;
            this.cbPosition.SelectedIndexChanged += this.cbPosition_SelectedIndexChanged;
            this.cbPosition.KeyUp += this.CheckForTabAfterKeyUp;

            // 
            // MFU
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.PowderBlue;
            this.ClientSize = new Size(723, 497);
            this.Controls.Add(this.cbPosition);
            this.Controls.Add(this.StratOnlyMFU);
            this.Controls.Add(this.Statuslbl);
            this.Controls.Add(this.PositionTxtBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.userBox);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.OpenFileB);
            this.Controls.Add(this.SamplestextBox);
            this.Controls.Add(this.lblPhi);
            this.Controls.Add(this.lblY);
            this.Controls.Add(this.lblX);
            this.Controls.Add(this.PhitextBox);
            this.Controls.Add(this.YtextBox);
            this.Controls.Add(this.XtextBox);
            this.Controls.Add(this.lblSamples);
            this.Controls.Add(this.Positionlbl);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.actualNoDurationLabel);
            this.Controls.Add(this.setDurationNoLabel);
            this.Controls.Add(this.actualNoDurationTextBox);
            this.Controls.Add(this.SNrTextBox);
            this.Controls.Add(this.cancelButton);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(4, 4, 4, 4);
            this.Name = "MFU";
            this.Text = "Measurement MFU";
            this.FormClosing += this.MFU_FormClosing;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
