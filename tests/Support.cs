/*
 * Supplies the test fixtures for the camera SDK and the demo form. OpenCamera discovers devices
 * across all transport types, creates and opens the one at a given discovery position, and saves
 * its feature settings to a temporary file. On Dispose it stops grabbing, loads those settings
 * back, then closes and deletes the device. DemoWindow shows Form1, reads its private fields by
 * reflection, and presses its buttons. It pumps the message loop after each action so the form's
 * handlers run before the test checks anything. Its Dispose undoes through the form's own buttons
 * whatever the test left grabbing or open.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ObvaRix.Net;
using Xunit;

// One native SDK stand-in serves the whole process, and a camera opens through one handle at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BaseDemo.Tests
{
    /// <summary>A camera of the stand-in, found by discovery position, created and opened; closed and deleted on Dispose.</summary>
    sealed class OpenCamera : IDisposable
    {
        /// <summary>
        /// Positions in the list returned by discovery with the all-types mask; the constructor
        /// uses them as indexes into that list.
        /// </summary>
        public const int GigE2D = 0, CoaXPress = 1, Usb2D = 2, LaserProfile = 3, StructuredLight = 4, CameraLinkPort0 = 5, CameraLinkPort1 = 6;

        /// <summary>
        /// Each instance owns this handle, and Dispose closes and deletes it.
        /// </summary>
        public readonly SciCam Dev = new SciCam();
        public SciCam.SCI_DEVICE_INFO Info;

        /// <summary>
        /// With open false the device is only created, so m_saved stays false and Dispose skips the
        /// settings reload.
        /// </summary>
        public OpenCamera(int index, bool open = true)
        {
            Info = Discover((uint)SciCam.SciCamTLType.SciCam_TLType_All).pDevInfo[index];
            Assert.Equal(SciCam.OBVARIX_OK, Dev.CreateDevice(ref Info));
            if (open)
            {
                Assert.Equal(SciCam.OBVARIX_OK, Dev.OpenDevice());
                // Short-circuit evaluation means FeatureSave is never called for CameraLinkPort1;
                // m_saved is true only when a save actually succeeded, so Dispose never loads a
                // file that was not written.
                m_saved = index != CameraLinkPort1 && Dev.FeatureSave(m_settings) == SciCam.OBVARIX_OK;
            }
        }

        /// <summary>
        /// GetTempFileName creates an empty file on disk, so Dispose deletes it even when nothing
        /// was saved.
        /// </summary>
        private readonly string m_settings = System.IO.Path.GetTempFileName();
        private bool m_saved;

        public static SciCam.SCI_DEVICE_INFO_LIST Discover(uint mask)
        {
            SciCam.SCI_DEVICE_INFO_LIST list = new SciCam.SCI_DEVICE_INFO_LIST();
            Assert.Equal(SciCam.OBVARIX_OK, SciCam.DiscoveryDevices(ref list, mask));
            return list;
        }

        /// <summary>
        /// The SDK fills the pointer; the caller releases the payload with FreePayload.
        /// </summary>
        public IntPtr Grab()
        {
            IntPtr payload = IntPtr.Zero;
            Assert.Equal(SciCam.OBVARIX_OK, Dev.Grab(ref payload));
            return payload;
        }

        public SciCam.SCI_CAM_PAYLOAD_ATTRIBUTE Attribute(IntPtr payload)
        {
            SciCam.SCI_CAM_PAYLOAD_ATTRIBUTE attr = new SciCam.SCI_CAM_PAYLOAD_ATTRIBUTE();
            Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadGetAttribute(payload, ref attr));
            return attr;
        }

        /// <summary>
        /// Copies count bytes from unmanaged memory; the caller must keep count within the buffer.
        /// </summary>
        public static byte[] Bytes(IntPtr data, int count)
        {
            byte[] bytes = new byte[count];
            Marshal.Copy(data, bytes, 0, count);
            return bytes;
        }

        /// <summary>Stops grabbing, puts the camera's settings back, closes and deletes it.</summary>
        public void Dispose()
        {
            // Grabbing is stopped before settings are loaded and the device is closed.
            if (Dev.IsGrabbing())
            {
                Dev.StopGrabbing();
            }
            if (m_saved)
            {
                Dev.FeatureLoad(m_settings);
            }
            Dev.CloseDevice();
            Dev.DeleteDevice();
            System.IO.File.Delete(m_settings);
        }
    }

    /// <summary>Form1 as Main builds it, shown, with its controls and fields reached by name.</summary>
    sealed class DemoWindow : IDisposable
    {
        public readonly Form1 Form = new Form1();

        /// <summary>
        /// Pumping for 200 ms lets the form's show-time handlers finish before a test touches its
        /// controls.
        /// </summary>
        public DemoWindow()
        {
            Form.Show();
            Pump(200);
        }

        public T Get<T>(string name)
        {
            // Reads a private instance field by name; a misspelled name yields a null FieldInfo
            // and a NullReferenceException, and a wrong T throws InvalidCastException.
            return (T)typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
        }

        /// <summary>
        /// The field is read on each access, so this always reflects the handle the form currently
        /// holds.
        /// </summary>
        public SciCam Camera { get { return Get<SciCam>("m_currentDev"); } }

        public Cognex.VisionPro.ICogImage Shown { get { return Get<Cognex.VisionPro.Display.CogDisplay>("cogDisplayImage").Image; } }

        /// <summary>Opens the camera at this box position; its settings are put back on Dispose.</summary>
        public void Open(int index)
        {
            Get<ComboBox>("comboBox_devList").SelectedIndex = index;
            Click("button_open");
            // Saving right after opening captures the settings that Dispose loads back before it
            // closes.
            Assert.Equal(SciCam.OBVARIX_OK, Camera.FeatureSave(m_settings));
        }

        private readonly string m_settings = System.IO.Path.GetTempFileName();

        public void Click(string button)
        {
            ButtonBase b = Get<ButtonBase>(button);
            Assert.True(b.Enabled, button + " is disabled");
            // Radio buttons are checked, which raises their CheckedChanged handler; any other
            // control is cast to Button, so a CheckBox would throw here.
            if (b is RadioButton)
            {
                ((RadioButton)b).Checked = true;
            }
            else
            {
                ((Button)b).PerformClick();
            }
            Pump(50);
        }

        public static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The do-while processes messages at least once, even for zero milliseconds, sleeping
            // 10 ms between passes.
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (watch.ElapsedMilliseconds < milliseconds);
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Fails after 5000 ms; between checks it pumps for about 20 ms.
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out waiting for " + what);
                Pump(20);
            }
        }

        public void Dispose()
        {
            // Stops grabbing first, then loads the settings while the camera is still open, then
            // closes it through the form.
            if (Get<bool>("m_bStartGrabbing"))
            {
                Click("button_stopGrabbing");
            }
            if (Get<bool>("m_bDeviceOpened"))
            {
                Camera.FeatureLoad(m_settings);
                Click("button_close");
            }
            System.IO.File.Delete(m_settings);
            Form.Close();
            Form.Dispose();
        }
    }
}
