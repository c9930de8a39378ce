/*
 * Checks the SciCam node interface of cameras opened through OpenCamera. It covers reads and
 * writes of integer, float, boolean, enum, string and command nodes, the separate XML maps reached
 * by the Ex calls, node listing and metadata, feature save and load, and the error codes for bad
 * access. The Int, Float, Enum and String helpers each fill a value struct and assert success
 * before returning, so a failed read stops the test inside the helper. Several expectations depend
 * on earlier calls in the same test: frame rate follows ExposureTime and
 * AcquisitionFrameRateEnable, and write access changes once grabbing starts.
 */
using System;
using System.IO;
using System.Linq;
using ObvaRix.Net;
using Xunit;
using Xml = ObvaRix.Net.SciCam.SciCamDeviceXmlType;

namespace BaseDemo.Tests
{
    public class NodeTests
    {
        /// <summary>
        /// Returns the whole struct so callers can check minimum, maximum and increment as well as
        /// nVal.
        /// </summary>
        static SciCam.SCI_NODE_VAL_INT Int(SciCam dev, string key)
        {
            SciCam.SCI_NODE_VAL_INT v = new SciCam.SCI_NODE_VAL_INT();
            Assert.Equal(SciCam.OBVARIX_OK, dev.GetIntValue(key, ref v));
            return v;
        }

        static double Float(SciCam dev, string key)
        {
            SciCam.SCI_NODE_VAL_FLOAT v = new SciCam.SCI_NODE_VAL_FLOAT();
            Assert.Equal(SciCam.OBVARIX_OK, dev.GetFloatValue(key, ref v));
            return v.dVal;
        }

        /// <summary>
        /// Returns the whole struct so callers can read both nVal and the items list, of which only
        /// the first itemCount entries are used.
        /// </summary>
        static SciCam.SCI_NODE_VAL_ENUM Enum(SciCam dev, string key)
        {
            SciCam.SCI_NODE_VAL_ENUM v = new SciCam.SCI_NODE_VAL_ENUM();
            Assert.Equal(SciCam.OBVARIX_OK, dev.GetEnumValue(key, ref v));
            return v;
        }

        /// <summary>
        /// Reads through the Ex call so the caller chooses which XML map holds the node.
        /// </summary>
        static string String(SciCam dev, Xml xml, string key)
        {
            SciCam.SCI_NODE_VAL_STRING v = new SciCam.SCI_NODE_VAL_STRING();
            Assert.Equal(SciCam.OBVARIX_OK, dev.GetStringValueEx(xml, key, ref v));
            return v.val;
        }

        [Fact]
        public void NodeValuesOfEveryTypeReadAndWrite()
        {
            using (OpenCamera cam = new OpenCamera(OpenCamera.Usb2D))
            {
                SciCam dev = cam.Dev;
                SciCam.SCI_NODE_VAL_INT width = Int(dev, "Width");
                // Width starts at its maximum of 640 and accepts values from 64 in steps of 2. The
                // range checks in NodeRulesRefuseWrongTypesNamesValuesAndWrites depend on these
                // limits.
                Assert.Equal(new long[] { 640, 640, 64, 2 }, new[] { width.nVal, width.nMax, width.nMin, width.nInc });
                Assert.Equal(SciCam.OBVARIX_OK, dev.SetIntValue("Width", 320));
                Assert.Equal(320, Int(dev, "Width").nVal);

                // ResultingFrameRate is only read, never written. It starts at 30 and drops to 20
                // after a 50000 exposure. An AcquisitionFrameRate of 12.5 takes effect only once
                // AcquisitionFrameRateEnable is true.
                Assert.Equal(30, Float(dev, "ResultingFrameRate"));
                Assert.Equal(SciCam.OBVARIX_OK, dev.SetFloatValue("ExposureTime", 50000));
                Assert.Equal(50000, Float(dev, "ExposureTime"));
                Assert.Equal(20, Float(dev, "ResultingFrameRate"));
                Assert.Equal(SciCam.OBVARIX_OK, dev.SetFloatValue("AcquisitionFrameRate", 12.5));
                Assert.Equal(20, Float(dev, "ResultingFrameRate"));
                bool enabled = false;
                Assert.Equal(SciCam.OBVARIX_OK, dev.SetBoolValue("AcquisitionFrameRateEnable", true));
                Assert.Equal(SciCam.OBVARIX_OK, dev.GetBoolValue("AcquisitionFrameRateEnable", ref enabled));
                Assert.True(enabled);
                Assert.Equal(12.5, Float(dev, "ResultingFrameRate"));

                SciCam.SCI_NODE_VAL_ENUM format = Enum(dev, "PixelFormat");
                // The desc strings of the used items list the four formats in this order.
                Assert.Equal(new[] { "Mono8", "Mono12", "BayerRG8", "RGB8" }, format.items.Take((int)format.itemCount).Select(i => i.desc));
                Assert.Equal((long)SciCam.SciCamPixelType.Mono8, format.nVal);
                // An enum node can be set either by its numeric SciCamPixelType value or by the
                // entry's name.
                Assert.Equal(SciCam.OBVARIX_OK, dev.SetEnumValue("PixelFormat", (long)SciCam.SciCamPixelType.Mono12));
                Assert.Equal((long)SciCam.SciCamPixelType.Mono12, Enum(dev, "PixelFormat").nVal);
                Assert.Equal(SciCam.OBVARIX_OK, dev.SetEnumValueByString("PixelFormat", "BayerRG8"));
                Assert.Equal((long)SciCam.SciCamPixelType.BayerRG8, Enum(dev, "PixelFormat").nVal);

                Assert.Equal("SIM-U3-2D (simulated)", String(dev, Xml.SciCam_DeviceXml_Camera, "DeviceModelName"));
                Assert.Equal(SciCam.OBVARIX_OK, dev.SetStringValue("DeviceUserID", "line-A"));
                SciCam.SCI_NODE_VAL_STRING user = new SciCam.SCI_NODE_VAL_STRING();
                Assert.Equal(SciCam.OBVARIX_OK, dev.GetStringValue("DeviceUserID", ref user));
                Assert.Equal("line-A", user.val);
                // The user ID written through the node appears as userDefineName in the USB3 info
                // of the first USB3 device that Discover returns.
                SciCam.SCI_DEVICE_USB3_INFO usb = new SciCam.SCI_DEVICE_USB3_INFO();
                SciCam.GetUsb3Info(OpenCamera.Discover((uint)SciCam.SciCamTLType.SciCam_TLType_Usb3).pDevInfo[0], ref usb);
                Assert.Equal("line-A", usb.userDefineName);

                // With TriggerMode On the software trigger succeeds. The rules test, which leaves
                // TriggerMode unset, expects the same command to fail.
                Assert.Equal(SciCam.OBVARIX_OK, dev.SetEnumValueByString("TriggerMode", "On"));
                Assert.Equal(SciCam.OBVARIX_OK, dev.SetCommandValue("TriggerSoftware"));
            }
        }

        [Fact]
        public void ExCallsReachEachXmlMapTheCameraHas()
        {
            using (OpenCamera usb = new OpenCamera(OpenCamera.Usb2D))
            using (OpenCamera port0 = new OpenCamera(OpenCamera.CameraLinkPort0))
            using (OpenCamera port1 = new OpenCamera(OpenCamera.CameraLinkPort1))
            {
                SciCam.SCI_NODE_VAL_INT width = new SciCam.SCI_NODE_VAL_INT();
                Assert.Equal(SciCam.OBVARIX_OK, usb.Dev.SetIntValueEx(Xml.SciCam_DeviceXml_Camera, "Width", 400));
                Assert.Equal(SciCam.OBVARIX_OK, usb.Dev.GetIntValueEx(Xml.SciCam_DeviceXml_Camera, "Width", ref width));
                Assert.Equal(400, width.nVal);
                // The TL, IF and DS maps answer on the USB camera. The Card map answers on the
                // CameraLink ports, each port with its own InterfaceID.
                Assert.Equal("U3V", String(usb.Dev, Xml.SciCam_DeviceXml_TL, "TLType"));
                Assert.Equal("U3V", String(usb.Dev, Xml.SciCam_DeviceXml_IF, "InterfaceType"));
                Assert.Equal("SIMU32D001-Stream0", String(usb.Dev, Xml.SciCam_DeviceXml_DS, "StreamID"));
                Assert.Equal("CL", String(port0.Dev, Xml.SciCam_DeviceXml_Card, "InterfaceType"));
                Assert.Equal("SIMCL001 port 1", String(port1.Dev, Xml.SciCam_DeviceXml_Card, "InterfaceID"));

                // Width exists only in the camera map, so the TL map reports an invalid name, and
                // TLType refuses writes. The USB camera has no Card map, and reading Width through
                // port 1 is not supported.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_NAME_INVALID, usb.Dev.GetIntValueEx(Xml.SciCam_DeviceXml_TL, "Width", ref width));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_WRITE_FORBIDDEN, usb.Dev.SetStringValueEx(Xml.SciCam_DeviceXml_TL, "TLType", "GEV"));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NOT_SUPPORT, usb.Dev.GetIntValueEx(Xml.SciCam_DeviceXml_Card, "Width", ref width));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NOT_SUPPORT, port1.Dev.GetIntValue("Width", ref width));
            }
        }

        [Fact]
        public void GetNodesCountsAndFillsWithEachNodesMetadata()
        {
            using (OpenCamera cam = new OpenCamera(OpenCamera.Usb2D))
            {
                SciCam dev = cam.Dev;
                SciCam.SCI_CAM_NODE[] nodes = null;
                uint count = 0;
                // A null array makes GetNodes a count query that succeeds and sets count to 16.
                // The second call fills an array sized from that count.
                Assert.Equal(SciCam.OBVARIX_OK, dev.GetNodes(ref nodes, ref count));
                Assert.Equal(16u, count);
                nodes = new SciCam.SCI_CAM_NODE[count];
                Assert.Equal(SciCam.OBVARIX_OK, dev.GetNodes(ref nodes, ref count));
                SciCam.SCI_CAM_NODE gain = nodes.Single(n => n.name == "Gain");
                Assert.Equal(SciCam.SciCamNodeType.SciCam_NodeType_Float, gain.type);
                Assert.Equal(SciCam.SciCamNodeAccessMode.SciCam_NodeAccessMode_RW, gain.accessMode);
                Assert.Equal("Gain in dB", gain.desc);

                SciCam.SCI_CAM_NODE[] few = new SciCam.SCI_CAM_NODE[3];
                count = 3;
                // An array of 3 is too small, so the call fails and resets count to the full 16.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_INSUFFICIENT_MEMORY_LENGTH, dev.GetNodes(ref few, ref count));
                Assert.Equal(16u, count);
                SciCam.SCI_CAM_NODE[] tl = null;
                // GetNodesEx follows the same count-then-fill pattern for one XML map. The TL map
                // holds three nodes, in this order.
                Assert.Equal(SciCam.OBVARIX_OK, dev.GetNodesEx(Xml.SciCam_DeviceXml_TL, ref tl, ref count));
                tl = new SciCam.SCI_CAM_NODE[count];
                Assert.Equal(SciCam.OBVARIX_OK, dev.GetNodesEx(Xml.SciCam_DeviceXml_TL, ref tl, ref count));
                Assert.Equal(new[] { "TLVendorName", "TLModelName", "TLType" }, tl.Select(n => n.name));

                SciCam.SciCamNodeType type = 0;
                SciCam.SciCamNodeNameSpace nameSpace = SciCam.SciCamNodeNameSpace.SciCam_NodeNameSpace_Unknown;
                SciCam.SciCamNodeVisibility visibility = 0;
                SciCam.SciCamNodeAccessMode access = 0;
                Assert.Equal(SciCam.OBVARIX_OK, dev.GetNodeType("PixelFormat", ref type));
                Assert.Equal(SciCam.SciCamNodeType.SciCam_NodeType_Enum, type);
                Assert.Equal(SciCam.OBVARIX_OK, dev.GetNodeNameSpace("PixelFormat", ref nameSpace));
                Assert.Equal(SciCam.SciCamNodeNameSpace.SciCam_NodeNameSpace_Standard, nameSpace);
                Assert.Equal(SciCam.OBVARIX_OK, dev.GetNodeVisibility("ChunkModeActive", ref visibility));
                Assert.Equal(SciCam.SciCamNodeVisibility.SciCam_NodeVisibility_Expert, visibility);
                Assert.Equal(SciCam.OBVARIX_OK, dev.GetNodeAccessMode("TriggerSoftware", ref access));
                Assert.Equal(SciCam.SciCamNodeAccessMode.SciCam_NodeAccessMode_WO, access);
                Assert.Equal(SciCam.OBVARIX_OK, dev.GetNodeAccessModeEx(Xml.SciCam_DeviceXml_TL, "TLType", ref access));
                Assert.Equal(SciCam.SciCamNodeAccessMode.SciCam_NodeAccessMode_RO, access);
                // After StartGrabbing, Width becomes read-only, which matches the write-forbidden
                // result the rules test gets while grabbing.
                dev.StartGrabbing();
                Assert.Equal(SciCam.OBVARIX_OK, dev.GetNodeAccessMode("Width", ref access));
                Assert.Equal(SciCam.SciCamNodeAccessMode.SciCam_NodeAccessMode_RO, access);
            }
        }

        [Fact]
        public void FeatureSaveAndLoadRoundTrip()
        {
            string file = Path.GetTempFileName();
            // Uses the CoaXPress camera. The five writes below are not asserted and only set up
            // the state to be saved.
            using (OpenCamera cam = new OpenCamera(OpenCamera.CoaXPress))
            {
                SciCam dev = cam.Dev;
                dev.SetIntValue("Width", 320);
                dev.SetFloatValue("ExposureTime", 12345.5);
                dev.SetEnumValueByString("PixelFormat", "RGB8");
                dev.SetStringValue("DeviceUserID", "cam7");
                dev.SetBoolValue("ChunkModeActive", true);
                Assert.Equal(SciCam.OBVARIX_OK, dev.FeatureSave(file));
                // The file holds Name=value lines. Read-only nodes such as DeviceModelName and
                // ResultingFrameRate, and the TriggerSoftware command, are left out.
                string[] lines = File.ReadAllLines(file);
                Assert.Contains("Width=320", lines);
                Assert.Contains("PixelFormat=RGB8", lines);
                Assert.DoesNotContain(lines, l => l.StartsWith("DeviceModelName") || l.StartsWith("ResultingFrameRate") || l.StartsWith("TriggerSoftware"));

                // Each saved node is changed away from its saved value, so the load has to restore
                // every one of them.
                dev.SetIntValue("Width", 64);
                dev.SetFloatValue("ExposureTime", 20);
                dev.SetEnumValueByString("PixelFormat", "Mono8");
                dev.SetStringValue("DeviceUserID", "");
                dev.SetBoolValue("ChunkModeActive", false);
                Assert.Equal(SciCam.OBVARIX_OK, dev.FeatureLoad(file));
                bool chunk = false;
                dev.GetBoolValue("ChunkModeActive", ref chunk);
                Assert.Equal(320, Int(dev, "Width").nVal);
                Assert.Equal(12345.5, Float(dev, "ExposureTime"));
                Assert.Equal((long)SciCam.SciCamPixelType.RGB8, Enum(dev, "PixelFormat").nVal);
                Assert.Equal("cam7", String(dev, Xml.SciCam_DeviceXml_Camera, "DeviceUserID"));
                Assert.True(chunk);

                // A missing file and a folder that does not exist both report a file-open failure.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_FILE_OPEN_FAILED, dev.FeatureLoad(file + ".missing"));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_FILE_OPEN_FAILED, dev.FeatureSave("/no/such/folder/features.txt"));
            }
            File.Delete(file);
        }

        [Fact]
        public void NodeRulesRefuseWrongTypesNamesValuesAndWrites()
        {
            using (OpenCamera cam = new OpenCamera(OpenCamera.Usb2D))
            {
                SciCam dev = cam.Dev;
                SciCam.SCI_NODE_VAL_INT i = new SciCam.SCI_NODE_VAL_INT();
                SciCam.SCI_NODE_VAL_FLOAT f = new SciCam.SCI_NODE_VAL_FLOAT();
                // type fallback: the demo reads and writes ExposureTime as Int first
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_TYPE_UNMATCH, dev.GetIntValue("ExposureTime", ref i));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_TYPE_UNMATCH, dev.SetIntValue("ExposureTime", 1000));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_TYPE_UNMATCH, dev.GetFloatValue("Width", ref f));
                // ExposureTimeAbs is not a node name at all, so the error is an invalid name
                // rather than a type mismatch.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_NAME_INVALID, dev.GetFloatValue("ExposureTimeAbs", ref f));

                // range and increment
                foreach (long bad in new long[] { 63, 648, 321 })
                {
                    // 63 is below the minimum of 64, 648 is above the maximum of 640, and 321
                    // misses the step of 2 counted from 64.
                    Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_VALUE, dev.SetIntValue("Width", bad));
                }
                // Gain 24.5 and ExposureTime 19 are out of range, while Gain 3 is accepted further
                // down.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_VALUE, dev.SetFloatValue("Gain", 24.5));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_VALUE, dev.SetFloatValue("ExposureTime", 19));

                // enums and strings
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_VALUE, dev.SetEnumValueByString("PixelFormat", "Mono7"));
                // 12345 is not a value in the PixelFormat list.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_VALUE, dev.SetEnumValue("PixelFormat", 12345));
                // A 16-character user ID is refused, whereas the six-character line-A is accepted
                // in the value test.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_VALUE, dev.SetStringValue("DeviceUserID", "sixteen-chars-xx"));

                // write-forbidden: read-only nodes, and the image format while grabbing
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_WRITE_FORBIDDEN, dev.SetFloatValue("ResultingFrameRate", 5));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_WRITE_FORBIDDEN, dev.SetStringValue("DeviceModelName", "x"));
                // TriggerMode has not been set On in this test, so the software trigger fails.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_SOFTWARE_TRIGGER_FAILED, dev.SetCommandValue("TriggerSoftware"));
                Assert.Equal(SciCam.OBVARIX_OK, dev.StartGrabbing());
                // While grabbing, Width and PixelFormat refuse writes, but Gain still accepts one.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_WRITE_FORBIDDEN, dev.SetIntValue("Width", 320));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NODE_WRITE_FORBIDDEN, dev.SetEnumValueByString("PixelFormat", "RGB8"));
                Assert.Equal(SciCam.OBVARIX_OK, dev.SetFloatValue("Gain", 3));
                Assert.Equal(SciCam.OBVARIX_OK, dev.StopGrabbing());

                // a deleted handle, then a camera that is not open
                cam.Dispose();
                // After Dispose, the kept SciCam reference reports an incorrect init object.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_INCORRECT_INIT_OBJECT, dev.GetIntValue("Width", ref i));
            }
            using (OpenCamera closed = new OpenCamera(OpenCamera.Usb2D, false))
            {
                SciCam.SCI_NODE_VAL_INT i = new SciCam.SCI_NODE_VAL_INT();
                // Constructed with false, the camera is not open, so reads report not-open.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NOT_OPEN, closed.Dev.GetIntValue("Width", ref i));
            }
        }
    }
}
