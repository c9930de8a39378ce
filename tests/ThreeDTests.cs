/*
 * Checks the laser-profile and structured-light payload APIs end to end. Each test opens a camera
 * through OpenCamera, grabs one payload, and asserts its attributes, metadata and pixel or height
 * data. Each test then frees the payload before Dispose stops grabbing and loads the saved
 * settings back. The Profile helper sets the laser grab mode before StartGrabbing, which the SDK
 * requires. The last test shows that changing the mode while grabbing is refused. Meta and Points
 * wrap SDK queries and assert that each one succeeds.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ObvaRix.Net;
using Xunit;
using Mode = ObvaRix.Net.SciCam.SciCamLp3dGrabMode;
using DataType = ObvaRix.Net.SciCam.SciCamPayloadDataType;
using Target = ObvaRix.Net.SciCam.SciCamPayloadSL3DTargetDataType;

namespace BaseDemo.Tests
{
    public class ThreeDTests
    {
        /// <summary>One payload of the laser-profile camera in the given grab mode.</summary>
        static IntPtr Profile(OpenCamera cam, Mode mode)
        {
            // The grab type has to be set before grabbing starts; once grabbing, the call returns
            // SCI_ERR_CAMERA_ALREADY_GRABBING. The returned payload must be freed by the caller.
            Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.LP3D_SetGrabType(mode));
            Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.StartGrabbing());
            return cam.Grab();
        }

        static SciCam.SCI_CAM_LP3D_META Meta(IntPtr payload)
        {
            SciCam.SCI_CAM_LP3D_META meta = new SciCam.SCI_CAM_LP3D_META();
            Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadLP3DGetMeta(payload, ref meta));
            return meta;
        }

        static long Points(IntPtr payload)
        {
            long count = 0;
            Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadLP3DGetPointCounts(payload, ref count));
            return count;
        }

        [Fact]
        public void LaserProfileStitchedImage()
        {
            using (OpenCamera cam = new OpenCamera(OpenCamera.LaserProfile))
            {
                // Image mode yields the whole stitched frame: 200 profiles of 512 points, each a
                // 16-bit Coord3D_C16 value.
                IntPtr payload = Profile(cam, Mode.SciCam_GrabMode_LP3D_Image);
                SciCam.SCI_CAM_PAYLOAD_ATTRIBUTE attr = cam.Attribute(payload);
                Assert.Equal(SciCam.SciCamPayloadMode.SciCam_PayloadMode_LP3D_Image, attr.payloadMode);
                // Comparing boxed arrays checks several fields in one assert, but element types
                // must match exactly: 512UL equals a ulong width, while a plain 512 would not.
                Assert.Equal(new object[] { 512UL, 200UL, SciCam.SciCamPixelType.Coord3D_C16 }, new object[] { attr.imgAttr.width, attr.imgAttr.height, attr.imgAttr.pixelType });
                IntPtr image = IntPtr.Zero, same = IntPtr.Zero;
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadLP3DGetImage(payload, ref image));
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadGetImage(payload, ref same));
                // In this mode the LP3D image getter and the generic image getter return the same
                // pointer.
                Assert.Equal(image, same);
                // 512 * 2 bytes is the first row, 512 pixels of 2 bytes each; at least one byte
                // must be nonzero.
                Assert.Contains(OpenCamera.Bytes(image, 512 * 2), b => b != 0);
                SciCam.SCI_CAM_LP3D_META meta = Meta(payload);
                // Index 199 is the last of 200 rows counted from 0, and pointCount is the 512
                // points of one profile.
                Assert.Equal(new object[] { 1UL, true, (byte)16, (ushort)512, 199u }, new object[] { meta.frameId, meta.finished, meta.depthBit, meta.pointCount, meta.index });
                // Contour extraction yields a null pointer for an image-mode payload.
                Assert.Equal(IntPtr.Zero, SciCam.PayloadLP3DGetContourManualFree(payload, DataType.SciCam_Payload_DataType_INT, 0));
                cam.Dev.FreePayload(payload);
            }
        }

        [Fact]
        public void LaserProfileSingleContourMarksInvalidPointsWithTheGivenValue()
        {
            using (OpenCamera cam = new OpenCamera(OpenCamera.LaserProfile))
            {
                IntPtr payload = Profile(cam, Mode.SciCam_GrabMode_LP3D_Contour);
                Assert.Equal(SciCam.SciCamPayloadMode.SciCam_PayloadMode_LP3D_Contour, cam.Attribute(payload).payloadMode);
                Assert.Equal(512, Points(payload));
                Assert.Equal(0u, Meta(payload).index);

                // The third argument is the value written at invalid points: -1 in the INT buffer
                // and 65535 in the USHORT buffer. The ManualFree buffers are copied out first and
                // only then released with FreeData.
                IntPtr ints = SciCam.PayloadLP3DGetContourManualFree(payload, DataType.SciCam_Payload_DataType_INT, -1);
                IntPtr shorts = SciCam.PayloadLP3DGetContourManualFree(payload, DataType.SciCam_Payload_DataType_USHORT, 65535);
                IntPtr gray = SciCam.PayloadLP3DGetGrayManualFree(payload);
                int[] heights = new int[512];
                // Marshal.Copy has no ushort overload, so the USHORT data lands in a short array
                // and is cast back, for example a stored -1 becomes 65535.
                short[] heights16 = new short[512];
                Marshal.Copy(ints, heights, 0, 512);
                Marshal.Copy(shorts, heights16, 0, 512);
                byte[] intensity = OpenCamera.Bytes(gray, 512);
                SciCam.FreeData(ints);
                SciCam.FreeData(shorts);
                SciCam.FreeData(gray);

                // A point counts as invalid where its gray intensity is 0.
                int[] invalid = Enumerable.Range(0, 512).Where(i => intensity[i] == 0).ToArray();
                Assert.NotEmpty(invalid);
                Assert.All(invalid, i => Assert.Equal(-1, heights[i]));
                Assert.All(invalid, i => Assert.Equal(65535, (ushort)heights16[i]));
                // For valid points the INT and USHORT heights agree, so every valid height fits in
                // 0 to 65535.
                Assert.All(Enumerable.Range(0, 512).Except(invalid), i => Assert.Equal(heights[i], (ushort)heights16[i]));
                // Invalid points hold -1, so the heights above 0 must be exactly the valid ones,
                // for example 512 minus 40 invalid gives 472.
                Assert.Equal(512 - invalid.Length, heights.Count(h => h > 0));
                cam.Dev.FreePayload(payload);
            }
        }

        [Fact]
        public void LaserProfileBatchContourHoldsEveryProfile()
        {
            using (OpenCamera cam = new OpenCamera(OpenCamera.LaserProfile))
            {
                IntPtr payload = Profile(cam, Mode.SciCam_GrabMode_LP3D_BatchContour);
                Assert.Equal(SciCam.SciCamPayloadMode.SciCam_PayloadMode_LP3D_BatchContour, cam.Attribute(payload).payloadMode);
                // Batch mode carries all 200 profiles: 512 * 200 = 102400 points, with the last
                // index 199.
                Assert.Equal(512 * 200, Points(payload));
                Assert.Equal(199u, Meta(payload).index);
                IntPtr contour = SciCam.PayloadLP3DGetContourManualFree(payload, DataType.SciCam_Payload_DataType_INT, 0);
                int[] heights = new int[512 * 200];
                Marshal.Copy(contour, heights, 0, heights.Length);
                SciCam.FreeData(contour);
                // The first profile is compared with the one starting at 512 * 199 = 101888,
                // showing that the buffer holds distinct profiles rather than one repeated
                // profile.
                Assert.NotEqual(heights.Take(512), heights.Skip(512 * 199));
                cam.Dev.FreePayload(payload);
            }
        }

        [Fact]
        public void StructuredLightGivesMetaRangeImageAndTwoDImages()
        {
            using (OpenCamera cam = new OpenCamera(OpenCamera.StructuredLight))
            {
                cam.Dev.StartGrabbing();
                IntPtr payload = cam.Grab();
                // The generic attribute reports Unknown for this camera, so the data is read
                // through the SL3D calls instead.
                Assert.Equal(SciCam.SciCamPayloadMode.SciCam_PayloadMode_Unknown, cam.Attribute(payload).payloadMode);
                SciCam.SCI_CAM_SL3D_META meta = new SciCam.SCI_CAM_SL3D_META();
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadSL3DGetMeta(payload, ref meta));
                Assert.Equal(new object[] { SciCam.SciCamPayloadSL3DDeviceType.SciCam_payload_SL_DeviceType_Striped, 1u, true }, new object[] { meta.deviceType, meta.frameId, meta.finished });

                SciCam.SCI_CAM_SL3D_DATA range = new SciCam.SCI_CAM_SL3D_DATA();
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadSL3DGetData(payload, Target.SciCam_payload_SL_Striped_3D, ref range));
                // The range image is one float channel with a step of 4 bytes per value, 640 by
                // 480.
                Assert.Equal(new object[] { DataType.SciCam_Payload_DataType_FLOAT, (ushort)1, 4u, (byte)1, 640u, 480u, (byte)0 },
                    new object[] { range.dataType, range.channel, range.step, range.calculated, range.width, range.height, range.RangeImageInfo.modelType });
                float[] z = new float[640 * 480];
                Marshal.Copy(range.data, z, 0, z.Length);
                // The stored minimum and maximum must match the float data to 3 decimal places.
                Assert.Equal(z.Min(), range.RangeImageInfo.minValue, 3);
                Assert.Equal(z.Max(), range.RangeImageInfo.maxValue, 3);
                Assert.True(range.RangeImageInfo.maxValue > range.RangeImageInfo.minValue);

                SciCam.SCI_CAM_SL3D_DATA left = new SciCam.SCI_CAM_SL3D_DATA(), right = new SciCam.SCI_CAM_SL3D_DATA(), plain = new SciCam.SCI_CAM_SL3D_DATA();
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadSL3DGetData(payload, Target.SciCam_payload_SL_Striped_2D_Left, ref left));
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadSL3DGetData(payload, Target.SciCam_payload_SL_Striped_2D_Right, ref right));
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadSL3DGetData(payload, Target.SciCam_payload_SL_2D, ref plain));
                Assert.Equal(new object[] { DataType.SciCam_Payload_DataType_UCHAR, 1u, SciCam.SciCamPixelType.Mono8 }, new object[] { left.dataType, left.step, left.pixelFormat });
                // The plain 2D target returns the same pointer as the left image.
                Assert.Equal(left.data, plain.data);
                // The left and right Mono8 images, each 640 * 480 bytes at a step of 1, must
                // differ.
                Assert.NotEqual(OpenCamera.Bytes(left.data, 640 * 480), OpenCamera.Bytes(right.data, 640 * 480));
                cam.Dev.FreePayload(payload);
            }
        }

        [Fact]
        public void ThreeDRulesRefuseOtherCamerasTypesAndTargets()
        {
            // Three handles are open at once; the nested usings dispose them in reverse order.
            using (OpenCamera area = new OpenCamera(OpenCamera.Usb2D))
            using (OpenCamera profile = new OpenCamera(OpenCamera.LaserProfile))
            using (OpenCamera striped = new OpenCamera(OpenCamera.StructuredLight))
            {
                // A non-laser camera refuses the laser grab modes with SCI_ERR_CAMERA_NOT_SUPPORT.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NOT_SUPPORT, area.Dev.LP3D_SetGrabType(Mode.SciCam_GrabMode_LP3D_Contour));
                IntPtr payload = Profile(profile, Mode.SciCam_GrabMode_LP3D_Contour);
                Assert.Equal(SciCam.SCI_ERR_CAMERA_ALREADY_GRABBING, profile.Dev.LP3D_SetGrabType(Mode.SciCam_GrabMode_LP3D_Image));
                // FLOAT is refused by the allocating contour call, which returns a null pointer,
                // while DOUBLE is refused by the caller-buffer variant with an error code.
                Assert.Equal(IntPtr.Zero, SciCam.PayloadLP3DGetContourManualFree(payload, DataType.SciCam_Payload_DataType_FLOAT, 0));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_IMAGE_TYPE_NOT_SUPPORT, SciCam.PayloadLP3DGetContour(payload, DataType.SciCam_Payload_DataType_DOUBLE, Marshal.AllocHGlobal(8 * 512), IntPtr.Zero));
                profile.Dev.FreePayload(payload);

                striped.Dev.StartGrabbing();
                payload = striped.Grab();
                SciCam.SCI_CAM_SL3D_DATA data = new SciCam.SCI_CAM_SL3D_DATA();
                // A striped device refuses the speckle target.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_IMAGE_TYPE_NOT_SUPPORT, SciCam.PayloadSL3DGetData(payload, Target.SciCam_payload_SL_Speckle_3D, ref data));
                long points = 0;
                // Laser-profile queries are refused on a structured-light payload.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_IMAGE_TYPE_NOT_SUPPORT, SciCam.PayloadLP3DGetPointCounts(payload, ref points));
                striped.Dev.FreePayload(payload);
            }
        }
    }
}
