using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using HR600DemoAppUEye.Processing;
using IxdeTor.Communication.Wcf;
using IxdeTor.Services;
using LannoLix.Constants;
using LanreRia.Wcf.Interfaces;
using OpenCvSharp;
using Pridanex.HR600.BusinessLayer;
using Xunit;

namespace IxdeTor.Tests
{
    /// <summary>
    /// The viewer against its real server side: the HR600 program's business layer, started in
    /// simulation as its main window starts it, hosts IServerCallbacks (015 CommunicationBase) at
    /// this project's App.config address tcp_blserver_address (127.0.0.1).
    /// </summary>
    public class ViewerHostTests
    {
        private static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// The program reads its files under %ProgramData% (Mono: /usr/share); they ship beside it
        /// in ProgramData and are copied there, as the README's start does. Mono's WinForms
        /// initialises GTK+ 2 unless the desktop is KDE, which aborts once OpenCV's GTK+ 3 is loaded.
        /// </summary>
        private static HR600BusinessLayer StartProgram()
        {
            Environment.SetEnvironmentVariable("DESKTOP_SESSION", "KDE");
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProgramData");
            string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                string target = programData + file.Substring(shipped.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            Directory.CreateDirectory(Path.Combine(programData, "PRIDANEX GmbH", "HRControl", "CalibrationData"));

            // MainForm.OnLoad's calls, simulated.
            var program = new HR600BusinessLayer();
            Assert.Equal(0, program.InitControl(true));
            program.InitModBus("21052005", 1, true);
            Assert.Equal(0, program.InitProcessing("de"));
            program.Connect();
            return program;
        }

        /// <summary>
        /// The viewer's attach (ServerComService.AttacheToImageServer): Mono cannot compile its
        /// CreateChannel (it names the WPF MainViewModel) and has no ReliableSession, so the channel
        /// is built with its binding, bound to the callbacks and handed to the service.
        /// </summary>
        private static void Attach(ServerComService viewer, ViewerCallbacks callbacks, string address)
        {
            int maxsize = LannoLix.Settings.SettingsManager.Instance.ApplicationSettings.WcfBufferSize;
            var bind = new NetTcpBinding
            {
                ReaderQuotas = { MaxStringContentLength = maxsize, MaxDepth = maxsize, MaxArrayLength = maxsize, MaxBytesPerRead = maxsize, MaxNameTableCharCount = maxsize },
                OpenTimeout = TimeSpan.FromSeconds(30),
                SendTimeout = TimeSpan.FromSeconds(30),
                MaxBufferSize = maxsize,
                MaxReceivedMessageSize = maxsize,
                MaxBufferPoolSize = maxsize
            };
            var factory = new DuplexChannelFactory<IServerCallbacks>(callbacks, bind, new EndpointAddress(address));
            typeof(ServerComService).GetField("_channelfactory", Private).SetValue(viewer, factory);
            typeof(ServerComService).GetField("_server", Private).SetValue(viewer, factory.CreateChannel());
            Assert.True(viewer.SendActivateCallbackRequest());
        }

        private static object Next(BlockingCollection<object> received)
        {
            object next;
            Assert.True(received.TryTake(out next, 10000), "nothing more reached the viewer");
            return next;
        }

        [Fact]
        public void ViewerAttachesToTheProgramSwitchesToTheRpcCameraReceivesItsImageAndDetaches()
        {
            // libgdiplus binds its libjpeg (6.2) functions at their first call; after the program has
            // loaded OpenCvSharpExtern, which exports another libjpeg's, they would bind to those and
            // the host's JPEG encoding would fail. So the first JPEG is encoded before the start.
            using (var first = new Bitmap(8, 8))
            {
                first.Save(new MemoryStream(), ImageFormat.Jpeg);
            }
            var program = StartProgram();
            var viewer = new ServerComService();
            var received = new BlockingCollection<object>();
            var callbacks = new ViewerCallbacks();
            callbacks.NewCamEvent += (s, e) => received.Add(e.Cam);
            callbacks.NewImgEvent += (s, e) => received.Add(e.Buffer);
            try
            {
                // The host opens; no IxdeTor folder with the viewer lies beside the program here.
                Assert.False(program.OpenLiveViewer(IntPtr.Zero));
                Attach(viewer, callbacks, System.Configuration.ConfigurationManager.AppSettings["tcp_blserver_address"]);
                viewer.ActivateCamByIndex(AppConstants.Cameras.RpcCam);

                // After the switch to Rpc, the Engine's next display image goes to the viewer.
                while (Next(received) as int? != (int)AppConstants.Cameras.RpcCam)
                {
                }
                var manager = typeof(Engine).Assembly.GetType("HR600DemoAppUEye.Processing.InspectionManager").GetProperty("Instance").GetValue(null);
                var image = new IplImage(640, 512, BitDepth.U8, 3);
                image.Set(CvScalar.ScalarAll(128));
                manager.GetType().GetProperty("IplImageToDisplay").SetValue(manager, image);

                // Its JPEG, fitted to the Rpc size once the switch has set it (the calls are one-way).
                int height = 0;
                while (height != 2760)
                {
                    var sent = Next(received) as byte[];
                    if (sent != null)
                    {
                        using (var jpeg = new Bitmap(new MemoryStream(sent)))
                        {
                            height = jpeg.Height;
                        }
                    }
                }

                Assert.True(viewer.SendCloseSessionRequest());
                viewer.DetacheFromImageServer();
                Assert.Equal(CommunicationState.Closed, ((ICommunicationObject)typeof(ServerComService).GetField("_channelfactory", Private).GetValue(viewer)).State);
            }
            finally
            {
                viewer.DetacheFromImageServer();
                program.Dispose();
                program.DispatchHRDevice();
                ((IDisposable)Engine.Instance._device).Dispose();
            }
        }
    }
}
