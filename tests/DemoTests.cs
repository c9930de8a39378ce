using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cognex.VisionPro;
using ObvaRix.Net;
using Xunit;

namespace BaseDemo.Tests
{
    /// <summary>The demo window, driven through its own controls as a user would.</summary>
    public class DemoTests
    {
        static string[] Items(ComboBox box)
        {
            return box.Items.Cast<object>().Select(o => o.ToString()).ToArray();
        }

        static long EnumValue(SciCam camera, string node)
        {
            SciCam.SCI_NODE_VAL_ENUM value = new SciCam.SCI_NODE_VAL_ENUM();
            Assert.Equal(SciCam.OBVARIX_OK, camera.GetEnumValue(node, ref value));
            return value.nVal;
        }

        [Fact]
        public void StartListsTheGigEAndUsbCamerasAndASecondSearchDoesNotDoubleThem()
        {
            using (DemoWindow w = new DemoWindow())
            {
                ComboBox devices = w.Get<ComboBox>("comboBox_devList");
                // Indices are discovery positions, not list positions. Only GigE and USB3 cameras
                // are listed, so the CoaXPress camera at 1 and the Camera Link ports at 5 and 6
                // leave gaps.
                string[] expected =
                {
                    "[0] GigE: SIM-GE-2D (simulated)(SIMGE2D001)----[127.0.0.1]",
                    "[2] U3V: SIM-U3-2D (simulated)(SIMU32D001)",
                    "[3] GigE: SIM-GE-LP3D (simulated)(SIMGELP001)----[127.0.0.4]",
                    "[4] GigE: SIM-GE-SL3D (simulated)(SIMGESL001)----[127.0.0.5]",
                };
                Assert.Equal(expected, Items(devices));
                Assert.Equal(0, devices.SelectedIndex);
                Assert.True(w.Get<Button>("button_open").Enabled);

                // A second search must empty the list before refilling it, or every entry would
                // appear twice.
                w.Click("button_search");
                Assert.Equal(expected, Items(devices));
            }
        }

        [Fact]
        public void OpenFillsFormatsModeAndParametersAndCloseLetsItOpenAgain()
        {
            using (DemoWindow w = new DemoWindow())
            {
                // Index 1 is the second listed entry, the U3V camera at discovery position 2, as
                // the serial below confirms.
                w.Open(1);
                SciCam.SCI_NODE_VAL_STRING serial = new SciCam.SCI_NODE_VAL_STRING();
                Assert.Equal(SciCam.OBVARIX_OK, w.Camera.GetStringValue("DeviceSerialNumber", ref serial));
                Assert.Equal("SIMU32D001", serial.val);
                ComboBox formats = w.Get<ComboBox>("comboBox_pixelFormat");
                Assert.Equal(new[] { "Mono8", "Mono12", "BayerRG8", "RGB8" }, Items(formats));
                Assert.Equal("Mono8", formats.SelectedItem);
                Assert.True(w.Get<RadioButton>("radioButton_continusMode").Checked);
                Assert.Equal("10000", w.Get<TextBox>("textBox_exposure").Text);
                Assert.Equal("0", w.Get<TextBox>("textBox_gain").Text);
                Assert.Equal("30", w.Get<TextBox>("textBox_frameRate").Text);

                w.Click("button_close");
                Assert.False(w.Camera.IsDeviceOpen());
                Assert.False(w.Get<Button>("button_close").Enabled);
                w.Click("button_open");
                // The private flag is read directly, so it must follow the button as well as the
                // SDK state.
                Assert.True(w.Get<bool>("m_bDeviceOpened"));
                Assert.True(w.Camera.IsDeviceOpen());
            }
        }

        [Fact]
        public void ChoosingAFormatAndTheTriggerModesWriteThemToTheCamera()
        {
            using (DemoWindow w = new DemoWindow())
            {
                w.Open(0);
                w.Get<ComboBox>("comboBox_pixelFormat").SelectedItem = "RGB8";
                Assert.Equal((long)SciCam.SciCamPixelType.RGB8, EnumValue(w.Camera, "PixelFormat"));

                w.Click("radioButton_triggerMode");
                Assert.Equal(1, EnumValue(w.Camera, "TriggerMode"));
                Assert.Equal(0, EnumValue(w.Camera, "TriggerSource"));
                Assert.True(w.Get<CheckBox>("checkBox_softwareTrigger").Checked);
                Assert.True(w.Get<Button>("button_execute").Enabled);

                w.Click("radioButton_continusMode");
                Assert.Equal(0, EnumValue(w.Camera, "TriggerMode"));
                Assert.False(w.Get<CheckBox>("checkBox_softwareTrigger").Checked);
            }
        }

        [Fact]
        public void SetParameterWritesWholeAndDecimalNumbersAndGetParameterShowsThemWithTheFrameRate()
        {
            using (DemoWindow w = new DemoWindow())
            {
                w.Open(0);
                TextBox exposure = w.Get<TextBox>("textBox_exposure"), gain = w.Get<TextBox>("textBox_gain"), rate = w.Get<TextBox>("textBox_frameRate");
                exposure.Text = "50000";
                gain.Text = "6";
                w.Click("button_setParameter");
                // The boxes are emptied first so that the values below can only have come back
                // from the camera.
                exposure.Text = gain.Text = rate.Text = "";
                w.Click("button_getParameter");
                // The frame rate is never written here. It is read back, and has dropped from the
                // 30 seen after opening to 20 with the longer exposure.
                Assert.Equal(new[] { "50000", "6", "20" }, new[] { exposure.Text, gain.Text, rate.Text });

                exposure.Text = "1500.5";
                gain.Text = "2.5";
                w.Click("button_setParameter");
                exposure.Text = gain.Text = "";
                w.Click("button_getParameter");
                // Fractions must survive the round trip, so the values are parsed and shown as
                // floating-point numbers, not integers.
                Assert.Equal(new[] { "1500.5", "2.5" }, new[] { exposure.Text, gain.Text });
            }
        }

        static Color Pixel(ICogImage image, int x, int y)
        {
            using (Bitmap bitmap = image.ToBitmap())
            {
                return bitmap.GetPixel(x, y);
            }
        }

        /// <summary>
        /// The byte cast wraps the difference into 0..255, so a fall reads as a large step: from 74
        /// to 10 gives -64, which becomes 192.
        /// </summary>
        static int Step(int to, int from)
        {
            return (byte)(to - from);
        }

        /// <summary>
        /// -1 marks a colour format, which is checked by channel steps instead of a grey step. A
        /// width of 638 makes an RGB8 row 1914 bytes, while a 24bpp Bitmap row is padded to 1916.
        /// </summary>
        [Theory]
        [InlineData("Mono8", 40, 640)]
        [InlineData("Mono12", 10, 640)]
        [InlineData("BayerRG8", -1, 640)]
        [InlineData("RGB8", -1, 638)]
        public void LiveViewShowsMovingFramesInTheirColoursUntilStopped(string format, int greyStepOver40Pixels, int width)
        {
            using (DemoWindow w = new DemoWindow())
            {
                w.Open(0);
                Assert.Equal(SciCam.OBVARIX_OK, w.Camera.SetIntValue("Width", width));
                w.Get<ComboBox>("comboBox_pixelFormat").SelectedItem = format;
                w.Click("button_startGrabbing");
                DemoWindow.WaitFor(() => w.Shown != null, "a frame");
                ICogImage first = w.Shown;
                DemoWindow.WaitFor(() => w.Shown != first, "the next frame");
                // The same point must change between frames, so a frame repainted without new data
                // fails.
                Assert.NotEqual(Pixel(first, 0, 0), Pixel(w.Shown, 0, 0));

                Color origin = Pixel(first, 0, 0), right = Pixel(first, 160, 0), down = Pixel(first, 0, 120);
                if (greyStepOver40Pixels > 0)
                {
                    Assert.IsType<CogImage8Grey>(first);
                    // A grey image must paint all three channels from the one plane.
                    Assert.True(origin.R == origin.G && origin.G == origin.B);
                    Assert.Equal(greyStepOver40Pixels, Step(Pixel(first, 40, 0).R, origin.R));
                }
                else
                {
                    // Red rises and blue falls along x, green rises down y: a swapped channel shows.
                    Assert.IsType<CogImage24PlanarColor>(first);
                    Assert.Equal(new[] { 64, 0, 192 }, new[] { Step(right.R, origin.R), Step(right.G, origin.G), Step(right.B, origin.B) });
                    Assert.Equal(new[] { 0, 64, 0 }, new[] { Step(down.R, origin.R), Step(down.G, origin.G), Step(down.B, origin.B) });
                }

                w.Click("button_stopGrabbing");
                // Stop must have joined the grab thread by the time the click returns.
                Assert.False(w.Get<Thread>("m_hGrabThread").IsAlive);
                Assert.False(w.Camera.IsGrabbing());
                ICogImage last = w.Shown;
                // UI messages are pumped for a while, so a frame queued just before the stop would
                // still show up and fail the check.
                DemoWindow.Pump(200);
                Assert.Same(last, w.Shown);
            }
        }

        [Fact]
        public void CloseWhileGrabbingStopsFirst()
        {
            using (DemoWindow w = new DemoWindow())
            {
                w.Open(0);
                w.Click("button_startGrabbing");
                DemoWindow.WaitFor(() => w.Shown != null, "a frame");
                // Close must stop grabbing and end the thread before closing the device.
                w.Click("button_close");
                Assert.False(w.Get<Thread>("m_hGrabThread").IsAlive);
                Assert.False(w.Get<bool>("m_bStartGrabbing"));
                Assert.True(w.Get<Button>("button_open").Enabled);
            }
        }

        [Fact]
        public void TriggerModeShowsOneNewFrameForEachExecute()
        {
            using (DemoWindow w = new DemoWindow())
            {
                w.Open(0);
                w.Click("radioButton_triggerMode");
                w.Click("button_startGrabbing");
                // In trigger mode nothing may arrive without Execute, even after waiting.
                DemoWindow.Pump(400);
                Assert.Null(w.Shown);

                w.Click("button_execute");
                DemoWindow.WaitFor(() => w.Shown != null, "the triggered frame");
                ICogImage first = w.Shown;
                // One Execute yields exactly one frame; no second frame may follow on its own.
                DemoWindow.Pump(400);
                Assert.Same(first, w.Shown);

                w.Click("button_execute");
                DemoWindow.WaitFor(() => w.Shown != first, "the second triggered frame");
            }
        }

        [Fact]
        public void EachSaveButtonWritesTheShownFrameToTheCurrentDirectory()
        {
            // A fresh folder per run, so that the file count below sees only this run's files.
            string folder = Path.Combine(Path.GetTempPath(), "BaseDemoSave" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string oldFolder = Environment.CurrentDirectory;
            // Saves go to the current directory, so the test moves it here and restores it in the
            // finally block.
            Environment.CurrentDirectory = folder;
            try
            {
                using (DemoWindow w = new DemoWindow())
                {
                    w.Open(0);
                    w.Click("radioButton_triggerMode");
                    w.Click("button_startGrabbing");
                    string[] buttons = { "button_saveBMP", "button_saveJPG", "button_saveTIFF", "button_savePNG" };
                    string[] extensions = { "bmp", "jpg", "tiff", "png" };
                    for (int i = 0; i < 4; i++)
                    {
                        ICogImage before = w.Shown;
                        // The save is asked for before the frame exists. On the first pass nothing
                        // is shown yet, so the file must come from the frame this Execute makes,
                        // numbered i + 1.
                        w.Click(buttons[i]);
                        w.Click("button_execute");
                        string file = Path.Combine(folder, string.Format("Image_W640_H480_fID{0}.{1}", i + 1, extensions[i]));
                        DemoWindow.WaitFor(() => w.Shown != before && File.Exists(file), file);
                        // Gives the writer time to finish and close the file before it is opened.
                        DemoWindow.Pump(100);
                        using (Bitmap saved = new Bitmap(file))
                        {
                            Assert.Equal(new Size(640, 480), saved.Size);
                            // JPEG is lossy, so only it gets a tolerance; the other formats must
                            // match the shown frame exactly.
                            int tolerance = extensions[i] == "jpg" ? 12 : 0;
                            foreach (Point p in new[] { new Point(0, 0), new Point(320, 240), new Point(639, 479) })
                            {
                                Assert.InRange(saved.GetPixel(p.X, p.Y).G - Pixel(w.Shown, p.X, p.Y).G, -tolerance, tolerance);
                            }
                        }
                    }
                    // Exactly four files: each click saves one frame, never more.
                    Assert.Equal(4, Directory.GetFiles(folder).Length);
                }
            }
            finally
            {
                Environment.CurrentDirectory = oldFolder;
                // This runs after the current directory is restored, because Windows will not
                // delete a process's current directory.
                Directory.Delete(folder, true);
            }
        }
    }
}
