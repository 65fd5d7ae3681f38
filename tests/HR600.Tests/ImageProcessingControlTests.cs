using System;
using System.Collections.Generic;
using System.Drawing;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using ImageProcessingControl;
using ImageProcessingControl.Commands;
using ImageProcessingControl.Enums;
using ImageProcessingControl.Events;
using Xunit;
using GeoPoint = ImageProcessingControl.Geometry.Point;
using GeoRectangle = ImageProcessingControl.Geometry.Rectangle;

namespace HR600.Tests
{
    public class ImageProcessingControllerTests
    {
        [Fact]
        public void ControllerInitAndConnectionOnlySetItsFlags()
        {
            var controller = ImageProcessingController.Instance;
            Assert.Same(controller, ImageProcessingController.Instance);

            Assert.True(controller.Init());
            Assert.True(controller.Initialized);
            Assert.True(controller.StartConnection());
            Assert.True(controller.Connected);
            Assert.True(controller.StopConnection());
            Assert.False(controller.Connected);
            Assert.Null(controller.Protocol);
        }
    }

    public class ImageProcessingCommandTests
    {
        [Fact]
        public void ImageAquisitionForwardsLiveImagesAsItself()
        {
            var command = ImageAquisition.Instance;
            Assert.Same(command, ImageAquisition.Instance);
            command.InfoOn = true;
            Assert.Equal(true, command.Parameters[1]);

            var args = new ImageReceivedEventArgs(null);
            object sender = null;
            ImageReceivedEventArgs seen = null;
            EventHandler<ImageReceivedEventArgs> handler = (s, e) => { sender = s; seen = e; };
            command.NewMtImageReached += handler;
            command.ReceivedImage(this, args);
            command.NewMtImageReached -= handler;
            command.InfoOn = false;

            Assert.Same(command, sender);
            Assert.Same(args, seen);
        }

        [Fact]
        public void ParameterCommandsForwardChangesAsThemselves()
        {
            var camera = GetCameraParameter.Instance;
            var threshold = GetThresholdParameter.Instance;
            var senders = new List<object>();
            EventHandler<CameraParameterEventArgs> onCamera = (s, e) => senders.Add(s);
            EventHandler<ThresholdParameterEventArgs> onThreshold = (s, e) => senders.Add(s);
            camera.CameraParameterChanged += onCamera;
            threshold.ThresholdParameterChanged += onThreshold;

            camera.ParameterChanged(this, new CameraParameterEventArgs(null));
            threshold.ParameterChanged(this, new ThresholdParameterEventArgs(null));

            camera.CameraParameterChanged -= onCamera;
            threshold.ThresholdParameterChanged -= onThreshold;
            Assert.Equal(new object[] { camera, threshold }, senders);
            Assert.Same(GetCameraParameter.Instance, camera);
        }

        [Fact]
        public void ValueCommandsCarryTheirValueForTheController()
        {
            var exposure = new SetCameraExposure { CameraExposure = 12.5 };
            var channel = new SetSplitChannelType { SplitChannelType = SplitChannelTypes.ThresholdRed };
            var left = new SetSplitOpticLeft { Left = 40 };
            var color = new SetComparatorColor { ComparatorColor = Color.Red };

            Assert.Equal(new object[] { 12.5 }, exposure.Parameters);
            Assert.Equal(SplitChannelTypes.ThresholdRed, channel.Result);
            Assert.Equal(40, left.Parameters[0]);
            Assert.Equal(Color.Red, color.Result);
            Assert.Throws<NotSupportedException>(() => color.Clone());
        }

#pragma warning disable 618
        [Fact]
        public void CommandsRefuseToSendThemselves()
        {
            var commands = new IPridanexCommand[]
            {
                new GrabImage(), new SetCameraFramerate(), new SetComparatorColor(), new SetSplitOpticLeft(),
                GetComparatorParameter.Instance, new UseDebugMode()
            };
            var errors = new List<Enum>();
            foreach (var command in commands)
            {
                command.ErrorOccurred += (s, e) => errors.Add(e.ErrorDefinition.Error);
                Assert.False(command.SendCommand());
            }

            Assert.Equal(new Enum[]
            {
                CommandErrorType.CommandIsNotMemberOfAllCommands, CommandErrorType.MethodeNotSupportedForThisCommand,
                CommandErrorType.CouldNotSetParameterToProtocol, CommandErrorType.CouldNotExecuteCommand,
                CommandErrorType.MethodeNotSupportedForThisCommand, CommandErrorType.MethodeNotSupportedForThisCommand
            }, errors);
        }
#pragma warning restore 618

        private class CameraSettings : ImageProcessingControl.Interfaces.ICameraParameter
        {
            public int Port { get; set; }
            public string SettingsFileName { get; set; }
            public double FrameRate { get; set; }
            public double Exposure { get; set; }
            public ImageProcessingControl.Interfaces.IImageFormat Format { get; set; }
            public Color WhiteBalance { get; set; }
            public IEnumerable<double> PossibleFramerates { get { return new double[0]; } }
            public IEnumerable<ImageProcessingControl.Interfaces.IImageFormat> PossibleFormats { get { return new ImageProcessingControl.Interfaces.IImageFormat[0]; } }
        }

        [Fact]
        public void GrabImageCloneKeepsTheCameraParameter()
        {
            var settings = new CameraSettings { Port = 2, Exposure = 12.5 };
            var grab = new GrabImage { CameraParameter = settings };

            var clone = (GrabImage)grab.Clone();

            Assert.Same(settings, clone.CameraParameter);
            Assert.Same(settings, clone.Parameters[0]);
        }
    }

    public class ImageProcessingGeometryTests
    {
        [Fact]
        public void RectangleIsNormalizedAndComparedWithRelativeTolerance()
        {
            var rect = new GeoRectangle(new GeoPoint(5, 1), new GeoPoint(2, 4));
            Assert.Equal(2, rect.Left);
            Assert.Equal(5, rect.Right);
            Assert.Equal(1, rect.Top);
            Assert.Equal(4, rect.Bottom);
            Assert.True(rect.Center.Equals(new GeoPoint(3.5, 2.5)));
            Assert.True(rect.Equals(new GeoRectangle(4, 5, 1, 2)));

            Assert.True(new GeoPoint(10000, 0).Equals(new GeoPoint(10000.5, 0)));
            Assert.False(new GeoPoint(0, 0).Equals(new GeoPoint(1e-9, 0)));
        }

        [Fact]
        public void ImageTimeStampsRejectDuplicateAndNullKeys()
        {
            var args = new ImageReceivedEventArgs(null);
            args.AddTimeStamp("grab");
            Assert.Throws<ArgumentException>(() => args.AddTimeStamp("grab"));
            Assert.Throws<ArgumentNullException>(() => args.AddTimeStamp(null));
            Assert.Single(args.TimeStamps);
        }
    }
}
