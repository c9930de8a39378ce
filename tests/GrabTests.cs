using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ObvaRix.Net;
using Xunit;
using Strategy = ObvaRix.Net.SciCam.SciCamGrabStrategy;

namespace BaseDemo.Tests
{
    public class GrabTests
    {
        /// <summary>A USB camera grabbing in software-trigger mode, so each frame is made on demand.</summary>
        static OpenCamera Triggered()
        {
            // The camera's trigger settings are written after the helper has opened it.
            OpenCamera cam = new OpenCamera(OpenCamera.Usb2D);
            cam.Dev.SetEnumValueByString("TriggerMode", "On");
            cam.Dev.SetEnumValueByString("TriggerSource", "Software");
            return cam;
        }

        static void Trigger(OpenCamera cam, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.SetCommandValue("TriggerSoftware"));
            }
            // The pause lets the triggered frames reach the buffer before the caller grabs.
            Thread.Sleep(100);
        }

        static ulong GrabId(OpenCamera cam)
        {
            IntPtr payload = cam.Grab();
            ulong id = cam.Attribute(payload).frameID;
            // Every grabbed payload must be freed; GrabId frees it once its id is read.
            Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.FreePayload(payload));
            return id;
        }

        [Fact]
        public void FreeRunFramesAreGrabbedReadAndFreed()
        {
            using (OpenCamera cam = new OpenCamera(OpenCamera.Usb2D))
            {
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.StartGrabbing());
                Assert.True(cam.Dev.IsGrabbing());
                IntPtr first = cam.Grab(), second = cam.Grab();
                SciCam.SCI_CAM_PAYLOAD_ATTRIBUTE a = cam.Attribute(first), b = cam.Attribute(second);
                // Frame ids start at 1 for each grabbing session.
                Assert.Equal(new ulong[] { 1, 2 }, new[] { a.frameID, b.frameID });
                Assert.True(a.isComplete);
                Assert.Equal(SciCam.SciCamPayloadMode.SciCam_PayloadMode_2D, a.payloadMode);
                Assert.Equal(new object[] { 640UL, 480UL, SciCam.SciCamPixelType.Mono8 }, new object[] { a.imgAttr.width, a.imgAttr.height, a.imgAttr.pixelType });
                Assert.True(b.timeStamp > a.timeStamp);

                IntPtr image1 = IntPtr.Zero, image2 = IntPtr.Zero;
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadGetImage(first, ref image1));
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadGetImage(second, ref image2));
                // Successive frames carry different pixels.
                Assert.NotEqual(OpenCamera.Bytes(image1, 640 * 480), OpenCamera.Bytes(image2, 640 * 480));
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.FreePayload(first));
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.FreePayload(second));
                // Freeing a payload twice is refused.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_PARAM_INVALID, cam.Dev.FreePayload(first));

                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.StopGrabbing());
                Assert.False(cam.Dev.IsGrabbing());
            }
        }

        [Fact]
        public async Task StrategiesTakeTheOldestTheNewestOrTheUpcomingFrame()
        {
            using (OpenCamera cam = Triggered())
            {
                cam.Dev.SetGrabTimeout(300);
                cam.Dev.StartGrabbing();
                Trigger(cam, 3);
                // Frames 1, 2 and 3 are queued; the default strategy hands over the oldest, 1.
                Assert.Equal(1UL, GrabId(cam));

                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.SetGrabStrategy(Strategy.SciCam_GrabStrategy_Latest));
                // Starts from another value, so the read proves GetGrabStrategy wrote it.
                Strategy strategy = Strategy.SciCam_GrabStrategy_OneByOne;
                cam.Dev.GetGrabStrategy(ref strategy);
                Assert.Equal(Strategy.SciCam_GrabStrategy_Latest, strategy);
                Trigger(cam, 2);
                // Frames 4 and 5 join 2 and 3. Latest returns 5 and drops the rest, so the next
                // Grab times out after 300 ms.
                Assert.Equal(5UL, GrabId(cam));
                IntPtr payload = IntPtr.Zero;
                Assert.Equal(SciCam.SCI_ERR_CAMERA_GRAB_TIMEOUT, cam.Dev.Grab(ref payload));

                cam.Dev.SetGrabStrategy(Strategy.SciCam_GrabStrategy_Upcoming);
                Trigger(cam, 1);
                Task later = Task.Run(() => { Thread.Sleep(100); cam.Dev.SetCommandValue("TriggerSoftware"); });
                // Upcoming skips the queued frame 6 and waits for frame 7, triggered 100 ms later.
                Assert.Equal(7UL, GrabId(cam));
                // The trigger task must finish before the camera is disposed.
                await later;
            }
        }

        [Fact]
        public void AFullBufferDropsItsOldestFrameAndRaisesFrameSkip()
        {
            List<ulong> skipped = new List<ulong>();
            SciCam.fnOnEventDelegate onEvent = (ref SciCam.SCI_CAM_EVENT evt, IntPtr tag) =>
            {
                if (evt.id == SciCam.SCI_CAM_EVENT_FRAME_SKIP)
                {
                    // For a skip event, the data is the 64-bit id of the dropped frame.
                    lock (skipped) skipped.Add((ulong)Marshal.ReadInt64(evt.data));
                }
            };
            using (OpenCamera cam = Triggered())
            {
                uint count = 0;
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.SetGrabBufferCount(2));
                cam.Dev.GetGrabBufferCount(ref count);
                Assert.Equal(2u, count);
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.RegisterEventCallback(onEvent, IntPtr.Zero));
                cam.Dev.StartGrabbing();
                // The buffer count cannot change while grabbing.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_ALREADY_GRABBING, cam.Dev.SetGrabBufferCount(4));
                Trigger(cam, 4);
                // Four frames in a two-slot buffer: 1 and 2 are dropped, and 3 and 4 remain.
                lock (skipped) Assert.Equal(new ulong[] { 1, 2 }, skipped);
                Assert.Equal(3UL, GrabId(cam));

                Trigger(cam, 1);
                // This discards frame 4 and the new frame 5, so nothing is left to grab.
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.ClearPayloadBuffer());
                cam.Dev.SetGrabTimeout(100);
                IntPtr payload = IntPtr.Zero;
                Assert.Equal(SciCam.SCI_ERR_CAMERA_GRAB_TIMEOUT, cam.Dev.Grab(ref payload));
            }
            // Native code holds only a function pointer; the delegate must outlive the camera, or
            // the GC may collect it while callbacks still fire.
            GC.KeepAlive(onEvent);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void APayloadCallbackGetsTheFramesInsteadOfTheQueue(bool autoFree)
        {
            List<IntPtr> payloads = new List<IntPtr>();
            List<ulong> ids = new List<ulong>();
            SciCam.fnOnPayloadDelegate onPayload = (payload, tag) =>
            {
                SciCam.SCI_CAM_PAYLOAD_ATTRIBUTE attr = new SciCam.SCI_CAM_PAYLOAD_ATTRIBUTE();
                SciCam.PayloadGetAttribute(payload, ref attr);
                lock (ids) { ids.Add(attr.frameID); payloads.Add(payload); }
            };
            using (OpenCamera cam = Triggered())
            {
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.RegisterPayloadCallBack(onPayload, IntPtr.Zero, autoFree));
                cam.Dev.SetGrabTimeout(100);
                cam.Dev.StartGrabbing();
                Trigger(cam, 2);
                IntPtr none = IntPtr.Zero;
                // With a callback registered, frames go to it and never to the queue.
                Assert.Equal(SciCam.SCI_ERR_CAMERA_GRAB_TIMEOUT, cam.Dev.Grab(ref none));
                lock (ids) Assert.Equal(new ulong[] { 1, 2 }, ids);
                uint expected = autoFree ? SciCam.SCI_ERR_CAMERA_PARAM_INVALID : SciCam.OBVARIX_OK;
                // With autoFree the SDK frees each payload after the callback, so freeing again is
                // refused. Without it the caller must free every payload.
                lock (ids) Assert.All(payloads, p => Assert.Equal(expected, cam.Dev.FreePayload(p)));
            }
            GC.KeepAlive(onPayload);
        }

        [Fact]
        public void AttributeExAndChunksCarryTheSettingsTheFrameWasMadeWith()
        {
            using (OpenCamera cam = Triggered())
            {
                cam.Dev.SetFloatValue("ExposureTime", 20000);
                cam.Dev.SetFloatValue("Gain", 3);
                cam.Dev.SetBoolValue("ChunkModeActive", true);
                cam.Dev.StartGrabbing();
                Trigger(cam, 1);
                // Chunks are fixed per frame at trigger time, so only the first frame carries
                // them.
                cam.Dev.SetBoolValue("ChunkModeActive", false);
                Trigger(cam, 1);
                IntPtr withChunks = cam.Grab(), without = cam.Grab();

                SciCam.SCI_CAM_PAYLOAD_ATTRIBUTE_EX ex = new SciCam.SCI_CAM_PAYLOAD_ATTRIBUTE_EX();
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadGetAttributeEx(withChunks, ref ex));
                Assert.Equal(new object[] { 1UL, true, 1u, 20000f, 3f, 640UL, 0UL }, new object[] { ex.frameID, ex.hasChunk, ex.counter, ex.exposure, ex.gain, ex.width, ex.lostPacketCount });
                // The extended timestamp is 32 bits: the low half of the attribute's 64-bit value.
                Assert.Equal((uint)cam.Attribute(withChunks).timeStamp, ex.timeStamp);

                SciCam.SCI_CAM_CHUNK_LIST chunks = new SciCam.SCI_CAM_CHUNK_LIST();
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadGetChunkList(withChunks, ref chunks));
                Assert.Equal(3u, chunks.count);
                // The chunk order is exposure, gain, then the full 64-bit timestamp. Exposure and
                // gain are stored as doubles.
                Assert.Equal(20000.0, BitConverter.Int64BitsToDouble(Marshal.ReadInt64(chunks.chunk[0].data)));
                Assert.Equal(3.0, BitConverter.Int64BitsToDouble(Marshal.ReadInt64(chunks.chunk[1].data)));
                Assert.Equal((long)cam.Attribute(withChunks).timeStamp, Marshal.ReadInt64(chunks.chunk[2].data));
                Assert.Equal(SciCam.OBVARIX_OK, SciCam.PayloadGetChunkList(without, ref chunks));
                Assert.Equal(0u, chunks.count);
                Assert.False(cam.Attribute(without).hasChunk);
                cam.Dev.FreePayload(withChunks);
                cam.Dev.FreePayload(without);
            }
        }

        [Fact]
        public void GrabStateErrorsAndTimeouts()
        {
            using (OpenCamera cam = Triggered())
            {
                // A non-zero start proves a failed Grab clears the pointer.
                IntPtr payload = new IntPtr(1);
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NOT_GRABBING, cam.Dev.Grab(ref payload));
                Assert.Equal(IntPtr.Zero, payload);
                Assert.Equal(SciCam.SCI_ERR_CAMERA_NOT_GRABBING, cam.Dev.StopGrabbing());
                Assert.Equal(SciCam.SCI_ERR_CAMERA_PARAM_INVALID, cam.Dev.FreePayload(IntPtr.Zero));

                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.SetGrabTimeout(200));
                uint timeout = 0;
                cam.Dev.GetGrabTimeout(ref timeout);
                Assert.Equal(200u, timeout);
                Assert.Equal(SciCam.OBVARIX_OK, cam.Dev.StartGrabbing());
                Assert.Equal(SciCam.SCI_ERR_CAMERA_ALREADY_GRABBING, cam.Dev.StartGrabbing());
                Stopwatch watch = Stopwatch.StartNew();
                Assert.Equal(SciCam.SCI_ERR_CAMERA_GRAB_TIMEOUT, cam.Dev.Grab(ref payload));
                // A wide window allows for timer slack around the 200 ms timeout.
                Assert.InRange(watch.ElapsedMilliseconds, 150, 1000);
                Assert.Equal(IntPtr.Zero, payload);

                // a line trigger makes no frames, and a software trigger is then refused
                cam.Dev.SetEnumValueByString("TriggerSource", "Line0");
                Assert.Equal(SciCam.SCI_ERR_CAMERA_SOFTWARE_TRIGGER_FAILED, cam.Dev.SetCommandValue("TriggerSoftware"));
                Assert.Equal(SciCam.SCI_ERR_CAMERA_GRAB_TIMEOUT, cam.Dev.Grab(ref payload));
                // false leaves this second handle unopened.
                using (OpenCamera notOpen = new OpenCamera(OpenCamera.Usb2D, false))
                {
                    Assert.Equal(SciCam.SCI_ERR_CAMERA_NOT_OPEN, notOpen.Dev.StartGrabbing());
                }
            }
        }
    }
}
