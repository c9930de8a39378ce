/*
 * Drives a USB camera through OpenCamera and the SciCam payload API to check image conversion,
 * bitmap export, file saving and AVI recording. Each test opens the camera in a using block, then
 * picks a pixel format and starts grabbing through Frame. Most tests then take the payload's image
 * pointer and attribute and compare converted output with the raw bytes that Raw copies out.
 * Buffers from PayloadConvertImageManualFree are released with FreeData, and payloads with
 * FreePayload. Chunks walks the RIFF layout of a recorded file, so the recording test can check
 * chunk order, frame counts and index offsets.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using ObvaRix.Net;
using Xunit;
using Pixel = ObvaRix.Net.SciCam.SciCamPixelType;

namespace BaseDemo.Tests
{
    public class ImageTests
    {
        /// <summary>Grabs one frame of the USB camera in the given format.</summary>
        static IntPtr Frame(OpenCamera cam, string format)
        {
            // The format has to be set before StartGrabbing, because NodeTests expects PixelFormat
            // writes to be refused while grabbing.
            Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.SetEnumValueByString("PixelFormat", format));
            cam.Dev.StartGrabbing();
            return cam.Grab();
        }

        /// <summary>
        /// Copies the first bytes bytes of the payload's image. Callers size the copy from width,
        /// height and bytes per pixel, for example 640*480*2 for Mono12, which stores each pixel in
        /// two bytes, low byte first.
        /// </summary>
        static byte[] Raw(IntPtr payload, int bytes)
        {
            IntPtr image = IntPtr.Zero;
            Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadGetImage(payload, ref image));
            return OpenCamera.Bytes(image, bytes);
        }

        /// <summary>
        /// Converts src into a newly allocated buffer, copies it into a managed array and frees the
        /// buffer with FreeData. An algorithm below zero selects the overload without an algorithm
        /// argument. The copy length is 640*480*3 for RGB8 and 640*480 for any other output, so it
        /// fits only the 640x480 frames these tests grab.
        /// </summary>
        static byte[] Convert(SciCam.SCI_CAM_IMAGE_ATTRIBUTE attr, IntPtr src, Pixel outType, bool zoom, int algorithm = -1)
        {
            IntPtr converted = algorithm < 0 ? SciCam.PayloadConvertImageManualFree(ref attr, src, outType, zoom)
                : SciCam.PayloadConvertImageManualFree(ref attr, src, outType, zoom, algorithm);
            Assert.NotEqual(IntPtr.Zero, converted);
            byte[] bytes = OpenCamera.Bytes(converted, 640 * 480 * (outType == Pixel.RGB8 ? 3 : 1));
            SciCam.FreeData(converted);
            return bytes;
        }

        [Theory]
        [InlineData("Mono8")]
        [InlineData("Mono12")]
        [InlineData("BayerRG8")]
        [InlineData("RGB8")]
        public void EachCameraFormatConvertsToMono8AndRgb8(string format)
        {
            using (OpenCamera cam = new OpenCamera(OpenCamera.Usb2D))
            {
                IntPtr payload = Frame(cam, format);
                SciCam.SCI_CAM_IMAGE_ATTRIBUTE attr = cam.Attribute(payload).imgAttr;
                IntPtr src = IntPtr.Zero;
                SciCam.PayloadGetImage(payload, ref src);
                // Whatever the source format, a full 640x480 frame needs one byte per pixel as
                // Mono8 and three as RGB8.
                Assert.Equal(640 * 480, SciCam.PayloadGetConvertImageSize(ref attr, src, Pixel.Mono8));
                Assert.Equal(640 * 480 * 3, SciCam.PayloadGetConvertImageSizeEx(ref attr, src, Pixel.RGB8));
                byte[] mono = Convert(attr, src, Pixel.Mono8, true), rgbOut = Convert(attr, src, Pixel.RGB8, true);
                // i = 7*640+5 = 4485, the row-major index of pixel (5,7). The RGB arrays use 3*i
                // for the same pixel.
                int i = 7 * 640 + 5;
                switch (format)
                {
                    case "Mono8":
                        byte[] raw8 = Raw(payload, 640 * 480);
                        // Mono8 converts to Mono8 unchanged, and RGB8 output repeats the grey
                        // value in all three channels.
                        Assert.Equal(raw8, mono);
                        Assert.Equal(new[] { raw8[i], raw8[i], raw8[i] }, new[] { rgbOut[3 * i], rgbOut[3 * i + 1], rgbOut[3 * i + 2] });
                        break;
                    case "Mono12":
                        byte[] raw16 = Raw(payload, 640 * 480 * 2);
                        // Mono12 samples are two bytes, low byte first. With zoom true the 12-bit
                        // value is shifted down four bits, so 2748 (0x0ABC) becomes 171. With zoom
                        // false it is clamped instead, so 2748 becomes 255.
                        int value = raw16[2 * i] | raw16[2 * i + 1] << 8;
                        Assert.Equal(value >> 4, mono[i]);
                        Assert.Equal(Math.Min(value, 255), Convert(attr, src, Pixel.Mono8, false)[i]);
                        break;
                    case "RGB8":
                        byte[] rgb = Raw(payload, 640 * 480 * 3);
                        // RGB8 passes through to RGB8 unchanged. Grey uses integer weights 77, 150
                        // and 29, which sum to 256, and adds 128 to round before the shift: pure
                        // red 255 gives (19635 + 128) >> 8 = 77.
                        Assert.Equal(new[] { rgb[3 * i], rgb[3 * i + 1], rgb[3 * i + 2] }, new[] { rgbOut[3 * i], rgbOut[3 * i + 1], rgbOut[3 * i + 2] });
                        Assert.Equal((77 * rgb[3 * i] + 150 * rgb[3 * i + 1] + 29 * rgb[3 * i + 2] + 128) >> 8, mono[i]);
                        break;
                    default:
                        // RGGB: the 2x2 cell by default, the 3x3 neighbourhood with algorithm 1
                        Func<int, int, int> at = (x, y) => Raw(payload, 640 * 480)[y * 640 + x];
                        // Default demosaicing of pixel (0,0) takes red from the pixel itself and
                        // blue from (1,1). Green is the rounded mean of the two green neighbours:
                        // 10 and 13 give (23 + 1) / 2 = 12.
                        Assert.Equal(new[] { at(0, 0), (at(1, 0) + at(0, 1) + 1) / 2, at(1, 1) }, new int[] { rgbOut[0], rgbOut[1], rgbOut[2] });
                        byte[] bilinear = Convert(attr, src, Pixel.RGB8, true, 1);
                        // p is the byte offset of pixel (1,1), which is index 641 times three
                        // channels. In an RGGB pattern that pixel is a blue site.
                        int p = 641 * 3;
                        Assert.Equal(at(1, 1), bilinear[p + 2]);
                        // Green averages the four edge neighbours and red the four diagonal ones.
                        // Each sum adds 2 so that /4 rounds to nearest: greens 10, 11, 12 and 13
                        // give 48 / 4 = 12.
                        Assert.Equal((at(1, 0) + at(0, 1) + at(2, 1) + at(1, 2) + 2) / 4, bilinear[p + 1]);
                        Assert.Equal((at(0, 0) + at(2, 0) + at(0, 2) + at(2, 2) + 2) / 4, bilinear[p]);
                        break;
                }
                cam.Dev.FreePayload(payload);
            }
        }

        [Fact]
        public void ConversionRulesForSizesTypesAndAlgorithms()
        {
            using (OpenCamera cam = new OpenCamera(OpenCamera.Usb2D))
            {
                IntPtr payload = Frame(cam, "RGB8"), src = IntPtr.Zero;
                SciCam.PayloadGetImage(payload, ref src);
                SciCam.SCI_CAM_IMAGE_ATTRIBUTE attr = cam.Attribute(payload).imgAttr;
                long size = 0;
                // A null buffer with size 0 works as a size query. The call succeeds and writes
                // the needed byte count, 921600 for RGB8.
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadConvertImage(ref attr, src, Pixel.RGB8, IntPtr.Zero, ref size, true));
                Assert.Equal(640 * 480 * 3, size);
                IntPtr small = System.Runtime.InteropServices.Marshal.AllocHGlobal(100);
                size = 100;
                // A 100-byte buffer is too small for Mono8. The call fails but still reports the
                // needed 307200 bytes through size.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_INSUFFICIENT_MEMORY_LENGTH, SciCam.PayloadConvertImage(ref attr, src, Pixel.Mono8, small, ref size, true));
                Assert.Equal(640 * 480, size);
                // BGR8 output is refused here. Mono16 is refused by a null return from the
                // allocating call, and algorithm 2 is rejected as an invalid parameter by the Ex
                // call.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_IMAGE_TYPE_NOT_SUPPORT, SciCam.PayloadConvertImage(ref attr, src, Pixel.BGR8, small, ref size, true));
                Assert.Equal(IntPtr.Zero, SciCam.PayloadConvertImageManualFree(ref attr, src, Pixel.Mono16, true));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_PARAM_INVALID, SciCam.PayloadConvertImageEx(ref attr, src, Pixel.Mono8, IntPtr.Zero, ref size, true, 2));
                System.Runtime.InteropServices.Marshal.FreeHGlobal(small);
                cam.Dev.FreePayload(payload);
            }
        }

        [Theory]
        [InlineData("Mono12", PixelFormat.Format8bppIndexed)]
        [InlineData("RGB8", PixelFormat.Format24bppRgb)]
        public void PayloadToBitmapKeepsGreyAndColourOnPaddedRows(string format, PixelFormat expected)
        {
            using (OpenCamera cam = new OpenCamera(OpenCamera.Usb2D))
            {
                // 638 pixels: bitmap rows are padded to 640 bytes for grey and 1916 for colour
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.SetIntValue("Width", 638));
                IntPtr payload = Frame(cam, format);
                Bitmap bitmap = null;
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadToBitmap(payload, ref bitmap));
                // Mono12 comes back as an 8-bit indexed bitmap and RGB8 as a 24-bit bitmap.
                Assert.Equal(expected, bitmap.PixelFormat);
                Color c = bitmap.GetPixel(5, 7);
                // The raw payload has no row padding, so its index uses the 638-pixel width: pixel
                // (5,7) is 7*638+5 = 4471. GetPixel handles the padded bitmap stride itself.
                int i = 7 * 638 + 5;
                if (format == "RGB8")
                {
                    byte[] rgb = Raw(payload, 638 * 480 * 3);
                    Assert.Equal(new[] { rgb[3 * i], rgb[3 * i + 1], rgb[3 * i + 2] }, new[] { c.R, c.G, c.B });
                }
                else
                {
                    byte[] raw16 = Raw(payload, 638 * 480 * 2);
                    // The grey bitmap holds the Mono12 value shifted down four bits, the same
                    // result as zoomed conversion, and the test expects equal R, G and B.
                    Assert.Equal((raw16[2 * i] | raw16[2 * i + 1] << 8) >> 4, c.R);
                    Assert.True(c.R == c.G && c.G == c.B);
                }
                cam.Dev.FreePayload(payload);
            }
        }

        [Fact]
        public void SaveImageWritesEachFileTypeByItsExtension()
        {
            // A GUID in the folder name keeps separate runs apart. The folder is deleted with its
            // contents at the end of the test.
            string folder = Path.Combine(Path.GetTempPath(), "SciCamSave" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (OpenCamera cam = new OpenCamera(OpenCamera.Usb2D))
            {
                IntPtr payload = Frame(cam, "BayerRG8"), src = IntPtr.Zero;
                SciCam.PayloadGetImage(payload, ref src);
                SciCam.SCI_CAM_IMAGE_ATTRIBUTE attr = cam.Attribute(payload).imgAttr;
                IntPtr rgbOut = SciCam.PayloadConvertImageManualFree(ref attr, src, Pixel.RGB8, true);
                // Copies the first nine RGB pixels of row 0. Pixel 8 has red at byte 24 and blue
                // at byte 26.
                byte[] expected = OpenCamera.Bytes(rgbOut, 3 * 9);
                foreach (string ext in new[] { "bmp", "jpg", "tiff", "png" })
                {
                    string file = Path.Combine(folder, "frame." + ext);
                    Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadSaveImage(file, Pixel.RGB8, rgbOut, 640, 480));
                    using (Bitmap saved = new Bitmap(file))
                    {
                        Assert.Equal(new Size(640, 480), saved.Size);
                        Color c = saved.GetPixel(8, 0);
                        // JPEG is lossy, so its channels may differ by up to 16. The other formats
                        // must match exactly.
                        int tolerance = ext == "jpg" ? 16 : 0;
                        Assert.InRange(c.R - expected[24], -tolerance, tolerance);
                        Assert.InRange(c.B - expected[26], -tolerance, tolerance);
                    }
                }
                // Mono12 cannot be saved, a .gif extension is refused, and a path into a folder
                // that does not exist fails to create the file.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_IMAGE_TYPE_NOT_SUPPORT, SciCam.PayloadSaveImage(Path.Combine(folder, "a.png"), Pixel.Mono12, rgbOut, 640, 480));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_IMAGE_CREATE_FAILED, SciCam.PayloadSaveImage(Path.Combine(folder, "a.gif"), Pixel.RGB8, rgbOut, 640, 480));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_IMAGE_CREATE_FAILED, SciCam.PayloadSaveImage(Path.Combine(folder, "no", "a.png"), Pixel.RGB8, rgbOut, 640, 480));
                SciCam.FreeData(rgbOut);
                cam.Dev.FreePayload(payload);
            }
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Builds AVI settings for 480-row RGB8 frames at 10 frames per second. Tests vary width
        /// and quality to reach the checks made by StartRecord and InputOneFrame.
        /// </summary>
        static SciCam.SCI_RECORD_INFO Recording(string path, uint width = 640, uint quality = 80)
        {
            return new SciCam.SCI_RECORD_INFO
            {
                pixelType = Pixel.RGB8, width = width, height = 480, frameRate = 10, quality = quality,
                formatType = SciCam.SciRecordFormatType.SciRecordFormatType_AVI, strFilePath = path,
            };
        }

        /// <summary>The RIFF chunks from start, which must end exactly at end.</summary>
        static string Chunks(byte[] riff, int start, int end)
        {
            StringBuilder names = new StringBuilder();
            // Each chunk is a four-character ID, a 32-bit size and a body padded to an even
            // length, so a size of 5 advances pos by 8 + 6 = 14. The assertion requires each
            // chunk's unpadded end to stay within end, and fails if the sizes do not tile the
            // range.
            for (int pos = start; pos < end; pos += 8 + ((BitConverter.ToInt32(riff, pos + 4) + 1) & ~1))
            {
                names.Append(names.Length > 0 ? " " : "").Append(Encoding.ASCII.GetString(riff, pos, 4));
                Assert.True(pos + 8 + BitConverter.ToInt32(riff, pos + 4) <= end);
            }
            return names.ToString();
        }

        [Fact]
        public void RecordingWritesAnAviHoldingEveryFrame()
        {
            string file = Path.GetTempFileName();
            using (OpenCamera cam = new OpenCamera(OpenCamera.Usb2D))
            {
                // Recording starts before the format is set. Each frame passed to InputOneFrame is
                // then added, and StopReCord finishes the file that the test reads afterwards.
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.StartRecord(Recording(file)));
                // Sets BayerRG8 and starts grabbing. The loop below grabs the three frames that
                // get recorded.
                Frame(cam, "BayerRG8");
                for (int i = 0; i < 3; i++)
                {
                    IntPtr payload = cam.Grab();
                    Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.InputOneFrame(payload));
                    cam.Dev.FreePayload(payload);
                }
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.StopReCord());
            }
            byte[] avi = File.ReadAllBytes(file);
            File.Delete(file);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(avi, 0, 4));
            // The RIFF size counts every byte after the 8-byte ID and size fields.
            Assert.Equal(avi.Length - 8, BitConverter.ToInt32(avi, 4));
            Assert.Equal("AVI ", Encoding.ASCII.GetString(avi, 8, 4));
            // At the top level come the header LIST, the movi LIST and the idx1 index. The header
            // LIST has its ID at 12, size at 16 and form type at 20, so its chunks start at 24. It
            // ends at 212, where the movi LIST begins.
            Assert.Equal("LIST LIST idx1", Chunks(avi, 12, avi.Length));
            Assert.Equal("avih LIST", Chunks(avi, 24, 212));
            // Since the stream LIST's chunks start at 100, that LIST begins at 88, which means
            // avih spans 24 to 88.
            Assert.Equal("strh strf", Chunks(avi, 100, 212));
            // avih data starts at 32, and total frames is its fifth 32-bit field, at 32 + 16 = 48.
            Assert.Equal(3, BitConverter.ToInt32(avi, 48)); // avih total frames
            // strh data starts at 108, and its length field sits 32 bytes in, at 140.
            Assert.Equal(3, BitConverter.ToInt32(avi, 140)); // strh length
            // idx1 comes last in the file: an 8-byte header followed by three 16-byte entries.
            // movi = 220 is the position of the movi form type, which is where AVI index offsets
            // are measured from.
            int index = avi.Length - 3 * 16 - 8, movi = 220;
            Assert.Equal("idx1", Encoding.ASCII.GetString(avi, index, 4));
            for (int i = 0; i < 3; i++)
            {
                // Each index entry holds ID, flags, offset and length, so the offset is 8 bytes
                // into the entry.
                int offset = BitConverter.ToInt32(avi, index + 8 + 16 * i + 8);
                Assert.Equal("00dc", Encoding.ASCII.GetString(avi, movi + offset, 4));
                // Each frame is a 00dc chunk whose body opens with 0xFF 0xD8, the JPEG
                // start-of-image marker.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { avi[movi + offset + 8], avi[movi + offset + 9] });
            }
        }

        [Fact]
        public void RecordingRefusesBadSettingsFramesAndOrder()
        {
            string file = Path.GetTempFileName();
            using (OpenCamera cam = new OpenCamera(OpenCamera.Usb2D))
            {
                IntPtr payload = Frame(cam, "Mono8");
                // Before StartRecord, both InputOneFrame and StopReCord report a function
                // conflict.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_FUNCTION_CONFLICT, cam.Dev.InputOneFrame(payload));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_FUNCTION_CONFLICT, cam.Dev.StopReCord());
                // StartRecord refuses quality 0 and an undefined format type.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_PARAM_INVALID, cam.Dev.StartRecord(Recording(file, 640, 0)));
                SciCam.SCI_RECORD_INFO undefined = Recording(file);
                undefined.formatType = SciCam.SciRecordFormatType.SciRecordFormatType_Undefined;
                Assert.Equal(SciCam.SCI_ERR_CAMERA_PARAM_INVALID, cam.Dev.StartRecord(undefined));
                // A 320-wide RGB8 recording starts. The grabbed 640-wide Mono8 frame does not
                // match those settings and is refused with an image-format error, yet stopping
                // still succeeds.
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.StartRecord(Recording(file, 320)));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_IMAGE_FORMAT, cam.Dev.InputOneFrame(payload));
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.StopReCord());
                cam.Dev.FreePayload(payload);
            }
            File.Delete(file);
        }
    }
}
