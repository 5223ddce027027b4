/*
 * End-to-end tests of MainForm's jobs. Each creates a FormDriver, clicks the form's buttons, and
 * checks controls, the log window, the log file or the camera object behind the form. They run on
 * the virtual cameras: index 0 is the mono camera VC0000 and index 1 is the colour camera VC0001,
 * as the enumeration test asserts. Tests that wait for frames poll with WaitFor and Pump instead
 * of sleeping, so that frames handed to the UI thread get displayed. To prove something has
 * stopped changing, several tests take an image, pump longer, and assert the same object is still
 * shown.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CameraSdk;
using HuarayVMCore.Camera;
using Xunit;

namespace HuarayVMDemo.Tests
{
    /// <summary>One test a job of MainForm, through its buttons.</summary>
    public class MainFormTests
    {
        private static readonly string SamplePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.sol");

        [Fact]
        public void Start_ShowsThreeTabsAndLogsToWindowAndFile()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            // Deletes today's log first, so the file assertion proves that this form's start-up
            // wrote the line.
            File.Delete(file);
            using (var d = new FormDriver())
            {
                Assert.Equal(new[] { "相机控制", "VisionMaster", "运行日志" },
                    d.Get<TabControl>("tabControlMain").TabPages.Cast<TabPage>().Select(p => p.Text));
                Assert.Contains("系统初始化完成，请枚举设备并连接相机", d.Log);
                Assert.Contains("系统初始化完成，请枚举设备并连接相机", File.ReadAllText(file));
            }
        }

        [Fact]
        public void Enumerate_ListsVirtualCameras_OrLogsThatThereAreNone()
        {
            using (var d = new FormDriver())
            {
                d.Click("btnRefreshDevices");
                Assert.Equal(new object[] { "[GigE] Virtual-Mono (VC0000)", "[GigE] Virtual-Color (VC0001)" },
                    d.Get<ComboBox>("cmbDeviceList").Items.Cast<object>());

                // With the count set to 0, enumeration finds no devices. The variable is
                // process-wide, so the finally block clears it for other tests.
                Environment.SetEnvironmentVariable("VIRTUAL_CAMERA_COUNT", "0");
                try
                {
                    d.Click("btnRefreshDevices");
                }
                finally
                {
                    Environment.SetEnvironmentVariable("VIRTUAL_CAMERA_COUNT", null);
                }
                Assert.Contains("未找到任何相机设备", d.Log);
                // A refresh that finds nothing also empties the list instead of keeping the old
                // entries.
                Assert.Empty(d.Get<ComboBox>("cmbDeviceList").Items);
            }
        }

        [Fact]
        public void Connect_ReadsParameters_AndDisconnectResetsButtons()
        {
            using (var d = new FormDriver())
            {
                d.Connect(0);
                // Connecting reads back the camera's values, with exposure shown to one decimal
                // place and gain to two.
                Assert.Equal("10000.0", d.Get<TextBox>("txtExposure").Text);
                Assert.Equal("1.00", d.Get<TextBox>("txtGain").Text);
                Assert.True(d.Get<Button>("btnDisconnectCamera").Enabled);

                d.Click("btnDisconnectCamera");
                Assert.True(d.Get<Button>("btnConnectCamera").Enabled);
                Assert.False(d.Get<Button>("btnStartGrabbing").Enabled);
                // Disconnecting must close the camera object itself, not just reset the buttons.
                Assert.False(d.Get<HuarayCamera>("_camera").IsOpened);
            }
        }

        [Fact]
        public void ExposureAndGain_ChangeBrightness_AndTextIsRefused()
        {
            using (var d = new FormDriver())
            {
                d.Connect(0);
                var camera = d.Get<HuarayCamera>("_camera");
                // The mean byte value of a freshly grabbed frame, used as its brightness.
                Func<double> mean = () => camera.GetOneFrame(3000).Data.Average(b => b);
                double before = mean();

                // Halving exposure from 10000 to 5000 should darken the frame, and raising gain
                // from 1.00 to 4 should brighten it again.
                d.Get<TextBox>("txtExposure").Text = "5000";
                d.Click("btnSetExposure");
                double darker = mean();
                d.Get<TextBox>("txtGain").Text = "4";
                d.Click("btnSetGain");
                double brighter = mean();
                // The failure message carries all three means, so a failure shows how far off the
                // values were.
                Assert.True(darker < before && brighter > darker, before + " " + darker + " " + brighter);

                d.Get<TextBox>("txtGain").Text = "abc";
                // Non-numeric text gets a prompt instead of reaching the camera.
                Assert.Equal("请输入有效的数字", d.ClickForPrompt("btnSetGain"));
            }
        }

        [Fact]
        public void Grabbing_ShowsMovingFrames_UntilStopped()
        {
            using (var d = new FormDriver())
            {
                d.Connect(0);
                // Index 0 is the mode in which frames keep arriving with no trigger. Index 1, used
                // in the soft trigger test, is software trigger.
                d.Get<ComboBox>("cmbTriggerMode").SelectedIndex = 0;
                d.Click("btnStartGrabbing");
                var view = d.Get<PictureBox>("picCameraView");
                Assert.True(d.WaitFor(() => view.Image != null));
                Image first = view.Image;
                // A second, different image proves that frames keep coming after the first one.
                Assert.True(d.WaitFor(() => view.Image != first));

                d.Click("btnStopGrabbing");
                // The 100 ms pump lets frames already on their way land in the view before last is
                // taken. The view still shows the same image after 400 ms more, which shows
                // grabbing really stopped.
                d.Pump(100);
                Image last = view.Image;
                d.Pump(400);
                Assert.Same(last, view.Image);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SoftTrigger_GivesOneFramePerClick(bool chosenBeforeConnecting)
        {
            using (var d = new FormDriver())
            {
                // In the true case the mode is chosen before a camera exists, which checks that an
                // early choice does not stop the later one from taking effect.
                if (chosenBeforeConnecting) d.Get<ComboBox>("cmbTriggerMode").SelectedIndex = 1;
                d.Connect(0);
                int frames = 0;
                d.Get<HuarayCamera>("_camera").FrameReceived += (s, e) => frames++;
                d.Get<ComboBox>("cmbTriggerMode").SelectedIndex = 1;
                d.Click("btnStartGrabbing");
                d.Pump(300);
                // In software trigger mode, starting to grab delivers no frames by itself.
                Assert.Equal(0, frames);

                d.Click("btnSoftwareTrigger");
                d.Click("btnSoftwareTrigger");
                d.Pump(400);
                // Each click yields exactly one frame.
                Assert.Equal(2, frames);
                Assert.NotNull(d.Get<PictureBox>("picCameraView").Image);
            }
        }

        [Fact]
        public void GrabOneFrame_ShowsOneFrame_AndLogsItsFailureBeforeConnecting()
        {
            using (var d = new FormDriver())
            {
                d.Click("btnGrabOneFrame");
                // Before a camera is connected, the click only logs the failure.
                Assert.Contains("开始采集失败: 相机未打开", d.Log);

                d.Connect(0);
                int frames = 0;
                d.Get<HuarayCamera>("_camera").FrameReceived += (s, e) => frames++;
                d.Click("btnGrabOneFrame");
                Assert.True(d.WaitFor(() => d.Get<PictureBox>("picCameraView").Image != null));
                d.Pump(400);
                // Still only one frame after 400 ms more shows that a single grab does not start
                // continuous grabbing.
                Assert.Equal(1, frames);
            }
        }

        [Fact]
        public void LoadSolution_PromptsForPathAndReportsAMissingFile()
        {
            using (var d = new FormDriver())
            {
                // An empty path gives a prompt without trying to load.
                Assert.Equal("请先选择方案文件", d.ClickForPrompt("btnLoadSolution"));

                d.Get<TextBox>("txtSolutionPath").Text = SamplePath + ".missing";
                Assert.StartsWith("加载VM方案失败", d.ClickForPrompt("btnLoadSolution"));
                // After a failed load, unload stays disabled.
                Assert.False(d.Get<Button>("btnUnloadSolution").Enabled);

                // With neither a camera nor a solution, the camera prompt is the one shown.
                Assert.Equal("请先连接相机", d.ClickForPrompt("btnRunOnce"));
            }
        }

        [Theory]
        [InlineData(0, true, PixelFormat.Format8bppIndexed)]
        [InlineData(1, false, PixelFormat.Format24bppRgb)]
        public void RunOnce_ShowsFrameAndThresholdedResult_ThenUnloadClearsIt(int camera, bool outMono8, PixelFormat expected)
        {
            using (var d = new FormDriver())
            {
                // Camera 0 is mono and camera 1 is colour. outMono8 picks whether the result comes
                // back as an 8-bit indexed bitmap or as 24-bit RGB.
                d.Connect(camera);
                d.Get<CheckBox>("chkOutMono8").Checked = outMono8;
                d.Get<TextBox>("txtSolutionPath").Text = SamplePath;
                d.Click("btnLoadSolution");
                Assert.True(d.Get<Button>("btnUnloadSolution").Enabled);

                d.Click("btnRunOnce");
                var result = d.Get<PictureBox>("picVMResultView");
                Assert.True(d.WaitFor(() => result.Image != null && d.Get<PictureBox>("picCameraView").Image != null));
                var bmp = (Bitmap)result.Image;
                Assert.Equal(expected, bmp.PixelFormat);
                bool colour = false;
                // Samples every 7th column at row x mod height, so a spread of pixels is checked
                // without reading them all. For example, with height 480, x 490 reads row 10.
                for (int x = 0; x < bmp.Width; x += 7)
                {
                    Color c = bmp.GetPixel(x, x % bmp.Height);
                    // Every channel must be 0 or 255, because the sample solution thresholds the
                    // image.
                    Assert.All(new[] { c.R, c.G, c.B }, v => Assert.True(v == 0 || v == 255));
                    colour |= c.R != c.G || c.G != c.B;
                }
                // Colour is expected exactly when the output is not Mono8: with RGB output, camera
                // 1 must show at least one non-grey sampled pixel, and with Mono8 output, camera 0
                // must show none.
                Assert.Equal(!outMono8, colour);

                d.Click("btnUnloadSolution");
                // Unloading the solution clears the result view.
                Assert.Null(result.Image);
            }
        }

        [Fact]
        public void Continuous_KeepsResultChanging_UntilStopped()
        {
            using (var d = new FormDriver())
            {
                d.Connect(0);
                d.Get<TextBox>("txtSolutionPath").Text = SamplePath;
                d.Click("btnLoadSolution");
                d.Click("btnStartContinuous");
                var result = d.Get<PictureBox>("picVMResultView");
                Assert.True(d.WaitFor(() => result.Image != null));
                Image first = result.Image;
                // A second, different result shows that detection keeps running.
                Assert.True(d.WaitFor(() => result.Image != first));

                d.Click("btnStopContinuous");
                // The result is sampled after a pump and checked again after 400 ms more, in the
                // same way as the grabbing test.
                d.Pump(200);
                Image last = result.Image;
                d.Pump(400);
                Assert.Same(last, result.Image);
                Assert.Contains("已停止连续检测", d.Log);
            }
        }

        [Fact]
        public void UnpluggedCamera_LogsStreamErrorAndDisconnection()
        {
            using (var d = new FormDriver())
            {
                d.Connect(0);
                d.Get<ComboBox>("cmbTriggerMode").SelectedIndex = 0;
                d.Click("btnStartGrabbing");
                // Unplugs the device while it is grabbing, so the form sees the camera vanish.
                DeviceSystem.Unplug("VC0000");

                // Both the stream error and the disconnection must be logged.
                Assert.True(d.WaitFor(() => d.Log.Contains("流异常: 取帧失败: 设备已断开") && d.Log.Contains("相机连接状态: 已断开")));
                // The form must then return to the disconnected state, with Connect enabled again.
                Assert.True(d.WaitFor(() => d.Get<Button>("btnConnectCamera").Enabled));
            }
        }
    }
}
