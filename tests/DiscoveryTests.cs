using System;
using System.Linq;
using System.Net;
using System.Text;
using ObvaRix.Net;
using Xunit;
using TL = ObvaRix.Net.SciCam.SciCamTLType;

namespace BaseDemo.Tests
{
    public class DiscoveryTests
    {
        [Theory]
        [InlineData(TL.SciCam_TLType_All, 7)]
        [InlineData(TL.SciCam_TLType_Gige, 3)]
        [InlineData(TL.SciCam_TLType_Usb3, 1)]
        [InlineData(TL.SciCam_TLType_CL, 2)]
        [InlineData(TL.SciCam_TLType_CL | TL.SciCam_TLType_CL_CAM_ONLY, 1)]
        [InlineData(TL.SciCam_TLType_CXP, 1)]
        [InlineData(TL.SciCam_TLType_Unknown, 0)]
        public void DiscoveryListsTheCamerasOfTheMaskInOrder(TL mask, int count)
        {
            SciCam.SCI_DEVICE_INFO_LIST list = OpenCamera.Discover((uint)mask);
            Assert.Equal((uint)count, list.count);
            // The discovery order of the seven cameras. OpenCamera's index constants point into
            // this order, for example the USB3 camera at 2.
            TL[] all = { TL.SciCam_TLType_Gige, TL.SciCam_TLType_CXP, TL.SciCam_TLType_Usb3, TL.SciCam_TLType_Gige, TL.SciCam_TLType_Gige, TL.SciCam_TLType_CL, TL.SciCam_TLType_CL };
            // Take(count) makes the CAM_ONLY case compare only the first of the two Camera Link
            // entries.
            Assert.Equal(all.Where(t => (t & mask) != 0).Take(count), list.pDevInfo.Take(count).Select(d => d.tlType));
            if (mask == TL.SciCam_TLType_All)
            {
                Assert.Equal(new[] { 2, 2, 2, 3, 4, 2, 0 }, list.pDevInfo.Take(count).Select(d => (int)d.devType));
            }
        }

        [Fact]
        public void EachTransportsInfoReadsThroughItsOwnCall()
        {
            SciCam.SCI_DEVICE_INFO[] devs = OpenCamera.Discover((uint)TL.SciCam_TLType_All).pDevInfo;

            SciCam.SCI_DEVICE_GIGE_INFO gige = new SciCam.SCI_DEVICE_GIGE_INFO();
            Assert.Equal(SciCam.OBVARIX_OK, SciCam.GetGigeInfo(devs[OpenCamera.GigE2D], ref gige));
            Assert.Equal("SIMGE2D001", gige.serialNumber);
            Assert.Equal("127.0.0.1", new IPAddress(gige.ip).ToString());
            Assert.Equal("255.0.0.0", new IPAddress(gige.mask).ToString());
            Assert.Equal("lo", gige.adapterName);

            SciCam.SCI_DEVICE_USB3_INFO usb = new SciCam.SCI_DEVICE_USB3_INFO();
            Assert.Equal(SciCam.OBVARIX_OK, SciCam.GetUsb3Info(devs[OpenCamera.Usb2D], ref usb));
            Assert.Equal("SIMU32D001", usb.serialNumber);

            SciCam.SCI_DEVICE_CL_INFO port0 = new SciCam.SCI_DEVICE_CL_INFO(), port1 = new SciCam.SCI_DEVICE_CL_INFO();
            Assert.Equal(SciCam.OBVARIX_OK, SciCam.GetClInfo(devs[OpenCamera.CameraLinkPort0], ref port0));
            Assert.Equal(SciCam.OBVARIX_OK, SciCam.GetClInfo(devs[OpenCamera.CameraLinkPort1], ref port1));
            Assert.Equal(new[] { 2, 0 }, new[] { (int)port0.cameraStatus, (int)port1.cameraStatus });
            Assert.Equal("SIM-CL-2D (simulated)", port0.cameraModel);

            SciCam.SCI_DEVICE_CXP_INFO cxp = new SciCam.SCI_DEVICE_CXP_INFO();
            Assert.Equal(SciCam.OBVARIX_OK, SciCam.GetCxpInfo(devs[OpenCamera.CoaXPress], ref cxp));
            // CoaXPress info has no typed serial or model; both are read as ASCII from the extend
            // bytes.
            Assert.StartsWith("SIMCXP0001 SIM-CXP-2D", Encoding.ASCII.GetString(cxp.extend));

            byte[] bytes = SciCam.StructToByte(gige);
            // Array.Copy in DeviceTests relies on this 480-byte length.
            Assert.Equal(480, bytes.Length);
            SciCam.SCI_DEVICE_GIGE_INFO back = (SciCam.SCI_DEVICE_GIGE_INFO)SciCam.ByteToStruct(bytes, typeof(SciCam.SCI_DEVICE_GIGE_INFO));
            Assert.Equal(new object[] { gige.serialNumber, gige.ip, gige.adapterName }, new object[] { back.serialNumber, back.ip, back.adapterName });
            // The mac array is compared on its own, element by element.
            Assert.Equal(gige.mac, back.mac);
        }

        [Fact]
        public void InfoOfAnotherTransportOrAShortArrayIsRefused()
        {
            SciCam.SCI_DEVICE_INFO[] devs = OpenCamera.Discover((uint)TL.SciCam_TLType_All).pDevInfo;
            SciCam.SCI_DEVICE_GIGE_INFO gige = new SciCam.SCI_DEVICE_GIGE_INFO();
            SciCam.SCI_DEVICE_USB3_INFO usb = new SciCam.SCI_DEVICE_USB3_INFO();
            SciCam.SCI_DEVICE_CL_INFO cl = new SciCam.SCI_DEVICE_CL_INFO();
            SciCam.SCI_DEVICE_CXP_INFO cxp = new SciCam.SCI_DEVICE_CXP_INFO();
            // Each Get*Info checks the device's transport and refuses any other.
            Assert.Equal(SciCam.SCI_ERR_CAMERA_PARAM_INVALID, SciCam.GetGigeInfo(devs[OpenCamera.Usb2D], ref gige));
            Assert.Equal(SciCam.SCI_ERR_CAMERA_PARAM_INVALID, SciCam.GetUsb3Info(devs[OpenCamera.GigE2D], ref usb));
            Assert.Equal(SciCam.SCI_ERR_CAMERA_PARAM_INVALID, SciCam.GetClInfo(devs[OpenCamera.CoaXPress], ref cl));
            Assert.Equal(SciCam.SCI_ERR_CAMERA_PARAM_INVALID, SciCam.GetCxpInfo(devs[OpenCamera.CameraLinkPort0], ref cxp));
            // One byte short gives null, not an exception.
            Assert.Null(SciCam.ByteToStruct(new byte[479], typeof(SciCam.SCI_DEVICE_GIGE_INFO)));
        }
    }
}
