/*
 * Tests the core library under MainForm directly, with no form: image conversion, VMBridge error
 * messages and state, HuarayCamera argument checks and LogHelper level filtering. The VMBridge and
 * camera tests each take one object through a fixed order of calls, because each assertion depends
 * on the state the earlier calls left behind. The camera test and the log test change process-wide
 * state (a virtual device, static log settings), so each puts it back before it ends.
 */
using System;
using System.Drawing;
using System.IO;
using CameraSdk;
using HuarayVMCore;
using HuarayVMCore.Camera;
using HuarayVMCore.VisionMaster;
using VM.PlatformSDKCS;
using Xunit;
using Core = HuarayVMCore.Core;

namespace HuarayVMDemo.Tests
{
    /// <summary>The rules and error paths that MainForm's jobs rest on.</summary>
    public class CoreTests
    {
        [Fact]
        public void ImageConverter_KeepsPixelsOfRowsThatNeedPadding()
        {
            // Width 5 is not a multiple of 4, so the bitmap's rows are padded. Row 1 must start at
            // source byte 5 (value 6), and its last pixel is byte 9 (value 10). A copy that
            // ignored the padding would shift row 1.
            Bitmap mono = Core.ImageConverter.Mono8ToBitmap(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, 5, 2);
            Assert.Equal(Color.FromArgb(6, 6, 6), mono.GetPixel(0, 1));
            Assert.Equal(Color.FromArgb(10, 10, 10), mono.GetPixel(4, 1));

            // 30 bytes: 5 by 2 pixels at 3 bytes each, packed with no padding. The last pixel
            // takes indices 27 to 29 in B, G, R order.
            var bgr = new byte[5 * 2 * 3];
            bgr[bgr.Length - 3] = 30; // B of the last pixel
            bgr[bgr.Length - 1] = 200; // R of the last pixel
            // Color.FromArgb takes R, G, B, so the expected colour is R 200, G 0, B 30. This
            // proves the BGR byte order is swapped when the bitmap is built.
            Assert.Equal(Color.FromArgb(200, 0, 30), Core.ImageConverter.BGR8ToBitmap(bgr, 5, 2).GetPixel(4, 1));
        }

        [Fact]
        public void ImageConverter_RefusesAnUnknownPixelFormat()
        {
            // The pixel format value is one that neither conversion handles. Both the Bitmap path
            // and the VisionMaster image path must throw.
            var frame = new FrameReceivedEventArgs(2, 2, 0x02100010, 1, new byte[8]);
            Assert.Throws<NotSupportedException>(() => Core.ImageConverter.ToBitmap(frame));
            Assert.Throws<NotSupportedException>(() => Core.ImageConverter.ToImageBaseData(frame));
        }

        [Fact]
        public void VMBridge_SaysWhatFailed_AndKeepsTheSolutionWhenALoadFails()
        {
            // The bridge rejects this file's content as a solution. The file is deleted at the end
            // of the test.
            string bad = Path.GetTempFileName();
            File.WriteAllText(bad, "Flow1|Image Source1|high\n");
            using (var bridge = new VMBridge())
            {
                // Running a procedure before any solution is loaded throws.
                Assert.Contains("未加载方案", Assert.Throws<VMBridgeException>(() => bridge.RunProcedure("Flow1")).Message);

                bridge.LoadSolution(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.sol"), "");
                // The sample solution was loaded just before, so this failed load must leave it in
                // place, and IsLoaded stays true.
                Assert.Contains("方案文件格式错误", Assert.Throws<VMBridgeException>(() => bridge.LoadSolution(bad, "")).Message);
                Assert.True(bridge.IsLoaded);

                Assert.Contains("找不到流程", Assert.Throws<VMBridgeException>(() => bridge.RunProcedure("Flow2")).Message);
                Assert.Contains("找不到图像源模块", Assert.Throws<VMBridgeException>(() => bridge.SetImageSourceToSDK("Flow1", "Image Source2", true)).Message);
                // Flow1 exists, but its image source holds no image yet, so running it fails.
                // Asking for its output image then returns null and does not throw.
                Assert.Contains("图像源没有图像", Assert.Throws<VMBridgeException>(() => bridge.RunProcedure("Flow1")).Message);
                Assert.Null(bridge.GetProcedureOutputImage("Flow1", "ImageData"));

                var image = new ImageBaseData { Data = new byte[] { 127, 128 }, Width = 2, Height = 1, PixelFormat = Core.ImageConverter.PixelFormatMono8 };
                // Setting image data is refused until the next line switches the source to SDK
                // input.
                Assert.Contains("未设置为SDK输入", Assert.Throws<VMBridgeException>(() => bridge.SetImageData("Flow1", "Image Source1", image)).Message);
                bridge.SetImageSourceToSDK("Flow1", "Image Source1", true);
                bridge.SetImageData("Flow1", "Image Source1", image);
                bridge.RunProcedure("Flow1");
                // The sample flow maps 127 to 0 and 128 to 255, which shows the image really went
                // through the flow.
                Assert.Equal(new byte[] { 0, 255 }, bridge.GetProcedureOutputImage("Flow1", "ImageData").Data);

                // Loading again replaces the solution, and its image source starts without SDK input.
                bridge.LoadSolution(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.sol"), "");
                Assert.Throws<VMBridgeException>(() => bridge.SetImageData("Flow1", "Image Source1", image));
            }
            File.Delete(bad);
        }

        [Fact]
        public void Camera_RefusesBadValuesAndCallsWhenClosed_AndGetsOneFrameWhileStopped()
        {
            using (var camera = new HuarayCamera())
            {
                // Reading a feature from a camera that is not open throws with this exact message.
                Assert.Equal("相机未打开", Assert.Throws<InvalidOperationException>(() => camera.GetGain()).Message);

                // Opens the first enumerated device, the virtual mono camera VC0000 that is
                // unplugged after the using block.
                camera.Open(HuarayCamera.EnumerateDevices()[0]);
                // An exposure of 0 is outside the camera's range, and the message names the
                // feature.
                Assert.Equal("设置ExposureTime失败: 参数超出范围",
                    Assert.Throws<InvalidOperationException>(() => camera.SetDoubleFeatureValue("ExposureTime", 0)).Message);
                Assert.Contains("不支持的参数", Assert.Throws<InvalidOperationException>(() => camera.SetDoubleFeatureValue("Gamma", 1)).Message);

                camera.SetTriggerMode(TriggerMode.On, TriggerSource.Software);
                // In software trigger mode, GetOneFrame still returns a frame within 2000 ms
                // without a call to start grabbing. The camera is left not grabbing.
                Assert.NotNull(camera.GetOneFrame(2000));
                Assert.False(camera.IsGrabbing);
            }
            DeviceSystem.Unplug("VC0000");
        }

        [Fact]
        public void LogHelper_DropsLinesBelowTheLevel_AndWritesTheException()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            // LogHelper settings are static and shared by every test. The finally block resets the
            // level so later tests log at Info again.
            LogHelper.EnableFileOutput = true;
            LogHelper.MinLogLevel = LogLevel.Error;
            try
            {
                LogHelper.LogInfo("dropped-line");
                // The exception's message must reach the file together with the logged line.
                LogHelper.LogError("kept-line", new TimeoutException("inner-cause"));
            }
            finally
            {
                LogHelper.MinLogLevel = LogLevel.Info;
            }
            string text = File.ReadAllText(file);
            Assert.DoesNotContain("dropped-line", text);
            Assert.Contains("[Error] kept-line", text);
            Assert.Contains("inner-cause", text);
        }
    }
}
