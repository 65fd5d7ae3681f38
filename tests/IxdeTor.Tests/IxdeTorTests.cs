/*
 * Tests the viewer's ServerComService and ViewerCallbacks against an in-process WCF duplex service
 * on a loopback net.tcp port, and also covers the string resolver, the about-box view model and
 * the view-model resolver. ImageServer is one shared service instance that records each incoming
 * call's name in a blocking queue, so tests check the order of requests with Next. It sends calls
 * back to the viewer through the callback channel it captures on ActivateCallbacks. Attached must
 * run first in each channel test: it puts a hand-built channel into the service's private fields
 * and performs that activation handshake.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using IxdeTor.Communication;
using IxdeTor.Communication.Wcf;
using IxdeTor.Services;
using IxdeTor.ViewModels.AboutDlg;
using LannoLix.Assembly.Info;
using LannoLix.Constants;
using LannoLix.Services;
using LanreRia.Wcf.Interfaces;
using Xunit;

namespace IxdeTor.Tests
{
    /// <summary>
    /// The image server's side of the viewer channel, as the HR600 program hosts it: one shared
    /// instance on net.tcp. It records each request and answers a camera switch with the camera
    /// and one image.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class ImageServer : IServerCallbacks, IDisposable
    {
        /// <summary>
        /// Service operations fill this on WCF threads and Next drains it on the test thread, so
        /// the test can wait for one-way calls that arrive after the client call has returned.
        /// </summary>
        public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();
        /// <summary>
        /// 200,000 bytes cycling 0 to 255, larger than WCF's default 65,536-byte message limit, so
        /// the transfer also exercises the viewer binding's raised receive limits.
        /// </summary>
        public readonly byte[] Image = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();
        public readonly string Address;
        private readonly ServiceHost _host;
        /// <summary>
        /// Set only by ActivateCallbacks, so LiveRpc and CloseViewer require that the viewer
        /// activated callbacks first.
        /// </summary>
        private IViewerCallbacks _callback;

        public ImageServer()
        {
            // Port 0 lets the OS pick a free loopback port; the listener is stopped right away so
            // the service host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Address = string.Format("net.tcp://127.0.0.1:{0}/HrBlServer", port);
            // Handing over this instance makes it the singleton that InstanceContextMode.Single
            // needs; ConcurrencyMode.Single serialises calls, so Requests sees them in arrival
            // order.
            _host = new ServiceHost(this, new Uri(Address));
            // 10485760 bytes is 10 MiB, for both received messages and buffers.
            _host.AddServiceEndpoint(typeof(IServerCallbacks), new NetTcpBinding { MaxReceivedMessageSize = 10485760, MaxBufferSize = 10485760 }, Address);
            _host.Open();
        }

        /// <summary>
        /// Waits up to 5 seconds for the oldest recorded request, failing with a message if none
        /// comes; each call consumes one entry, so successive calls check order.
        /// </summary>
        public string Next()
        {
            string request;
            Assert.True(Requests.TryTake(out request, 5000), "no request reached the server");
            return request;
        }

        public void ActivateCallbacks()
        {
            // OperationContext.Current is only set during a service call, so the duplex channel of
            // the calling viewer must be captured here.
            _callback = OperationContext.Current.GetCallbackChannel<IViewerCallbacks>();
            Requests.Add("ActivateCallbacks");
        }

        public void CloseSession() { Requests.Add("CloseSession"); }
        public void LiveTop() { Requests.Add("LiveTop"); }
        public void LiveBot() { Requests.Add("LiveBot"); }

        /// <summary>
        /// Answers a camera switch in a fixed order: first the camera number, then the whole Image.
        /// </summary>
        public void LiveRpc()
        {
            Requests.Add("LiveRpc");
            _callback.SetCurrentCam((int)AppConstants.Cameras.RpcCam);
            _callback.TransferNewImage(Image);
        }

        public void SetRpcAoi(int topLeftX, int topLeftY, int bottomRightX, int bottomRightY)
        {
            Requests.Add(string.Format("SetRpcAoi {0} {1} {2} {3}", topLeftX, topLeftY, bottomRightX, bottomRightY));
        }

        public void ResetRpcAoi() { Requests.Add("ResetRpcAoi"); }

        /// <summary>
        /// The test calls this directly rather than through WCF; it only pushes CloseLiveViewer to
        /// the viewer and records nothing.
        /// </summary>
        public void CloseViewer()
        {
            _callback.CloseLiveViewer();
        }

        public void Dispose()
        {
            // Abort tears the host down at once instead of waiting for sessions to close.
            _host.Abort();
        }
    }

    public class IxdeTorTests
    {
        private static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Mono cannot compile ServerComService.CreateChannel (it names MainViewModel, whose WPF
        /// field types Mono lacks), so the channel is built here with its binding and handed to the
        /// service; every other step runs through the service. The reliable-session timeout is left
        /// out: Mono's NetTcpBinding has no ReliableSession (null).
        /// </summary>
        private static ServerComService Attached(ImageServer server, ViewerCallbacks callbacks)
        {
            string address = server.Address;
            // Every reader quota and buffer limit takes this one setting, so the viewer accepts
            // messages up to that size.
            int maxsize = LannoLix.Settings.SettingsManager.Instance.ApplicationSettings.WcfBufferSize;
            // Two hours of idle time before the session drops; open and send each get 30 seconds.
            var bind = new NetTcpBinding
            {
                ReaderQuotas = { MaxStringContentLength = maxsize, MaxDepth = maxsize, MaxArrayLength = maxsize, MaxBytesPerRead = maxsize, MaxNameTableCharCount = maxsize },
                ReceiveTimeout = new TimeSpan(0, 2, 0, 0),
                OpenTimeout = new TimeSpan(0, 0, 0, 30),
                SendTimeout = new TimeSpan(0, 0, 0, 30),
                TransferMode = TransferMode.Buffered,
                MaxBufferSize = maxsize,
                MaxReceivedMessageSize = maxsize,
                MaxBufferPoolSize = maxsize
            };
            // The callbacks object becomes the client's duplex endpoint, so whatever the server
            // sends back raises its events.
            var factory = new DuplexChannelFactory<IServerCallbacks>(callbacks, bind, new EndpointAddress(address));
            var service = new ServerComService();
            // Both private fields are set so that the service's requests travel over this channel;
            // the first test later reads _channelfactory back to check that it was closed.
            typeof(ServerComService).GetField("_channelfactory", Private).SetValue(service, factory);
            typeof(ServerComService).GetField("_server", Private).SetValue(service, factory.CreateChannel());

            // The handshake that lets the server capture its callback channel, without which no
            // image or close call could reach the viewer.
            Assert.True(service.SendActivateCallbackRequest());
            Assert.Equal("ActivateCallbacks", server.Next());
            return service;
        }

        /// <summary>
        /// Restores the previous UI culture even when the action's assertion throws, so later tests
        /// keep the culture they started with.
        /// </summary>
        private static void InCulture(string culture, Action action)
        {
            var previous = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            try
            {
                action();
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = previous;
            }
        }

        [Fact]
        public void ViewerAttachesSwitchesToTheRpcCameraReceivesItsImageAndDetaches()
        {
            using (var server = new ImageServer())
            {
                // Callbacks run on WCF threads; these collections pass their values to the test
                // thread, which waits on them with a timeout.
                var cams = new BlockingCollection<int>();
                var images = new BlockingCollection<byte[]>();
                var callbacks = new ViewerCallbacks();
                callbacks.NewCamEvent += (s, e) => cams.Add(e.Cam);
                callbacks.NewImgEvent += (s, e) => images.Add(e.Buffer);
                var service = Attached(server, callbacks);

                // The server answers LiveRpc through the callback channel with the camera number
                // and then the image, raising NewCamEvent and NewImgEvent in turn.
                service.ActivateCamByIndex(AppConstants.Cameras.RpcCam);
                Assert.Equal("LiveRpc", server.Next());
                int cam;
                byte[] image;
                Assert.True(cams.TryTake(out cam, 5000));
                Assert.Equal((int)AppConstants.Cameras.RpcCam, cam);
                Assert.True(images.TryTake(out image, 5000));
                // Byte-for-byte equality shows that the 200,000-byte buffer crossed the duplex
                // channel whole.
                Assert.Equal(server.Image, image);

                Assert.True(service.SendCloseSessionRequest());
                Assert.Equal("CloseSession", server.Next());
                service.DetacheFromImageServer();
                // After detaching, the factory stored in the private field must report Closed.
                Assert.Equal(CommunicationState.Closed, ((ICommunicationObject)typeof(ServerComService).GetField("_channelfactory", Private).GetValue(service)).State);
            }
        }

        [Fact]
        public void CameraChoiceSendsTheMatchingLiveRequestAndNoneForTheBvModule()
        {
            using (var server = new ImageServer())
            {
                var service = Attached(server, new ViewerCallbacks());

                service.ActivateCamByIndex(AppConstants.Cameras.TopCam);
                // BvModul sends no request, so only LiveTop and LiveBot are expected; any call for
                // it would appear between them.
                service.ActivateCamByIndex(AppConstants.Cameras.BvModul);
                service.ActivateCamByIndex(AppConstants.Cameras.BotCam);

                Assert.Equal("LiveTop", server.Next());
                Assert.Equal("LiveBot", server.Next());
                service.DetacheFromImageServer();
            }
        }

        [Fact]
        public void RpcAoiIsSetAndResetOnTheServer()
        {
            using (var server = new ImageServer())
            {
                var service = Attached(server, new ViewerCallbacks());

                // Both calls return true, and the server records the four coordinates in call
                // order, e.g. "SetRpcAoi 10 20 300 400".
                Assert.True(service.SetRpcAoi(10, 20, 300, 400));
                Assert.True(service.ResetRpcAoi());

                Assert.Equal("SetRpcAoi 10 20 300 400", server.Next());
                Assert.Equal("ResetRpcAoi", server.Next());
                service.DetacheFromImageServer();
            }
        }

        [Fact]
        public void ServerClosingTheViewerRaisesCloseViewerEvent()
        {
            using (var server = new ImageServer())
            {
                var closed = new ManualResetEventSlim();
                var callbacks = new ViewerCallbacks();
                callbacks.CloseViewerEvent += (s, e) => closed.Set();
                var service = Attached(server, callbacks);

                // The viewer's handler sets the event, which the test then waits on for up to 5
                // seconds.
                server.CloseViewer();

                Assert.True(closed.Wait(5000));
                service.DetacheFromImageServer();
            }
        }

        [Fact]
        public void RequestsFailWithoutAChannel()
        {
            // A service that was never attached has no channel, so each request returns false and
            // detaching does not throw.
            var unattached = new ServerComService();

            Assert.False(unattached.SendActivateCallbackRequest());
            Assert.False(unattached.SendTopCamRequest());
            Assert.False(unattached.SetRpcAoi(1, 2, 3, 4));
            Assert.False(unattached.SendCloseSessionRequest());
            unattached.DetacheFromImageServer();
        }

        [Fact]
        public void TextsFollowTheUiLanguageAndUnknownKeysShowTheirName()
        {
            // The same key gives the German text under de-DE and the English one under en-US; a
            // key with no entry comes back as its own name.
            InCulture("de-DE", () => Assert.Equal("Kamera oben", StringResolverService.Instance.GetString("IDD_CAMERA_TOP")));
            InCulture("en-US", () => Assert.Equal("Top camera", StringResolverService.Instance.GetString("IDD_CAMERA_TOP")));
            Assert.Equal("IDD_UNKNOWN", StringResolverService.Instance.GetString("IDD_UNKNOWN"));
        }

        [Fact]
        public void AboutBoxShowsLabelledAssemblyInfo()
        {
            InCulture("de-DE", () =>
            {
                var about = new AboutViewModel();
                // Labels follow the current UI culture, so the German run expects the view model's
                // own assembly version after "Version: ".
                Assert.Equal("Version: " + typeof(AboutViewModel).Assembly.GetName().Version, about.AssemblyVersion);
                // The viewer's assembly carries no company attribute.
                Assert.Equal("Firma: ", about.AssemblyCompany);
            });
            // The same extractor, applied to the xUnit assembly, gives a non-empty company to
            // compare with.
            Assert.Equal(".NET Foundation", AssemblyInfoExtractor.AssemblyCompany(typeof(Assert).Assembly));
        }

        [Fact]
        public void ViewModelsAreSharedPerTypeAndNullWhenTheyCannotBeCreated()
        {
            // Resolving a type twice returns the same instance; a type the resolver cannot create,
            // here an event-args class, resolves to null rather than throwing.
            var first = ViewModelResolverService.Instance.Resolve(typeof(AboutViewModel));

            Assert.IsType<AboutViewModel>(first);
            Assert.Same(first, ViewModelResolverService.Instance.Resolve(typeof(AboutViewModel)));
            Assert.Null(ViewModelResolverService.Instance.Resolve(typeof(NewImageEventArgs)));
        }
    }
}
