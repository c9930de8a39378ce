using System;
using System.IO;
using System.Net;
using ObvaRix.Net;
using Xunit;

namespace BaseDemo.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void HandlesOpenCloseAndDelete()
        {
            // false leaves the handle unopened, as the next check shows.
            OpenCamera cam = new OpenCamera(OpenCamera.Usb2D, false);
            SciCam dev = cam.Dev;
            Assert.False(dev.IsDeviceOpen());
            Assert.Equal(SciCam.OBVARIX_OK, dev.OpenDevice());
            Assert.True(dev.IsDeviceOpen());
            Assert.Equal(SciCam.OBVARIX_OK, dev.CloseDevice());
            Assert.False(dev.IsDeviceOpen());
            // Closing twice is an error, not a no-op.
            Assert.Equal(SciCam.SCI_ERR_CAMERA_NOT_OPEN, dev.CloseDevice());
            Assert.Equal(SciCam.OBVARIX_OK, dev.DeleteDevice());
            // After DeleteDevice the handle is dead; opening again needs a new CreateDevice.
            Assert.Equal(SciCam.SCI_ERR_CAMERA_INCORRECT_INIT_OBJECT, dev.OpenDevice());
        }

        [Fact]
        public void ACameraOpensThroughOneHandleAtATime()
        {
            using (OpenCamera a = new OpenCamera(OpenCamera.Usb2D))
            using (OpenCamera b = new OpenCamera(OpenCamera.Usb2D, false))
            {
                // A second handle is refused while the first holds the camera; the same handle
                // reopening gets its own error code.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_OCCUPANCY, b.Dev.OpenDevice());
                Assert.Equal(SciCam.SCI_ERR_CAMERA_ALLREADY_OPEN, a.Dev.OpenDevice());
                Assert.Equal(SciCam.OBVARIX_OK, a.Dev.CloseDevice());
                // Once the first handle closes, the second handle may take the camera.
                Assert.Equal(SciCam.OBVARIX_OK, b.Dev.OpenDevice());
            }
        }

        [Fact]
        public void CreateDeviceFindsTheCameraByTransportAndSerial()
        {
            SciCam.SCI_DEVICE_INFO info = OpenCamera.Discover((uint)SciCam.SciCamTLType.SciCam_TLType_All).pDevInfo[OpenCamera.GigE2D];
            SciCam.SCI_DEVICE_GIGE_INFO gige = (SciCam.SCI_DEVICE_GIGE_INFO)SciCam.ByteToStruct(info.info.gigeInfo, typeof(SciCam.SCI_DEVICE_GIGE_INFO));
            gige.serialNumber = "NOSUCHCAM";
            // 480 is the marshalled size of SCI_DEVICE_GIGE_INFO, as DiscoveryTests checks.
            Array.Copy(SciCam.StructToByte(gige), info.info.cxpInfo, 480);
            SciCam dev = new SciCam();
            Assert.Equal(SciCam.SCI_ERR_CAMERA_NOT_FOUND, dev.CreateDevice(ref info));

            // A GigE camera's info under the USB3 transport matches no camera either.
            info.tlType = SciCam.SciCamTLType.SciCam_TLType_Usb3;
            Assert.Equal(SciCam.SCI_ERR_CAMERA_NOT_FOUND, dev.CreateDevice(ref info));
        }

        [Fact]
        public void CameraLinkCallsOpenTheSerialLinkBehindAnOpenPort()
        {
            using (OpenCamera port0 = new OpenCamera(OpenCamera.CameraLinkPort0))
            using (OpenCamera port1 = new OpenCamera(OpenCamera.CameraLinkPort1))
            using (OpenCamera gige = new OpenCamera(OpenCamera.GigE2D))
            {
                Assert.Equal(SciCam.OBVARIX_OK, port0.Dev.CL_OpenCam());
                Assert.True(port0.Dev.CL_IsCamOpen());
                Assert.Equal(SciCam.OBVARIX_OK, port0.Dev.CL_CloseCam());
                Assert.False(port0.Dev.CL_IsCamOpen());
                // Port 1 opens, but no camera stands behind it, so its serial link is not found.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NOT_FOUND, port1.Dev.CL_OpenCam());
                // A GigE camera has no Camera Link serial link at all.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NOT_SUPPORT, gige.Dev.CL_OpenCam());
            }
        }

        static string IpOf(string serial)
        {
            foreach (SciCam.SCI_DEVICE_INFO d in OpenCamera.Discover((uint)SciCam.SciCamTLType.SciCam_TLType_Gige).pDevInfo)
            {
                SciCam.SCI_DEVICE_GIGE_INFO gige = new SciCam.SCI_DEVICE_GIGE_INFO();
                if (SciCam.GetGigeInfo(d, ref gige) == SciCam.OBVARIX_OK && gige.serialNumber == serial)
                {
                    return new IPAddress(gige.ip).ToString();
                }
            }
            // null when no GigE camera has this serial.
            return null;
        }

        static uint Ip(string address)
        {
            return BitConverter.ToUInt32(IPAddress.Parse(address).GetAddressBytes(), 0);
        }

        [Fact]
        public void ModifiedIpShowsInTheNextDiscoveryWhileTheCameraIsClosed()
        {
            const string serial = "SIMGESL001";
            string old = IpOf(serial);
            try
            {
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.Gige_ModifyCamIp(serial, Ip("127.0.9.9"), Ip("255.255.0.0"), Ip("127.0.0.254")));
                Assert.Equal("127.0.9.9", IpOf(serial));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NOT_FOUND, SciCam.Gige_ModifyCamIp("NOSUCHCAM", Ip("127.0.9.9"), 0, 0));
                // An all-zero address is refused.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_MODIFY_IP_ADDRESS_FAILED, SciCam.Gige_ModifyCamIp(serial, 0, 0, 0));
                // The address cannot change while the camera is open.
                using (new OpenCamera(OpenCamera.StructuredLight))
                {
                    Assert.Equal(SciCam.SCI_ERR_CAMERA_MODIFY_IP_ADDRESS_FAILED, SciCam.Gige_ModifyCamIp(serial, Ip("127.0.9.8"), 0, 0));
                }
            }
            finally
            {
                // Puts the old address back even on failure, so later discoveries find the camera
                // where the other tests expect it.
                SciCam.Gige_ModifyCamIp(serial, Ip(old), Ip("255.0.0.0"), Ip("127.0.0.254"));
            }
        }

        [Fact]
        public void SdkVersionAndLogPath()
        {
            Assert.Equal(0x00010000u, SciCam.GetSDKVersion());
            string folder = Path.Combine(Path.GetTempPath(), "SciCamLog" + Guid.NewGuid().ToString("N"));
            // The log folder must already exist.
            Assert.Equal(SciCam.SCI_ERR_CAMERA_FILE_OPEN_FAILED, SciCam.SetSDKLogPath(folder));
            Directory.CreateDirectory(folder);
            Assert.Equal(SciCam.OBVARIX_OK, SciCam.SetSDKLogPath(folder));
            using (OpenCamera cam = new OpenCamera(OpenCamera.Usb2D))
            {
                // Grabbing is left running on purpose; the log below shows that disposing the
                // camera stops it and then closes it.
                cam.Dev.StartGrabbing();
            }
            string[] lines = File.ReadAllLines(Path.Combine(folder, "SciCamSDK.log"));
            // The third space-separated field of each line is the action. Each line ends with the
            // camera's serial.
            Assert.Equal(new[] { "open", "start", "stop", "close" }, Array.ConvertAll(lines, l => l.Split(' ')[2]));
            Assert.All(lines, l => Assert.EndsWith("SIMU32D001", l));
            Directory.Delete(folder, true);
        }
    }
}
