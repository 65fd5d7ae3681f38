namespace AIn
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Pridanex.HR600.BusinessLayer;
    using Pridanex.HR600.BusinessLayer.Enums;
    using Pridanex.HR600.BusinessLayer.Wrapper;

    /// <summary>
    /// Main window of the HR600 program. It creates the business layer, hands it the window
    /// handle, logs the user in, runs the init calls and shows what the GuiEventEngine messages
    /// (WM_USER+100…401) carry. The buttons are the commands GuiCommands names and the business
    /// layer's commands without values; the profile box selects the profile the sequences use, the
    /// position box the EnPositions name that SavePosition and GotoPosition take.
    /// </summary>
    public class MainForm : Form
    {
        private const int WM_USER = 0x0400;

        private readonly HR600BusinessLayer _businessLayer;
        private readonly bool _simulation;
        private readonly string _serialNumber;
        private readonly byte _receiver;
        private readonly string _language;
        private bool _loggedIn;

        private readonly ListBox _messages = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly PictureBox _image = new PictureBox { Dock = DockStyle.Right, Width = 768, SizeMode = PictureBoxSizeMode.Zoom };
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 200 };
        private readonly ComboBox _profiles = new ComboBox { Name = "Profile", Width = 200, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Value", ValueMember = "Key" };
        private readonly ComboBox _positionNames = new ComboBox { Name = "Position", Width = 200, DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(EvdeNo.MotionControl.Enums.EnPositions)) };
        private readonly StatusStrip _status = new StatusStrip();
        private readonly ToolStripStatusLabel _state = new ToolStripStatusLabel();
        private readonly ToolStripStatusLabel _positions = new ToolStripStatusLabel();

        public MainForm(bool simulation, string serialNumber, byte receiver, string language)
        {
            _simulation = simulation;
            _serialNumber = serialNumber;
            _receiver = receiver;
            _language = language;

            Text = "HR600" + (simulation ? " (Simulation)" : string.Empty);
            Size = new Size(1280, 800);
            _status.Items.AddRange(new ToolStripItem[] { _state, _positions });
            Controls.Add(_messages);
            Controls.Add(_image);
            Controls.Add(_buttons);
            Controls.Add(_status);

            _businessLayer = new HR600BusinessLayer();

            // Process buttons
            AddButton("Start", () => _businessLayer.CompletePositioning(1, true));
            AddButton("SingleStep", () => _businessLayer.CompletePositioning(0, false));
            AddButton("Break", () => _businessLayer.Break());
            AddButton("Stop", () => _businessLayer.Stop());
            AddButton("Repeat", () => _businessLayer.Repeat());
            AddButton("DeSoldering", () => _businessLayer.DeSoldering());
            AddButton("TargetImage", () => _businessLayer.TargetImage());
            AddButton("DetectPins", () => _businessLayer.DetectPins());
            AddButton("Positioning", () => _businessLayer.Positioning());
            AddButton("Inspect", () => _businessLayer.Inspect());
            AddButton("Soldering", () => _businessLayer.Soldering());
            AddButton("StartProcessAtDesoldering", () => _businessLayer.StartAtDeSoldering());
            AddButton("StartProcessAtTargetImage", () => _businessLayer.StartAtTargetImage());
            AddButton("StartProcessAtDetectPins", () => _businessLayer.StartAtDetectPins());
            AddButton("StartProcessAtPositioning", () => _businessLayer.StartAtPositioning());
            AddButton("StartProcessAtInspect", () => _businessLayer.StartAtInspect());
            AddButton("StartProcessAtSoldering", () => _businessLayer.StartingAtSoldering());
            AddButton("TeachIn", () => _businessLayer.TeachIn());
            AddButton("LinkToVoidless", () => _businessLayer.LinkToVoidless(true));

            // Axis and device buttons; the moves run while the button is held down.
            AddButton("ReferenceSystem", () => _businessLayer.Reference(0));
            AddButton("Parking", () => _businessLayer.Parking());
            AddButton("SwitchCamera", () => _businessLayer.LiveCam());
            AddButton("TakeOverTargetPosition", () => _businessLayer.TakeOverTargetPosition());
            AddButton("SolderingStart", () => _businessLayer.StartSoldering());
            AddMoveButton("MoveUp", _businessLayer.MoveUpStart, _businessLayer.MoveUpStop);
            AddMoveButton("MoveDown", _businessLayer.MoveDownStart, _businessLayer.MoveDownStop);
            AddMoveButton("MoveLeft", _businessLayer.ManualLeftStart, _businessLayer.ManualLeftStop);
            AddMoveButton("MoveRight", _businessLayer.ManualRightStart, _businessLayer.ManualRightStop);
            AddMoveButton("MoveForeward", _businessLayer.ForewardStart, _businessLayer.ForewardStop);
            AddMoveButton("MoveBackward", _businessLayer.BackwardsStart, _businessLayer.BackwardsStop);
            AddMoveButton("MoveTurnLeft", _businessLayer.TurnLeftStart, _businessLayer.TurnLeftStop);
            AddMoveButton("MoveTurnRight", _businessLayer.TurnRightStart, _businessLayer.TurnRightStop);
            // Teaching: jog there, pick the name, SavePosition; both take the numeric EnPositions value.
            _buttons.Controls.Add(_positionNames);
            AddButton("SavePosition", () => ShowMessage("SavePosition: " + _businessLayer.SavePosition((int)_positionNames.SelectedValue)));
            AddButton("GotoPosition", () => ShowMessage("GotoPosition: " + _businessLayer.GotoPosition((int)_positionNames.SelectedValue)));

            // Calibration, camera and function buttons
            AddButton("CalibrateTop", () => _businessLayer.CalibrateTop());
            AddButton("CalibrateBottom", () => _businessLayer.CalibrateBottom());
            AddButton("CalibrateCamsTogether", () => _businessLayer.CalibrateCamsTogether());
            AddButton("ImageToMotorPositions", () => _businessLayer.ImageToMotorPositions());
            AddButton("DetermineOptimalLighting", () => _businessLayer.DetermineOptimalLighting());
            AddButton("LiveTop", () => _businessLayer.LiveTop());
            AddButton("LiveBottom", () => _businessLayer.LiveBottom());
            AddButton("LiveRpc", () => _businessLayer.LiveRpc());
            AddButton("StopCams", () => _businessLayer.StopCams());
            AddButton("SaveImage", () => _businessLayer.SaveImage());
            AddButton("SaveTargetToProfile", () => _businessLayer.SaveTargetToProfile());
            AddButton("OpenLiveViewer", () => _businessLayer.OpenLiveViewer(Environment.OSVersion.Platform == PlatformID.Win32NT ? Handle : IntPtr.Zero));
            // StartDiagnostics' modes: 4 the Diagnostic form, 9 the MFU form, 7 the motor boards, the others tests.
            foreach (int mode in new[] { 1, 2, 3, 4, 5, 7, 8, 9 }) AddButton("StartDiagnostics" + mode, () => _businessLayer.StartDiagnostics(mode));
            AddButton("StartF1Function", () => _businessLayer.StartF1Function());
            AddButton("StartF2Function", () => _businessLayer.StartF2Function());
            AddButton("StartF3Function", () => _businessLayer.StartF3Function());
            AddButton("StartF4Function", () => _businessLayer.StartF4Function());
            AddButton("StartF5Function", () => _businessLayer.StartF5Function());
            AddButton("StartF6Function", () => _businessLayer.StartF6Function());
            AddButton("StartF7Function", () => _businessLayer.StartF7Function());
            AddButton("StartF8Function", () => _businessLayer.StartF8Function());
            _profiles.SelectionChangeCommitted += (sender, e) => SelectProfile((uint)(long)_profiles.SelectedValue);
            _buttons.Controls.Add(_profiles);
        }

        public HR600BusinessLayer BusinessLayer
        {
            get { return _businessLayer; }
        }

        private void AddButton(string name, Action click)
        {
            var button = new Button { Name = name, Text = name, AutoSize = true };
            button.Click += (sender, e) => click();
            _buttons.Controls.Add(button);
        }

        private void AddMoveButton(string name, Func<int> start, Func<int> stop)
        {
            var button = new Button { Name = name, Text = name, AutoSize = true };
            button.MouseDown += (sender, e) => start();
            button.MouseUp += (sender, e) => stop();
            _buttons.Controls.Add(button);
        }

        /// <summary>
        /// The handle goes to the business layer only where user32 posts the messages; Mono has
        /// no user32, and without a handle the business layer sends nothing.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                _businessLayer.SetMainFrame(Handle);
                _businessLayer.SetParent(Handle);
                _businessLayer.SetImageReceiver(Handle);
            }

            // The process commands refuse a session without a user; InitProcessing reads the
            // user once. The default users (inspector, admin, tree user) are created when missing.
            _businessLayer.InitializeDefaultUser();
            using (var logIn = new LogInForm((name, password) => _businessLayer.GetUserByCredentials(name, password) && _businessLayer.LogInUser()))
            {
                if (logIn.ShowDialog(this) != DialogResult.OK)
                {
                    BeginInvoke(new Action(Close));
                    return;
                }
            }
            _loggedIn = true;
            Text += " - " + _businessLayer.GetCurrentUserName();

            ShowMessage("InitControl: " + _businessLayer.InitControl(_simulation));
            _businessLayer.InitModBus(_serialNumber, _receiver, _simulation);
            ShowMessage("InitProcessing: " + _businessLayer.InitProcessing(_language));
            ShowMessage("Connect: " + _businessLayer.Connect());

            var dataLayer = DataLayerToFramework.Instance;
            _profiles.DataSource = dataLayer.ProfileManager.AllProfiles.Select(profile => new System.Collections.Generic.KeyValuePair<long, string>(dataLayer.GetId(profile), profile.Name)).ToList();
            _profiles.SelectedIndex = -1;
        }

        /// <summary>
        /// As a host does on a profile choice: the profile's placer data and automation go to
        /// ActualizeProfile, then SetProfileId loads the profile by its id.
        /// </summary>
        private void SelectProfile(uint profileId)
        {
            var placer = _businessLayer.GetPositionBySolderId(0, profileId);
            var profile = _businessLayer.GetProfileBasicsById(0, profileId);
            if (placer != null && profile != null)
            {
                ShowMessage("ActualizeProfile: " + _businessLayer.ActualizeProfile(placer.nAutomation == 2, placer.nAutomation == 1, placer.nPlaceMode, placer.nPlacerPosZ,
                    placer.nTargetPosX, placer.nTargetPosY, profile.HasDesolderAutomation(), profile.HasPlaceAutomation(), profile.HasInspectionAutomation(),
                    profile.HasSolderAutomation(), placer.nInvertTargetImageOperator, placer.nInvertComponentImageOperator));
            }
            ShowMessage("SetProfileId: " + _businessLayer.SetProfileId((int)profileId));
        }

        /// <summary>
        /// ExitProcessing ends the Engine in the background; the process ends with it once the
        /// HR600 unit's communication thread is stopped too.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_loggedIn)
            {
                _businessLayer.ExitProcessing();
                _businessLayer.DispatchHRDevice();
            }
            else
            {
                // Without a log-in only the Engine was created (by the business layer); its
                // Voidless device's dispatch threads would keep the process.
                HR600DemoAppUEye.Processing.Engine.Instance.Dispose();
            }
            base.OnFormClosing(e);
        }

        private void ShowMessage(string message)
        {
            _messages.Items.Add(message);
            _messages.TopIndex = _messages.Items.Count - 1;
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg - WM_USER)
            {
                case 100: ShowMessage("Communication error " + m.WParam); break;
                case 120: ShowMessage(_businessLayer.GetLastMessage()); break;
                case 121: ShowMessage("Start/Stop " + m.WParam); break;
                case 122: ShowMessage("Repeat " + m.WParam); break;
                case 123: ShowMessage("Error " + m.WParam + ": " + _businessLayer.GetLastError()); break;
                case 124: ShowMessage("Initialisation " + m.WParam); break;
                case 125: ShowMessage("Controls enabled " + m.WParam); break;
                case 126: ShowMessage("Shut down " + m.WParam); break;
                case 127: ShowMessage(_businessLayer.GetLastShutDownMessage()); break;
                case 160: ShowMessage("View " + m.WParam); break;
                case 161: _positions.Text = "Axis " + m.WParam + ": " + (int)m.LParam; break;
                case 162: ShowButtonState((GuiCommands)(int)m.WParam); break;
                case 221: _image.Image = Image.FromHbitmap(_businessLayer.GetNextBvImage()); break;
                case 222: ShowMessage("Camera " + m.WParam); break;
                case 400: ShowMessage("Motion control initialised"); break;
                case 401: ShowMessage("Z axis warning"); break;
                default:
                    if (m.Msg >= WM_USER + 100 && m.Msg <= WM_USER + 401)
                    {
                        ShowMessage("Message WM_USER+" + (m.Msg - WM_USER) + " " + m.WParam);
                    }
                    break;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Enable…Button/Disable…Button switch the button of that name; every other command is
        /// shown in the status line.
        /// </summary>
        private void ShowButtonState(GuiCommands command)
        {
            string name = command.ToString();
            bool enable = name.StartsWith("Enable");
            if ((enable || name.StartsWith("Disable")) && name.EndsWith("Button"))
            {
                string button = name.Substring(enable ? 6 : 7).Replace("Button", string.Empty);
                foreach (Control control in _buttons.Controls.Find(button, false))
                {
                    control.Enabled = enable;
                }
            }
            _state.Text = name;
        }
    }
}
