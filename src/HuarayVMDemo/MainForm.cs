/*
 * Connects a camera, shows its frames and passes them to a loaded VisionMaster solution, either
 * one frame per button press or for every frame in continuous detection. Button handlers on the UI
 * thread open the camera, set the trigger mode, start the stream and load the solution. The
 * camera's FrameReceived, ConnectionChanged and StreamError handlers send display and text changes
 * back to the window through the BeginInvoke helpers. Continuous detection is the
 * _isContinuousRunning flag, read in the frame handler under _uiLock together with the flow and
 * image source names copied at start. Closing the window stops inspection, then the stream, then
 * the camera, and then unloads the solution before both objects are disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using HuarayVMCore;
using HuarayVMCore.Camera;
using HuarayVMCore.VisionMaster;
using Core = HuarayVMCore.Core;

namespace HuarayVMDemo.Forms
{
    /// <summary>
    /// 主窗口 - 相机 + VisionMaster 集成界面
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// One camera object is created in the constructor and reused across connect and
        /// disconnect, so its event handlers are attached once only.
        /// </summary>
        private HuarayCamera _camera;
        /// <summary>
        /// Holds the loaded solution. Its IsLoaded gates the run buttons' handlers and the
        /// inspection step of the frame handler.
        /// </summary>
        private VMBridge _vmBridge;
        /// <summary>
        /// Result of the last enumeration, or null before the first one. Its indices line up with
        /// the items of cmbDeviceList.
        /// </summary>
        private List<CameraDeviceInfo> _deviceList;
        private Thread _continuousThread;
        /// <summary>
        /// Written by the UI-thread handlers and read by OnFrameReceived inside the _uiLock block.
        /// While true, each received frame is also inspected.
        /// </summary>
        private bool _isContinuousRunning = false;
        /// <summary>
        /// Copies of the text box values taken when continuous detection starts. OnFrameReceived
        /// uses these, not the text boxes.
        /// </summary>
        private string _continuousFlowName;
        private string _continuousImageSourceName;
        /// <summary>
        /// Despite its name, this lock guards no control. It only serializes the inspection block
        /// of OnFrameReceived with UnloadSolution in btnUnloadSolution_Click.
        /// </summary>
        private readonly object _uiLock = new object();
        /// <summary>
        /// Stays null in this form, so the Dispose override only reaches base.Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region 控件声明

        // 相机控制面板
        private GroupBox grpCameraConnection;
        private Button btnRefreshDevices;
        private ComboBox cmbDeviceList;
        private Button btnConnectCamera;
        private Button btnDisconnectCamera;

        private GroupBox grpCameraParams;
        private Label lblExposure;
        private TextBox txtExposure;
        private Button btnSetExposure;
        private Label lblGain;
        private TextBox txtGain;
        private Button btnSetGain;

        private GroupBox grpAcquisition;
        private ComboBox cmbTriggerMode;
        private Label lblTriggerMode;
        private Button btnStartGrabbing;
        private Button btnStopGrabbing;
        private Button btnSoftwareTrigger;
        /// <summary>
        /// Its handler switches to soft trigger, starts the stream and sends one trigger. Neither
        /// UpdateUIState nor the designer disables it, so it stays clickable while the camera is
        /// closed.
        /// </summary>
        private Button btnGrabOneFrame;

        /// <summary>
        /// Read in OnFrameReceived. When cleared, live frames are no longer drawn, but inspection
        /// still runs.
        /// </summary>
        private CheckBox chkContinuousDisplay;

        // 图像显示
        private PictureBox picCameraView;
        /// <summary>
        /// Shows the solution's output image, when it has one, from a single run or from continuous
        /// detection.
        /// </summary>
        private PictureBox picVMResultView;

        // VisionMaster 面板
        private GroupBox grpSolution;
        private Label lblSolutionPath;
        private TextBox txtSolutionPath;
        private Button btnBrowseSolution;
        private Button btnLoadSolution;
        private Button btnUnloadSolution;

        private GroupBox grpVMParams;
        private Label lblFlowName;
        private TextBox txtFlowName;
        private Label lblImageSourceName;
        private TextBox txtImageSourceName;
        /// <summary>
        /// Read only once, when the solution is loaded. Changing it later has no effect until the
        /// solution is loaded again.
        /// </summary>
        private CheckBox chkOutMono8;

        private GroupBox grpVMRun;
        private Button btnRunOnce;
        private Button btnStartContinuous;
        private Button btnStopContinuous;
        /// <summary>
        /// Set from both threads through UpdateStatusLabel. In continuous detection it shows the
        /// number of the last inspected frame.
        /// </summary>
        private Label lblRunStatus;

        // 日志区
        private TextBox txtLog;
        private Button btnClearLog;
        private CheckBox chkAutoScroll;

        // 状态栏
        private StatusStrip statusStrip;
        private ToolStripStatusLabel tsslStatus;

        // 选项卡
        private TabControl tabControlMain;
        private TabPage tabCamera;
        private TabPage tabVisionMaster;
        private TabPage tabLog;

        #endregion

        /// <summary>
        /// The constructor creates controls, the camera and the bridge, but opens no device and
        /// loads no solution.
        /// </summary>
        public MainForm()
        {
            // Must run first, because AppendLog below writes to txtLog and reads chkAutoScroll.
            InitializeComponent();

            // The camera stays closed until btnConnectCamera_Click calls Open.
            _camera = new HuarayCamera();
            _vmBridge = new VMBridge();

            // Handlers are attached before any device is opened, so no connection or frame events
            // are missed.
            _camera.FrameReceived += OnFrameReceived;
            _camera.ConnectionChanged += OnConnectionChanged;
            _camera.StreamError += OnStreamError;

            // From here on, log output goes only to file at Info level and above. AppendLog also
            // shows each line in the window.
            LogHelper.EnableConsoleOutput = false;
            LogHelper.EnableFileOutput = true;
            LogHelper.MinLogLevel = LogLevel.Info;
            // Goes only to LogHelper. AppendLog on the next line writes its own line to the window
            // and again to LogHelper.
            LogHelper.LogInfo("系统集成初始化完成");
            AppendLog("系统初始化完成，请枚举设备并连接相机");
        }

        #region 事件处理

        /// <summary>
        /// Handles every frame the camera delivers. It has two independent stages: display if
        /// chkContinuousDisplay is checked, and inspection if continuous detection is on and a
        /// solution is loaded. Only the second stage holds the lock.
        /// </summary>
        private void OnFrameReceived(object sender, FrameReceivedEventArgs e)
        {
            // Frames can still arrive after the form closes. BeginInvoke on a disposed control, or
            // one with no handle, throws, so such frames are dropped here.
            if (this.IsDisposed || !this.IsHandleCreated) return;

            // 1. 显示原始图像
            if (chkContinuousDisplay.Checked)
            {
                try
                {
                    // A new Bitmap is made for every frame. UpdatePictureBox takes it over and
                    // disposes the previous one, so frames are not kept.
                    Bitmap bmp = Core.ImageConverter.ToBitmap(e);
                    UpdatePictureBox(picCameraView, bmp);
                }
                catch (Exception ex)
                {
                    // Display errors go only to LogHelper and not to the window log, so repeated
                    // failures at frame rate do not fill the text box.
                    LogHelper.LogError("图像显示失败: " + ex.Message);
                }
            }

            // 2. 如果 VM 方案已加载且正在运行，执行检测
            // The lock keeps btnUnloadSolution_Click from unloading the solution while a frame is
            // being inspected here.
            lock (_uiLock)
            {
                // Both conditions are checked inside the lock. An unload waiting on the lock
                // therefore finds the inspection finished, and a frame arriving after it sees
                // IsLoaded false.
                if (_isContinuousRunning && _vmBridge.IsLoaded)
                {
                    try
                    {
                        // The frame is converted separately for the solution. The Bitmap above, if
                        // one was made, is not reused.
                        VM.PlatformSDKCS.ImageBaseData imageData = Core.ImageConverter.ToImageBaseData(e);

                        // 设置图像并执行流程
                        _vmBridge.SetImageData(_continuousFlowName, _continuousImageSourceName, imageData);
                        // Runs the flow on the image just set, so each inspection matches exactly
                        // one frame.
                        _vmBridge.RunProcedure(_continuousFlowName);

                        // 获取检测结果图像（如果方案配置了图像输出）
                        var resultImage = _vmBridge.GetProcedureOutputImage(_continuousFlowName, "ImageData");
                        // When the flow has no "ImageData" output image, the call returns null and
                        // the result view keeps its last image.
                        if (resultImage != null)
                        {
                            // 转换为 Bitmap 显示
                            Bitmap resultBmp = ImageBaseDataToBitmap(resultImage);
                            UpdatePictureBox(picVMResultView, resultBmp);
                        }

                        // Written from the callback thread. The Control overload of
                        // UpdateStatusLabel marshals it to the UI.
                        UpdateStatusLabel(lblRunStatus, "检测完成 - 帧#" + e.FrameNumber);
                    }
                    catch (VMBridgeException vmEx)
                    {
                        // A failed frame is only logged. The flag stays set, so the next frame is
                        // inspected again.
                        AppendLog("VM检测异常: " + vmEx.Message);
                    }
                    catch (Exception ex)
                    {
                        AppendLog("图像处理异常: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// May be raised off the UI thread, so every UI change here goes through the marshalling
        /// helpers.
        /// </summary>
        private void OnConnectionChanged(object sender, CameraConnectionEventArgs e)
        {
            // Example: IsConnected true gives "已连接", which is then logged and shown in the status
            // bar as "相机已连接".
            string status = e.IsConnected ? "已连接" : "已断开";
            AppendLog("相机连接状态: " + status);
            UpdateStatusLabel(tsslStatus, "相机" + status);

            if (!e.IsConnected)
            {
                // Only disconnection changes button state here. The connected state is set in
                // btnConnectCamera_Click after the parameters are read.
                UpdateUIState(false, false);
            }
        }

        private void OnStreamError(object sender, CameraStreamErrorEventArgs e)
        {
            AppendLog("流异常: " + e.ErrorMessage);
        }

        #endregion

        #region 相机控制事件

        /// <summary>
        /// Enumerating again replaces both the list and the combo items, which keeps their indices
        /// matched.
        /// </summary>
        private void btnRefreshDevices_Click(object sender, EventArgs e)
        {
            try
            {
                // Cleared before enumeration, so if enumeration throws, the combo stays empty and
                // Connect refuses to run.
                cmbDeviceList.Items.Clear();
                AppendLog("正在枚举设备...");
                // Replaces the previous list even when the new one is empty.
                _deviceList = HuarayCamera.EnumerateDevices();

                // With no devices the combo stays empty, so SelectedIndex is -1 and Connect
                // refuses to run.
                if (_deviceList.Count == 0)
                {
                    AppendLog("未找到任何相机设备");
                    return;
                }

                foreach (var dev in _deviceList)
                {
                    // For interface type U, model M and serial S the item reads "[U] M (S)". Two
                    // devices can show identical text, but the index still tells them apart.
                    string displayName = string.Format("[{0}] {1} ({2})", dev.InterfaceType, dev.ModelName, dev.SerialNumber);
                    cmbDeviceList.Items.Add(displayName);
                }

                // Combo items are added in the same order as _deviceList, so a combo index maps
                // directly to a list entry. Selecting the first item lets Connect work without a
                // manual choice.
                cmbDeviceList.SelectedIndex = 0;
                AppendLog(string.Format("找到 {0} 个设备", _deviceList.Count));
            }
            catch (Exception ex)
            {
                AppendLog("枚举设备失败: " + ex.Message);
                LogHelper.LogError("枚举设备失败", ex);
            }
        }

        /// <summary>
        /// Opens the chosen device, then reads exposure and gain into the text boxes. Button states
        /// change only after all three calls succeed.
        /// </summary>
        private void btnConnectCamera_Click(object sender, EventArgs e)
        {
            // Covers three cases: enumeration never done, nothing found, or no item selected.
            if (cmbDeviceList.SelectedIndex < 0 || _deviceList == null || _deviceList.Count == 0)
            {
                MessageBox.Show("请先枚举设备并选择一个相机", "提示");
                return;
            }

            try
            {
                int selectedIndex = cmbDeviceList.SelectedIndex;
                // This relies on the combo and _deviceList sharing indices, as filled in
                // btnRefreshDevices_Click.
                var deviceInfo = _deviceList[selectedIndex];

                AppendLog("正在连接相机: " + deviceInfo.ModelName);
                // The camera raises ConnectionChanged, which only logs and updates the status bar
                // for a connected state.
                _camera.Open(deviceInfo);

                AppendLog("相机连接成功: " + deviceInfo.ModelName + " (SN: " + deviceInfo.SerialNumber + ")");

                // 读取相机参数
                txtExposure.Text = _camera.GetExposureTime().ToString("F1");
                txtGain.Text = _camera.GetGain().ToString("F2");

                // Enables the parameter, trigger and start controls. The stream is not running
                // yet, so Stop stays disabled.
                UpdateUIState(true, false);
                UpdateStatusLabel(tsslStatus, "相机已连接");
            }
            catch (Exception ex)
            {
                AppendLog("连接相机失败: " + ex.Message);
                LogHelper.LogError("连接相机失败", ex);
                // A camera that opened but whose parameters could not be read does not stay open.
                _camera.Close();
            }
        }

        /// <summary>
        /// Stops the stream if needed, closes the camera and resets the controls. A solution that
        /// is loaded stays loaded.
        /// </summary>
        private void btnDisconnectCamera_Click(object sender, EventArgs e)
        {
            try
            {
                // The stream is stopped before closing when it is still running.
                if (_camera.IsGrabbing)
                {
                    _camera.StopGrabbing();
                }
                _camera.Close();
                AppendLog("相机已断开");
                UpdateUIState(false, false);
                // Clears the live view so the last frame of the closed camera is not left showing.
                picCameraView.Image = null;
                UpdateStatusLabel(tsslStatus, "相机已断开");
            }
            catch (Exception ex)
            {
                AppendLog("断开相机失败: " + ex.Message);
            }
        }

        private void btnSetExposure_Click(object sender, EventArgs e)
        {
            try
            {
                // double.Parse uses the current culture. Under a culture with a decimal comma,
                // "1.5" raises FormatException and the prompt appears.
                double exposure = double.Parse(txtExposure.Text);
                // Exposure is written through the generic feature call with the name
                // "ExposureTime". Gain, below, has its own method.
                _camera.SetDoubleFeatureValue("ExposureTime", exposure);
                AppendLog(string.Format("曝光时间已设置: {0:F1} μs", exposure));
            }
            catch (FormatException)
            {
                MessageBox.Show("请输入有效的数字", "提示");
            }
            catch (Exception ex)
            {
                AppendLog("设置曝光失败: " + ex.Message);
            }
        }

        private void btnSetGain_Click(object sender, EventArgs e)
        {
            try
            {
                // Same culture rule as the exposure parse. Invalid text shows the prompt, and
                // other failures are only logged.
                double gain = double.Parse(txtGain.Text);
                _camera.SetGain(gain);
                AppendLog(string.Format("增益已设置: {0:F2}", gain));
            }
            catch (FormatException)
            {
                MessageBox.Show("请输入有效的数字", "提示");
            }
            catch (Exception ex)
            {
                AppendLog("设置增益失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Index 0 means trigger off and free running, index 1 means soft trigger. The soft trigger
        /// button is enabled only in the second case.
        /// </summary>
        private void cmbTriggerMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A mode chosen before the camera is open is not sent here. Start grabbing reapplies
            // the current selection.
            if (!_camera.IsOpened) return;

            try
            {
                // Any index other than 0 falls into the soft-trigger branch.
                if (cmbTriggerMode.SelectedIndex == 0)
                {
                    // 连续采集
                    _camera.SetTriggerMode(TriggerMode.Off, TriggerSource.Software);
                    btnSoftwareTrigger.Enabled = false;
                    AppendLog("触发模式: 连续采集");
                }
                else
                {
                    // 软触发
                    _camera.SetTriggerMode(TriggerMode.On, TriggerSource.Software);
                    btnSoftwareTrigger.Enabled = true;
                    AppendLog("触发模式: 软触发");
                }
            }
            catch (Exception ex)
            {
                AppendLog("设置触发模式失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies the selected trigger mode, sets the buffer count and starts the stream. Frames
        /// then arrive through OnFrameReceived.
        /// </summary>
        private void btnStartGrabbing_Click(object sender, EventArgs e)
        {
            try
            {
                // The mode is sent again so that a selection made while the camera was closed
                // still takes effect, and the soft trigger button follows it.
                if (cmbTriggerMode.SelectedIndex == 0)
                {
                    _camera.SetTriggerMode(TriggerMode.Off, TriggerSource.Software);
                    btnSoftwareTrigger.Enabled = false;
                }
                else
                {
                    _camera.SetTriggerMode(TriggerMode.On, TriggerSource.Software);
                    btnSoftwareTrigger.Enabled = true;
                }

                // The buffer count is set before StartGrabbing, while the stream is stopped.
                _camera.SetBufferCount(30);
                _camera.StartGrabbing();

                AppendLog("开始采集图像");
                // Only the two grab buttons are changed directly. The connection controls keep the
                // state set at connect.
                btnStartGrabbing.Enabled = false;
                btnStopGrabbing.Enabled = true;
                UpdateStatusLabel(tsslStatus, "正在采集...");
            }
            catch (Exception ex)
            {
                AppendLog("开始采集失败: " + ex.Message);
                LogHelper.LogError("开始采集失败", ex);
            }
        }

        private void btnStopGrabbing_Click(object sender, EventArgs e)
        {
            try
            {
                // Stopping does not clear _isContinuousRunning. If continuous detection was on, it
                // resumes inspecting as soon as frames arrive again.
                _camera.StopGrabbing();
                AppendLog("停止采集");
                btnStartGrabbing.Enabled = true;
                btnStopGrabbing.Enabled = false;
                UpdateStatusLabel(tsslStatus, "已停止采集");
            }
            catch (Exception ex)
            {
                AppendLog("停止采集失败: " + ex.Message);
            }
        }

        private void btnSoftwareTrigger_Click(object sender, EventArgs e)
        {
            try
            {
                // In soft-trigger mode with the stream running, each call yields one frame,
                // delivered through OnFrameReceived.
                _camera.TriggerSoftware();
                AppendLog("软触发已发送");
            }
            catch (Exception ex)
            {
                AppendLog("软触发失败: " + ex.Message);
            }
        }

        #endregion

        #region VisionMaster 事件

        /// <summary>
        /// Only fills the path box. Loading needs a separate click on btnLoadSolution.
        /// </summary>
        private void btnBrowseSolution_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "VM方案文件 (*.sol)|*.sol|所有文件 (*.*)|*.*";
                ofd.Title = "选择VisionMaster方案文件";

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    txtSolutionPath.Text = ofd.FileName;
                }
            }
        }

        /// <summary>
        /// Loads the solution and sets its image input to take images from the SDK. The run buttons
        /// are enabled only when both steps succeed.
        /// </summary>
        private void btnLoadSolution_Click(object sender, EventArgs e)
        {
            // Only an empty path is rejected here. A wrong path fails inside LoadSolution and
            // reaches one of the catch blocks.
            if (string.IsNullOrEmpty(txtSolutionPath.Text))
            {
                MessageBox.Show("请先选择方案文件", "提示");
                return;
            }

            try
            {
                AppendLog("正在加载VM方案: " + txtSolutionPath.Text);
                // The image source is switched to SDK input once, at load time. Changing the flow
                // or source name afterwards does not rebind it, but later SetImageData calls do
                // use the new names (continuous detection from its next start).
                _vmBridge.LoadSolution(txtSolutionPath.Text, "");

                // 设置图像输入为SDK模式（接收我们通过SDK传入的图像）
                _vmBridge.SetImageSourceToSDK(
                    txtFlowName.Text,
                    txtImageSourceName.Text,
                    chkOutMono8.Checked
                );

                // Reached only when both bridge calls succeeded. On any exception the buttons keep
                // their earlier states.
                AppendLog("VM方案加载成功，图像输入已设置为SDK模式");
                UpdateStatusLabel(tsslStatus, "VM方案已加载");

                btnLoadSolution.Enabled = false;
                btnUnloadSolution.Enabled = true;
                btnRunOnce.Enabled = true;
                btnStartContinuous.Enabled = true;
            }
            catch (VMBridgeException vmEx)
            {
                AppendLog("加载VM方案失败: " + vmEx.Message);
                MessageBox.Show("加载VM方案失败:\n" + vmEx.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                AppendLog("加载VM方案异常: " + ex.Message);
                MessageBox.Show("加载VM方案异常:\n" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnUnloadSolution_Click(object sender, EventArgs e)
        {
            try
            {
                // Continuous detection is stopped first when it is running. Otherwise the unload
                // goes ahead without touching the flag.
                if (_isContinuousRunning)
                {
                    // Continuous detection stops before unloading, so frame callbacks stop sending
                    // images to the solution being removed. The lock waits for a frame that is
                    // still being inspected.
                    StopContinuousRun();
                }

                // Taking the same lock as OnFrameReceived means the unload runs between
                // inspections, never during one.
                lock (_uiLock)
                {
                    _vmBridge.UnloadSolution();
                }
                AppendLog("VM方案已卸载");

                btnLoadSolution.Enabled = true;
                btnUnloadSolution.Enabled = false;
                btnRunOnce.Enabled = false;
                btnStartContinuous.Enabled = false;
                // The old result image would otherwise stay on screen after its solution is gone.
                picVMResultView.Image = null;
                UpdateStatusLabel(tsslStatus, "VM方案已卸载");
            }
            catch (Exception ex)
            {
                AppendLog("卸载VM方案异常: " + ex.Message);
            }
        }

        #endregion

        #region VM 执行事件

        /// <summary>
        /// Grabs one frame, shows it and runs the flow on it, all on the UI thread. The window does
        /// not respond until the grab, the run and the result fetch finish.
        /// </summary>
        private void btnRunOnce_Click(object sender, EventArgs e)
        {
            // Both checks run before anything is grabbed, so a missing camera or solution gives a
            // prompt instead of an exception.
            if (!_camera.IsOpened)
            {
                MessageBox.Show("请先连接相机", "提示");
                return;
            }

            if (!_vmBridge.IsLoaded)
            {
                MessageBox.Show("请先加载VM方案", "提示");
                return;
            }

            try
            {
                UpdateStatusLabel(lblRunStatus, "正在采图...");

                // 从相机获取一帧
                FrameReceivedEventArgs frame = _camera.GetOneFrame(5000);
                // A null frame means none arrived within the call's timeout, so the run ends early
                // with no inspection.
                if (frame == null)
                {
                    AppendLog("采图超时，未获取到图像");
                    UpdateStatusLabel(lblRunStatus, "采图超时");
                    return;
                }

                AppendLog(string.Format("采图成功: {0}x{1}, 帧#{2}",
                    frame.Width, frame.Height, frame.FrameNumber));

                // 转换为 Bitmap 并显示
                Bitmap bmp = Core.ImageConverter.ToBitmap(frame);
                // Unlike the frame handler, this always shows the frame, whatever
                // chkContinuousDisplay says.
                UpdatePictureBox(picCameraView, bmp);

                // 转换为 VM SDK 图像格式
                UpdateStatusLabel(lblRunStatus, "正在执行检测...");
                // The names come from the text boxes at click time, not from the copies kept for
                // continuous detection.
                VM.PlatformSDKCS.ImageBaseData imageData = Core.ImageConverter.ToImageBaseData(frame);

                // 设置图像数据到 VM 方案并执行
                _vmBridge.SetImageData(
                    txtFlowName.Text,
                    txtImageSourceName.Text,
                    imageData
                );

                // 执行流程
                _vmBridge.RunProcedure(txtFlowName.Text);
                // Logged before the result image is fetched, so a failure in the fetch below still
                // leaves the run reported as completed.
                AppendLog("VM检测执行完成");

                // 获取检测结果图像
                try
                {
                    // The inner catch handles only VMBridgeException from fetching the result
                    // image. Any other exception goes to the outer catch and marks the run failed.
                    var resultImage = _vmBridge.GetProcedureOutputImage(txtFlowName.Text, "ImageData");
                    if (resultImage != null)
                    {
                        Bitmap resultBmp = ImageBaseDataToBitmap(resultImage);
                        UpdatePictureBox(picVMResultView, resultBmp);
                        AppendLog("已获取检测结果图像");
                    }
                }
                catch (VMBridgeException getImgEx)
                {
                    AppendLog("获取结果图像失败: " + getImgEx.Message);
                }

                UpdateStatusLabel(lblRunStatus, "检测完成");
            }
            catch (Exception ex)
            {
                AppendLog("单次执行失败: " + ex.Message);
                LogHelper.LogError("单次执行失败", ex);
                UpdateStatusLabel(lblRunStatus, "检测失败");
            }
        }

        /// <summary>
        /// Turns on inspection of every received frame, and starts free-running grabbing first if
        /// the stream is not running yet.
        /// </summary>
        private void btnStartContinuous_Click(object sender, EventArgs e)
        {
            if (!_camera.IsOpened)
            {
                MessageBox.Show("请先连接相机", "提示");
                return;
            }

            // Guard checks come before the flag is touched, so a refused start leaves the state
            // unchanged.
            if (!_vmBridge.IsLoaded)
            {
                MessageBox.Show("请先加载VM方案", "提示");
                return;
            }

            // Repeated clicks are ignored while running, so grabbing is not started twice.
            if (_isContinuousRunning) return;

            // Frame callbacks run on the camera thread and must not read the text boxes, so the
            // names are taken here, on the UI thread, for the whole run.
            _continuousFlowName = txtFlowName.Text;
            _continuousImageSourceName = txtImageSourceName.Text;

            // The flag is set before grabbing starts so the first frames are already inspected. It
            // is reset below if the start fails.
            _isContinuousRunning = true;

            // 启动相机连续采集 + VM 连续检测
            if (!_camera.IsGrabbing)
            {
                // Changing the index raises SelectedIndexChanged, which also sets trigger off
                // while the camera is open. The explicit call below applies it again.
                cmbTriggerMode.SelectedIndex = 0; // 连续模式
                // Trigger mode, buffer count and start are applied in the same order as
                // btnStartGrabbing_Click.
                try
                {
                    _camera.SetTriggerMode(TriggerMode.Off, TriggerSource.Software);
                    // Buffer count 30 matches the value used by the other start paths.
                    _camera.SetBufferCount(30);
                    _camera.StartGrabbing();
                    btnStartGrabbing.Enabled = false;
                    btnStopGrabbing.Enabled = true;
                }
                catch (Exception ex)
                {
                    AppendLog("启动采集失败: " + ex.Message);
                    // Reset on failure so that no frame is inspected for a run that never started.
                    _isContinuousRunning = false;
                    return;
                }
            }

            // If the camera was already grabbing, its trigger mode is left as it was. In
            // soft-trigger mode, frames and inspections then happen only on each trigger.
            btnStartContinuous.Enabled = false;
            // Single runs are disabled while frames are being inspected continuously, so the two
            // modes never run at the same time.
            btnStopContinuous.Enabled = true;
            btnRunOnce.Enabled = false;

            AppendLog("开始连续检测");
            UpdateStatusLabel(lblRunStatus, "连续检测中...");
            UpdateStatusLabel(tsslStatus, "连续检测运行中");
        }

        private void btnStopContinuous_Click(object sender, EventArgs e)
        {
            StopContinuousRun();
        }

        /// <summary>
        /// Only clears the flag and resets the run buttons. The camera keeps grabbing, and frames
        /// are still displayed but no longer inspected. Callers are UI-thread handlers.
        /// </summary>
        private void StopContinuousRun()
        {
            // Written without the lock. A frame already inside the locked block finishes its
            // inspection, and the following frames skip it.
            _isContinuousRunning = false;
            btnStartContinuous.Enabled = true;
            btnStopContinuous.Enabled = false;
            btnRunOnce.Enabled = true;

            AppendLog("已停止连续检测");
            UpdateStatusLabel(lblRunStatus, "已停止连续检测");
            UpdateStatusLabel(tsslStatus, "连续检测已停止");
        }

        #endregion

        #region 日志事件

        /// <summary>
        /// The window log is the only thing cleared. Lines already written through LogHelper stay
        /// in the file.
        /// </summary>
        private void btnClearLog_Click(object sender, EventArgs e)
        {
            txtLog.Clear();
        }

        #endregion

        #region 窗口关闭

        /// <summary>
        /// Releases the camera and the solution before the window goes away. Each step runs only if
        /// its object is in the matching state.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Order matters: stop inspection first, then the stream, then close the camera,
                // and only then unload and dispose the solution. Callbacks must stop before the
                // objects they use go away.
                if (_isContinuousRunning)
                {
                    StopContinuousRun();
                }

                // The null checks cover closing after a failed constructor, where the fields may
                // not be set.
                if (_camera != null && _camera.IsGrabbing)
                {
                    _camera.StopGrabbing();
                }

                if (_camera != null && _camera.IsOpened)
                {
                    _camera.Close();
                }

                // Unloading happens after the camera is closed, so no frame callback can reach the
                // solution during unload.
                if (_vmBridge != null && _vmBridge.IsLoaded)
                {
                    _vmBridge.UnloadSolution();
                }

                // Dispose runs after Close and Unload. An exception earlier in this block skips
                // it, and only the error is logged.
                _camera?.Dispose();
                _vmBridge?.Dispose();

                // Reached only when every step above succeeded.
                LogHelper.LogInfo("系统资源已释放，程序退出");
            }
            catch (Exception ex)
            {
                LogHelper.LogError("程序退出时异常", ex);
            }
        }

        #endregion

        #region 辅助方法

        private delegate void UpdateImageDelegate(PictureBox pic, Bitmap bmp);
        /// <summary>
        /// Swaps the image shown in a picture box. Callers on other threads are redirected to the
        /// UI thread, and on the UI thread the swap happens directly.
        /// </summary>
        private void UpdatePictureBox(PictureBox pic, Bitmap bmp)
        {
            if (pic.InvokeRequired)
            {
                // BeginInvoke queues the update without waiting, so the camera callback thread is
                // never blocked by the UI. After this call the caller must not use or dispose bmp.
                pic.BeginInvoke(new UpdateImageDelegate(UpdatePictureBox), pic, bmp);
                return;
            }

            // The box stops referencing the old bitmap before it is disposed, so it never paints a
            // disposed image. Each call hands ownership of bmp to the box, and the next call
            // disposes it.
            Bitmap old = pic.Image as Bitmap;
            pic.Image = bmp;
            old?.Dispose();
        }

        private delegate void UpdateTextDelegate(Control ctrl, string text);
        /// <summary>
        /// Sets the text of a control from any thread. Labels such as lblRunStatus use this
        /// overload, and tsslStatus uses the ToolStripItem one below.
        /// </summary>
        private void UpdateStatusLabel(Control ctrl, string text)
        {
            if (ctrl.InvokeRequired)
            {
                // The re-posted call runs the same method on the UI thread, where InvokeRequired
                // is false and the text is set.
                ctrl.BeginInvoke(new UpdateTextDelegate(UpdateStatusLabel), ctrl, text);
                return;
            }
            ctrl.Text = text;
        }

        private delegate void UpdateToolStripItemTextDelegate(ToolStripItem ctrl, string text);
        /// <summary>
        /// ToolStripItem is not a Control and has no InvokeRequired, so the form decides which
        /// thread owns the call.
        /// </summary>
        private void UpdateStatusLabel(ToolStripItem ctrl, string text)
        {
            // The form's own handle decides whether marshalling is needed, because the item
            // belongs to the form's status strip.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new UpdateToolStripItemTextDelegate(UpdateStatusLabel), ctrl, text);
                return;
            }
            ctrl.Text = text;
        }

        private delegate void AppendLogDelegate(string text);
        /// <summary>
        /// Writes a time-stamped line to the window log and passes the raw text on to LogHelper. It
        /// can be called from any thread.
        /// </summary>
        private void AppendLog(string text)
        {
            // Off the UI thread the call returns at once, so LogHelper.LogInfo runs later, from
            // the marshalled call, and not in the calling thread.
            if (txtLog.InvokeRequired)
            {
                txtLog.BeginInvoke(new AppendLogDelegate(AppendLog), text);
                return;
            }

            // Each line is stamped with local time to the millisecond, for example "[14:03:07.125]
            // text".
            string logText = string.Format("[{0:HH:mm:ss.fff}] {1}", DateTime.Now, text);
            // Text builds up until btnClearLog_Click clears it.
            txtLog.AppendText(logText + Environment.NewLine);

            if (chkAutoScroll.Checked)
            {
                // Putting the caret at the end and scrolling to it keeps the newest line in view.
                // With auto-scroll off, the view stays where the user left it.
                txtLog.SelectionStart = txtLog.TextLength;
                txtLog.ScrollToCaret();
            }

            // Every UI log line is also written through LogHelper, which the constructor sets to
            // file output at Info level.
            LogHelper.LogInfo(text);
        }

        /// <summary>
        /// Sets the connection and grab buttons from two flags. Example: (true, false) enables
        /// Disconnect, the parameter setters, the trigger combo and Start, and disables Connect,
        /// Refresh, the device combo and Stop.
        /// </summary>
        private void UpdateUIState(bool cameraConnected, bool isGrabbing)
        {
            if (this.InvokeRequired)
            {
                // The parameters are captured in a lambda so that calls from camera event threads
                // run on the UI thread.
                this.BeginInvoke(new Action(() => UpdateUIState(cameraConnected, isGrabbing)));
                return;
            }

            // Connect, Refresh and the device combo are enabled together only while disconnected,
            // so the device list cannot change under an open camera.
            btnConnectCamera.Enabled = !cameraConnected;
            btnDisconnectCamera.Enabled = cameraConnected;
            btnRefreshDevices.Enabled = !cameraConnected;
            cmbDeviceList.Enabled = !cameraConnected;

            btnSetExposure.Enabled = cameraConnected;
            btnSetGain.Enabled = cameraConnected;
            cmbTriggerMode.Enabled = cameraConnected;

            // Start and Stop are never both enabled. With cameraConnected false, both are
            // disabled.
            btnStartGrabbing.Enabled = cameraConnected && !isGrabbing;
            btnStopGrabbing.Enabled = cameraConnected && isGrabbing;
        }

        /// <summary>
        /// 将 ImageBaseData 转换为 Bitmap
        /// </summary>
        private Bitmap ImageBaseDataToBitmap(VM.PlatformSDKCS.ImageBaseData imageData)
        {
            // Properties are read by reflection under alternative names. Width and Height fall
            // back to ImageWidth and ImageHeight. A missing property reads as 0, and zero size or
            // missing data returns null.
            if (imageData == null) return null;

            // 根据 PixelFormat 进行转换

            Type imgType = imageData.GetType();
            // GetProperty returns null for a name the type lacks, so each property found here is
            // optional except Data.
            var dataProp = imgType.GetProperty("Data");
            var widthProp = imgType.GetProperty("Width") ?? imgType.GetProperty("ImageWidth");
            var heightProp = imgType.GetProperty("Height") ?? imgType.GetProperty("ImageHeight");
            var formatProp = imgType.GetProperty("PixelFormat");

            if (dataProp == null)
            {
                return null;
            }

            byte[] data = dataProp.GetValue(imageData) as byte[];
            // The casts expect int-typed properties. A missing property yields 0 through the
            // null-conditional and the ?? fallback.
            int width = (int)(widthProp?.GetValue(imageData) ?? 0);
            int height = (int)(heightProp?.GetValue(imageData) ?? 0);
            int format = (int)(formatProp?.GetValue(imageData) ?? 0);

            // For example, a 0 width from a missing property returns null, and the caller then
            // leaves the result view unchanged.
            if (data == null || width <= 0 || height <= 0) return null;

            // Only Mono8 takes the Mono8 path. Every other format goes to the BGR8 path.
            if (format == Core.ImageConverter.PixelFormatMono8)
            {
                return Core.ImageConverter.Mono8ToBitmap(data, width, height);
            }
            else // BGR8 或其他
            {
                // Any other format value, including 0 when PixelFormat is absent, takes this path.
                return Core.ImageConverter.BGR8ToBitmap(data, width, height);
            }
        }

        /// <summary>
        /// Switches to soft trigger, starts the stream and sends one trigger. The frame arrives
        /// through OnFrameReceived and is shown if continuous display is checked.
        /// </summary>
        private void btnGrabOneFrame_Click(object sender, EventArgs e)
        {
            try
            {
                // The trigger combo is not updated, so it can still show continuous mode while the
                // camera is in soft-trigger mode.
                _camera.SetTriggerMode(TriggerMode.On, TriggerSource.Software);

                _camera.SetBufferCount(30);
                // If the stream is already running, the error is caught below and logged.
                _camera.StartGrabbing();
                // Waits 500 ms on the UI thread before the single soft trigger, so the window does
                // not respond during that time.
                Thread.Sleep(500); // 给相机时间准备
                // Exactly one trigger is sent per click, and the stream keeps running afterwards.
                _camera.TriggerSoftware();
            }
            catch (Exception ex)
            {
                AppendLog("开始采集失败: " + ex.Message);
            }
        }

        #endregion

        #region 设计器代码

        /// <summary>
        /// Builds the controls and wires the Click, SelectedIndexChanged and FormClosing handlers.
        /// It also sets the initial enabled states, the default text box values and the checked
        /// boxes that the handlers rely on. cmbTriggerMode gets its items but no initial selection.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControlMain = new TabControl();
            this.tabCamera = new TabPage();
            this.grpCameraConnection = new GroupBox();
            this.btnRefreshDevices = new Button();
            this.cmbDeviceList = new ComboBox();
            this.btnConnectCamera = new Button();
            this.btnDisconnectCamera = new Button();
            this.grpCameraParams = new GroupBox();
            this.lblExposure = new Label();
            this.txtExposure = new TextBox();
            this.btnSetExposure = new Button();
            this.lblGain = new Label();
            this.txtGain = new TextBox();
            this.btnSetGain = new Button();
            this.grpAcquisition = new GroupBox();
            this.cmbTriggerMode = new ComboBox();
            this.lblTriggerMode = new Label();
            this.btnStartGrabbing = new Button();
            this.btnStopGrabbing = new Button();
            this.btnSoftwareTrigger = new Button();
            this.chkContinuousDisplay = new CheckBox();
            this.picCameraView = new PictureBox();
            this.tabVisionMaster = new TabPage();
            this.grpSolution = new GroupBox();
            this.lblSolutionPath = new Label();
            this.txtSolutionPath = new TextBox();
            this.btnBrowseSolution = new Button();
            this.btnLoadSolution = new Button();
            this.btnUnloadSolution = new Button();
            this.grpVMParams = new GroupBox();
            this.lblFlowName = new Label();
            this.txtFlowName = new TextBox();
            this.lblImageSourceName = new Label();
            this.txtImageSourceName = new TextBox();
            this.chkOutMono8 = new CheckBox();
            this.grpVMRun = new GroupBox();
            this.btnRunOnce = new Button();
            this.btnStartContinuous = new Button();
            this.btnStopContinuous = new Button();
            this.lblRunStatus = new Label();
            this.picVMResultView = new PictureBox();
            this.tabLog = new TabPage();
            this.txtLog = new TextBox();
            this.btnClearLog = new Button();
            this.chkAutoScroll = new CheckBox();
            this.statusStrip = new StatusStrip();
            this.tsslStatus = new ToolStripStatusLabel();
            this.btnGrabOneFrame = new Button();
            this.tabControlMain.SuspendLayout();
            this.tabCamera.SuspendLayout();
            this.grpCameraConnection.SuspendLayout();
            this.grpCameraParams.SuspendLayout();
            this.grpAcquisition.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picCameraView)).BeginInit();
            this.tabVisionMaster.SuspendLayout();
            this.grpSolution.SuspendLayout();
            this.grpVMParams.SuspendLayout();
            this.grpVMRun.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picVMResultView)).BeginInit();
            this.tabLog.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            //
            // tabControlMain
            //
            this.tabControlMain.Controls.Add(this.tabCamera);
            this.tabControlMain.Controls.Add(this.tabVisionMaster);
            this.tabControlMain.Controls.Add(this.tabLog);
            this.tabControlMain.Dock = DockStyle.Fill;
            this.tabControlMain.Location = new Point(0, 0);
            this.tabControlMain.Margin = new Padding(4, 4, 4, 4);
            this.tabControlMain.Name = "tabControlMain";
            this.tabControlMain.SelectedIndex = 0;
            this.tabControlMain.Size = new Size(1378, 815);
            this.tabControlMain.TabIndex = 0;
            //
            // tabCamera
            //
            this.tabCamera.Controls.Add(this.grpCameraConnection);
            this.tabCamera.Controls.Add(this.grpCameraParams);
            this.tabCamera.Controls.Add(this.grpAcquisition);
            this.tabCamera.Controls.Add(this.picCameraView);
            this.tabCamera.Location = new Point(4, 25);
            this.tabCamera.Margin = new Padding(4, 4, 4, 4);
            this.tabCamera.Name = "tabCamera";
            this.tabCamera.Padding = new Padding(4, 4, 4, 4);
            this.tabCamera.Size = new Size(1370, 786);
            this.tabCamera.TabIndex = 0;
            this.tabCamera.Text = "相机控制";
            this.tabCamera.UseVisualStyleBackColor = true;
            //
            // grpCameraConnection
            //
            this.grpCameraConnection.Controls.Add(this.btnRefreshDevices);
            this.grpCameraConnection.Controls.Add(this.cmbDeviceList);
            this.grpCameraConnection.Controls.Add(this.btnConnectCamera);
            this.grpCameraConnection.Controls.Add(this.btnDisconnectCamera);
            this.grpCameraConnection.Location = new Point(10, 10);
            this.grpCameraConnection.Margin = new Padding(4, 4, 4, 4);
            this.grpCameraConnection.Name = "grpCameraConnection";
            this.grpCameraConnection.Padding = new Padding(4, 4, 4, 4);
            this.grpCameraConnection.Size = new Size(475, 125);
            this.grpCameraConnection.TabIndex = 0;
            this.grpCameraConnection.TabStop = false;
            this.grpCameraConnection.Text = "设备连接";
            //
            // btnRefreshDevices
            //
            this.btnRefreshDevices.Location = new Point(12, 28);
            this.btnRefreshDevices.Margin = new Padding(4, 4, 4, 4);
            this.btnRefreshDevices.Name = "btnRefreshDevices";
            this.btnRefreshDevices.Size = new Size(125, 35);
            this.btnRefreshDevices.TabIndex = 0;
            this.btnRefreshDevices.Text = "枚举设备";
            this.btnRefreshDevices.UseVisualStyleBackColor = true;
            this.btnRefreshDevices.Click += new EventHandler(this.btnRefreshDevices_Click);
            //
            // cmbDeviceList
            //
            this.cmbDeviceList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbDeviceList.Location = new Point(150, 31);
            this.cmbDeviceList.Margin = new Padding(4, 4, 4, 4);
            this.cmbDeviceList.Name = "cmbDeviceList";
            this.cmbDeviceList.Size = new Size(312, 23);
            this.cmbDeviceList.TabIndex = 1;
            //
            // btnConnectCamera
            //
            this.btnConnectCamera.Location = new Point(12, 72);
            this.btnConnectCamera.Margin = new Padding(4, 4, 4, 4);
            this.btnConnectCamera.Name = "btnConnectCamera";
            this.btnConnectCamera.Size = new Size(125, 35);
            this.btnConnectCamera.TabIndex = 2;
            this.btnConnectCamera.Text = "连接相机";
            this.btnConnectCamera.UseVisualStyleBackColor = true;
            this.btnConnectCamera.Click += new EventHandler(this.btnConnectCamera_Click);
            //
            // btnDisconnectCamera
            //
            this.btnDisconnectCamera.Enabled = false;
            this.btnDisconnectCamera.Location = new Point(150, 72);
            this.btnDisconnectCamera.Margin = new Padding(4, 4, 4, 4);
            this.btnDisconnectCamera.Name = "btnDisconnectCamera";
            this.btnDisconnectCamera.Size = new Size(125, 35);
            this.btnDisconnectCamera.TabIndex = 3;
            this.btnDisconnectCamera.Text = "断开相机";
            this.btnDisconnectCamera.UseVisualStyleBackColor = true;
            this.btnDisconnectCamera.Click += new EventHandler(this.btnDisconnectCamera_Click);
            //
            // grpCameraParams
            //
            this.grpCameraParams.Controls.Add(this.lblExposure);
            this.grpCameraParams.Controls.Add(this.txtExposure);
            this.grpCameraParams.Controls.Add(this.btnSetExposure);
            this.grpCameraParams.Controls.Add(this.lblGain);
            this.grpCameraParams.Controls.Add(this.txtGain);
            this.grpCameraParams.Controls.Add(this.btnSetGain);
            this.grpCameraParams.Location = new Point(10, 142);
            this.grpCameraParams.Margin = new Padding(4, 4, 4, 4);
            this.grpCameraParams.Name = "grpCameraParams";
            this.grpCameraParams.Padding = new Padding(4, 4, 4, 4);
            this.grpCameraParams.Size = new Size(475, 125);
            this.grpCameraParams.TabIndex = 1;
            this.grpCameraParams.TabStop = false;
            this.grpCameraParams.Text = "相机参数";
            //
            // lblExposure
            //
            this.lblExposure.Location = new Point(12, 31);
            this.lblExposure.Margin = new Padding(4, 0, 4, 0);
            this.lblExposure.Name = "lblExposure";
            this.lblExposure.Size = new Size(75, 25);
            this.lblExposure.TabIndex = 0;
            this.lblExposure.Text = "曝光时间:";
            //
            // txtExposure
            //
            this.txtExposure.Location = new Point(94, 28);
            this.txtExposure.Margin = new Padding(4, 4, 4, 4);
            this.txtExposure.Name = "txtExposure";
            this.txtExposure.Size = new Size(124, 25);
            this.txtExposure.TabIndex = 1;
            this.txtExposure.Text = "10000";
            //
            // btnSetExposure
            //
            this.btnSetExposure.Enabled = false;
            this.btnSetExposure.Location = new Point(231, 25);
            this.btnSetExposure.Margin = new Padding(4, 4, 4, 4);
            this.btnSetExposure.Name = "btnSetExposure";
            this.btnSetExposure.Size = new Size(94, 35);
            this.btnSetExposure.TabIndex = 2;
            this.btnSetExposure.Text = "设置";
            this.btnSetExposure.UseVisualStyleBackColor = true;
            this.btnSetExposure.Click += new EventHandler(this.btnSetExposure_Click);
            //
            // lblGain
            //
            this.lblGain.Location = new Point(12, 75);
            this.lblGain.Margin = new Padding(4, 0, 4, 0);
            this.lblGain.Name = "lblGain";
            this.lblGain.Size = new Size(75, 25);
            this.lblGain.TabIndex = 3;
            this.lblGain.Text = "增益:";
            //
            // txtGain
            //
            this.txtGain.Location = new Point(94, 71);
            this.txtGain.Margin = new Padding(4, 4, 4, 4);
            this.txtGain.Name = "txtGain";
            this.txtGain.Size = new Size(124, 25);
            this.txtGain.TabIndex = 4;
            this.txtGain.Text = "1.0";
            //
            // btnSetGain
            //
            this.btnSetGain.Enabled = false;
            this.btnSetGain.Location = new Point(231, 69);
            this.btnSetGain.Margin = new Padding(4, 4, 4, 4);
            this.btnSetGain.Name = "btnSetGain";
            this.btnSetGain.Size = new Size(94, 35);
            this.btnSetGain.TabIndex = 5;
            this.btnSetGain.Text = "设置";
            this.btnSetGain.UseVisualStyleBackColor = true;
            this.btnSetGain.Click += new EventHandler(this.btnSetGain_Click);
            //
            // grpAcquisition
            //
            this.grpAcquisition.Controls.Add(this.btnGrabOneFrame);
            this.grpAcquisition.Controls.Add(this.cmbTriggerMode);
            this.grpAcquisition.Controls.Add(this.lblTriggerMode);
            this.grpAcquisition.Controls.Add(this.btnStartGrabbing);
            this.grpAcquisition.Controls.Add(this.btnStopGrabbing);
            this.grpAcquisition.Controls.Add(this.btnSoftwareTrigger);
            this.grpAcquisition.Controls.Add(this.chkContinuousDisplay);
            this.grpAcquisition.Location = new Point(10, 275);
            this.grpAcquisition.Margin = new Padding(4, 4, 4, 4);
            this.grpAcquisition.Name = "grpAcquisition";
            this.grpAcquisition.Padding = new Padding(4, 4, 4, 4);
            this.grpAcquisition.Size = new Size(475, 175);
            this.grpAcquisition.TabIndex = 2;
            this.grpAcquisition.TabStop = false;
            this.grpAcquisition.Text = "图像采集";
            //
            // cmbTriggerMode
            //
            this.cmbTriggerMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbTriggerMode.Items.AddRange(new object[] {
            "连续采集",
            "软触发"});
            this.cmbTriggerMode.Location = new Point(94, 28);
            this.cmbTriggerMode.Margin = new Padding(4, 4, 4, 4);
            this.cmbTriggerMode.Name = "cmbTriggerMode";
            this.cmbTriggerMode.Size = new Size(149, 23);
            this.cmbTriggerMode.TabIndex = 0;
            this.cmbTriggerMode.SelectedIndexChanged += new EventHandler(this.cmbTriggerMode_SelectedIndexChanged);
            //
            // lblTriggerMode
            //
            this.lblTriggerMode.Location = new Point(12, 31);
            this.lblTriggerMode.Margin = new Padding(4, 0, 4, 0);
            this.lblTriggerMode.Name = "lblTriggerMode";
            this.lblTriggerMode.Size = new Size(75, 25);
            this.lblTriggerMode.TabIndex = 1;
            this.lblTriggerMode.Text = "触发模式:";
            //
            // btnStartGrabbing
            //
            this.btnStartGrabbing.Enabled = false;
            this.btnStartGrabbing.Location = new Point(12, 72);
            this.btnStartGrabbing.Margin = new Padding(4, 4, 4, 4);
            this.btnStartGrabbing.Name = "btnStartGrabbing";
            this.btnStartGrabbing.Size = new Size(125, 35);
            this.btnStartGrabbing.TabIndex = 2;
            this.btnStartGrabbing.Text = "开始采集";
            this.btnStartGrabbing.UseVisualStyleBackColor = true;
            this.btnStartGrabbing.Click += new EventHandler(this.btnStartGrabbing_Click);
            //
            // btnStopGrabbing
            //
            this.btnStopGrabbing.Enabled = false;
            this.btnStopGrabbing.Location = new Point(150, 72);
            this.btnStopGrabbing.Margin = new Padding(4, 4, 4, 4);
            this.btnStopGrabbing.Name = "btnStopGrabbing";
            this.btnStopGrabbing.Size = new Size(125, 35);
            this.btnStopGrabbing.TabIndex = 3;
            this.btnStopGrabbing.Text = "停止采集";
            this.btnStopGrabbing.UseVisualStyleBackColor = true;
            this.btnStopGrabbing.Click += new EventHandler(this.btnStopGrabbing_Click);
            //
            // btnSoftwareTrigger
            //
            this.btnSoftwareTrigger.Enabled = false;
            this.btnSoftwareTrigger.Location = new Point(288, 72);
            this.btnSoftwareTrigger.Margin = new Padding(4, 4, 4, 4);
            this.btnSoftwareTrigger.Name = "btnSoftwareTrigger";
            this.btnSoftwareTrigger.Size = new Size(125, 35);
            this.btnSoftwareTrigger.TabIndex = 4;
            this.btnSoftwareTrigger.Text = "软触发";
            this.btnSoftwareTrigger.UseVisualStyleBackColor = true;
            this.btnSoftwareTrigger.Click += new EventHandler(this.btnSoftwareTrigger_Click);
            //
            // chkContinuousDisplay
            //
            this.chkContinuousDisplay.Checked = true;
            this.chkContinuousDisplay.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkContinuousDisplay.Location = new Point(12, 119);
            this.chkContinuousDisplay.Margin = new Padding(4, 4, 4, 4);
            this.chkContinuousDisplay.Name = "chkContinuousDisplay";
            this.chkContinuousDisplay.Size = new Size(188, 25);
            this.chkContinuousDisplay.TabIndex = 5;
            this.chkContinuousDisplay.Text = "连续显示图像";
            //
            // picCameraView
            //
            this.picCameraView.BackColor = Color.Black;
            this.picCameraView.BorderStyle = BorderStyle.FixedSingle;
            this.picCameraView.Location = new Point(500, 10);
            this.picCameraView.Margin = new Padding(4, 4, 4, 4);
            this.picCameraView.Name = "picCameraView";
            this.picCameraView.Size = new Size(850, 750);
            this.picCameraView.SizeMode = PictureBoxSizeMode.Zoom;
            this.picCameraView.TabIndex = 3;
            this.picCameraView.TabStop = false;
            //
            // tabVisionMaster
            //
            this.tabVisionMaster.Controls.Add(this.grpSolution);
            this.tabVisionMaster.Controls.Add(this.grpVMParams);
            this.tabVisionMaster.Controls.Add(this.grpVMRun);
            this.tabVisionMaster.Controls.Add(this.picVMResultView);
            this.tabVisionMaster.Location = new Point(4, 25);
            this.tabVisionMaster.Margin = new Padding(4, 4, 4, 4);
            this.tabVisionMaster.Name = "tabVisionMaster";
            this.tabVisionMaster.Padding = new Padding(4, 4, 4, 4);
            this.tabVisionMaster.Size = new Size(1370, 786);
            this.tabVisionMaster.TabIndex = 1;
            this.tabVisionMaster.Text = "VisionMaster";
            this.tabVisionMaster.UseVisualStyleBackColor = true;
            //
            // grpSolution
            //
            this.grpSolution.Controls.Add(this.lblSolutionPath);
            this.grpSolution.Controls.Add(this.txtSolutionPath);
            this.grpSolution.Controls.Add(this.btnBrowseSolution);
            this.grpSolution.Controls.Add(this.btnLoadSolution);
            this.grpSolution.Controls.Add(this.btnUnloadSolution);
            this.grpSolution.Location = new Point(10, 10);
            this.grpSolution.Margin = new Padding(4, 4, 4, 4);
            this.grpSolution.Name = "grpSolution";
            this.grpSolution.Padding = new Padding(4, 4, 4, 4);
            this.grpSolution.Size = new Size(475, 138);
            this.grpSolution.TabIndex = 0;
            this.grpSolution.TabStop = false;
            this.grpSolution.Text = "方案管理";
            //
            // lblSolutionPath
            //
            this.lblSolutionPath.Location = new Point(12, 31);
            this.lblSolutionPath.Margin = new Padding(4, 0, 4, 0);
            this.lblSolutionPath.Name = "lblSolutionPath";
            this.lblSolutionPath.Size = new Size(88, 25);
            this.lblSolutionPath.TabIndex = 0;
            this.lblSolutionPath.Text = "方案路径:";
            //
            // txtSolutionPath
            //
            this.txtSolutionPath.Location = new Point(106, 28);
            this.txtSolutionPath.Margin = new Padding(4, 4, 4, 4);
            this.txtSolutionPath.Name = "txtSolutionPath";
            this.txtSolutionPath.Size = new Size(349, 25);
            this.txtSolutionPath.TabIndex = 1;
            //
            // btnBrowseSolution
            //
            this.btnBrowseSolution.Location = new Point(12, 69);
            this.btnBrowseSolution.Margin = new Padding(4, 4, 4, 4);
            this.btnBrowseSolution.Name = "btnBrowseSolution";
            this.btnBrowseSolution.Size = new Size(125, 35);
            this.btnBrowseSolution.TabIndex = 2;
            this.btnBrowseSolution.Text = "浏览...";
            this.btnBrowseSolution.UseVisualStyleBackColor = true;
            this.btnBrowseSolution.Click += new EventHandler(this.btnBrowseSolution_Click);
            //
            // btnLoadSolution
            //
            this.btnLoadSolution.Location = new Point(150, 69);
            this.btnLoadSolution.Margin = new Padding(4, 4, 4, 4);
            this.btnLoadSolution.Name = "btnLoadSolution";
            this.btnLoadSolution.Size = new Size(125, 35);
            this.btnLoadSolution.TabIndex = 3;
            this.btnLoadSolution.Text = "加载方案";
            this.btnLoadSolution.UseVisualStyleBackColor = true;
            this.btnLoadSolution.Click += new EventHandler(this.btnLoadSolution_Click);
            //
            // btnUnloadSolution
            //
            this.btnUnloadSolution.Enabled = false;
            this.btnUnloadSolution.Location = new Point(288, 69);
            this.btnUnloadSolution.Margin = new Padding(4, 4, 4, 4);
            this.btnUnloadSolution.Name = "btnUnloadSolution";
            this.btnUnloadSolution.Size = new Size(125, 35);
            this.btnUnloadSolution.TabIndex = 4;
            this.btnUnloadSolution.Text = "卸载方案";
            this.btnUnloadSolution.UseVisualStyleBackColor = true;
            this.btnUnloadSolution.Click += new EventHandler(this.btnUnloadSolution_Click);
            //
            // grpVMParams
            //
            this.grpVMParams.Controls.Add(this.lblFlowName);
            this.grpVMParams.Controls.Add(this.txtFlowName);
            this.grpVMParams.Controls.Add(this.lblImageSourceName);
            this.grpVMParams.Controls.Add(this.txtImageSourceName);
            this.grpVMParams.Controls.Add(this.chkOutMono8);
            this.grpVMParams.Location = new Point(10, 155);
            this.grpVMParams.Margin = new Padding(4, 4, 4, 4);
            this.grpVMParams.Name = "grpVMParams";
            this.grpVMParams.Padding = new Padding(4, 4, 4, 4);
            this.grpVMParams.Size = new Size(475, 162);
            this.grpVMParams.TabIndex = 1;
            this.grpVMParams.TabStop = false;
            this.grpVMParams.Text = "流程参数";
            //
            // lblFlowName
            //
            this.lblFlowName.Location = new Point(12, 31);
            this.lblFlowName.Margin = new Padding(4, 0, 4, 0);
            this.lblFlowName.Name = "lblFlowName";
            this.lblFlowName.Size = new Size(100, 25);
            this.lblFlowName.TabIndex = 0;
            this.lblFlowName.Text = "流程名称:";
            //
            // txtFlowName
            //
            this.txtFlowName.Location = new Point(119, 28);
            this.txtFlowName.Margin = new Padding(4, 4, 4, 4);
            this.txtFlowName.Name = "txtFlowName";
            this.txtFlowName.Size = new Size(249, 25);
            this.txtFlowName.TabIndex = 1;
            this.txtFlowName.Text = "Flow1";
            //
            // lblImageSourceName
            //
            this.lblImageSourceName.Location = new Point(12, 75);
            this.lblImageSourceName.Margin = new Padding(4, 0, 4, 0);
            this.lblImageSourceName.Name = "lblImageSourceName";
            this.lblImageSourceName.Size = new Size(100, 25);
            this.lblImageSourceName.TabIndex = 2;
            this.lblImageSourceName.Text = "图像输入模块:";
            //
            // txtImageSourceName
            //
            this.txtImageSourceName.Location = new Point(119, 71);
            this.txtImageSourceName.Margin = new Padding(4, 4, 4, 4);
            this.txtImageSourceName.Name = "txtImageSourceName";
            this.txtImageSourceName.Size = new Size(249, 25);
            this.txtImageSourceName.TabIndex = 3;
            this.txtImageSourceName.Text = "Image Source1";
            //
            // chkOutMono8
            //
            this.chkOutMono8.Checked = true;
            this.chkOutMono8.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkOutMono8.Location = new Point(12, 119);
            this.chkOutMono8.Margin = new Padding(4, 4, 4, 4);
            this.chkOutMono8.Name = "chkOutMono8";
            this.chkOutMono8.Size = new Size(250, 25);
            this.chkOutMono8.TabIndex = 4;
            this.chkOutMono8.Text = "输出Mono8灰度图";
            //
            // grpVMRun
            //
            this.grpVMRun.Controls.Add(this.btnRunOnce);
            this.grpVMRun.Controls.Add(this.btnStartContinuous);
            this.grpVMRun.Controls.Add(this.btnStopContinuous);
            this.grpVMRun.Controls.Add(this.lblRunStatus);
            this.grpVMRun.Location = new Point(10, 325);
            this.grpVMRun.Margin = new Padding(4, 4, 4, 4);
            this.grpVMRun.Name = "grpVMRun";
            this.grpVMRun.Padding = new Padding(4, 4, 4, 4);
            this.grpVMRun.Size = new Size(475, 150);
            this.grpVMRun.TabIndex = 2;
            this.grpVMRun.TabStop = false;
            this.grpVMRun.Text = "流程执行";
            //
            // btnRunOnce
            //
            this.btnRunOnce.Location = new Point(12, 28);
            this.btnRunOnce.Margin = new Padding(4, 4, 4, 4);
            this.btnRunOnce.Name = "btnRunOnce";
            this.btnRunOnce.Size = new Size(138, 38);
            this.btnRunOnce.TabIndex = 0;
            this.btnRunOnce.Text = "单次执行(采图+检测)";
            this.btnRunOnce.UseVisualStyleBackColor = true;
            this.btnRunOnce.Click += new EventHandler(this.btnRunOnce_Click);
            //
            // btnStartContinuous
            //
            this.btnStartContinuous.Location = new Point(162, 28);
            this.btnStartContinuous.Margin = new Padding(4, 4, 4, 4);
            this.btnStartContinuous.Name = "btnStartContinuous";
            this.btnStartContinuous.Size = new Size(138, 38);
            this.btnStartContinuous.TabIndex = 1;
            this.btnStartContinuous.Text = "连续执行";
            this.btnStartContinuous.UseVisualStyleBackColor = true;
            this.btnStartContinuous.Click += new EventHandler(this.btnStartContinuous_Click);
            //
            // btnStopContinuous
            //
            this.btnStopContinuous.Enabled = false;
            this.btnStopContinuous.Location = new Point(312, 28);
            this.btnStopContinuous.Margin = new Padding(4, 4, 4, 4);
            this.btnStopContinuous.Name = "btnStopContinuous";
            this.btnStopContinuous.Size = new Size(138, 38);
            this.btnStopContinuous.TabIndex = 2;
            this.btnStopContinuous.Text = "停止连续";
            this.btnStopContinuous.UseVisualStyleBackColor = true;
            this.btnStopContinuous.Click += new EventHandler(this.btnStopContinuous_Click);
            //
            // lblRunStatus
            //
            this.lblRunStatus.Location = new Point(12, 75);
            this.lblRunStatus.Margin = new Padding(4, 0, 4, 0);
            this.lblRunStatus.Name = "lblRunStatus";
            this.lblRunStatus.Size = new Size(438, 50);
            this.lblRunStatus.TabIndex = 3;
            this.lblRunStatus.Text = "就绪";
            //
            // picVMResultView
            //
            this.picVMResultView.BackColor = Color.Black;
            this.picVMResultView.BorderStyle = BorderStyle.FixedSingle;
            this.picVMResultView.Location = new Point(500, 10);
            this.picVMResultView.Margin = new Padding(4, 4, 4, 4);
            this.picVMResultView.Name = "picVMResultView";
            this.picVMResultView.Size = new Size(850, 750);
            this.picVMResultView.SizeMode = PictureBoxSizeMode.Zoom;
            this.picVMResultView.TabIndex = 3;
            this.picVMResultView.TabStop = false;
            //
            // tabLog
            //
            this.tabLog.Controls.Add(this.txtLog);
            this.tabLog.Controls.Add(this.btnClearLog);
            this.tabLog.Controls.Add(this.chkAutoScroll);
            this.tabLog.Location = new Point(4, 25);
            this.tabLog.Margin = new Padding(4, 4, 4, 4);
            this.tabLog.Name = "tabLog";
            this.tabLog.Padding = new Padding(4, 4, 4, 4);
            this.tabLog.Size = new Size(1370, 786);
            this.tabLog.TabIndex = 2;
            this.tabLog.Text = "运行日志";
            this.tabLog.UseVisualStyleBackColor = true;
            //
            // txtLog
            //
            this.txtLog.Dock = DockStyle.Fill;
            this.txtLog.Font = new Font("Consolas", 9F);
            this.txtLog.Location = new Point(4, 4);
            this.txtLog.Margin = new Padding(4, 4, 4, 4);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = ScrollBars.Vertical;
            this.txtLog.Size = new Size(1362, 778);
            this.txtLog.TabIndex = 0;
            //
            // btnClearLog
            //
            this.btnClearLog.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnClearLog.Location = new Point(1253, 747);
            this.btnClearLog.Margin = new Padding(4, 4, 4, 4);
            this.btnClearLog.Name = "btnClearLog";
            this.btnClearLog.Size = new Size(100, 31);
            this.btnClearLog.TabIndex = 1;
            this.btnClearLog.Text = "清空日志";
            this.btnClearLog.UseVisualStyleBackColor = true;
            this.btnClearLog.Click += new EventHandler(this.btnClearLog_Click);
            //
            // chkAutoScroll
            //
            this.chkAutoScroll.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.chkAutoScroll.Checked = true;
            this.chkAutoScroll.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAutoScroll.Location = new Point(8, 749);
            this.chkAutoScroll.Margin = new Padding(4, 4, 4, 4);
            this.chkAutoScroll.Name = "chkAutoScroll";
            this.chkAutoScroll.Size = new Size(150, 25);
            this.chkAutoScroll.TabIndex = 2;
            this.chkAutoScroll.Text = "自动滚动";
            //
            // statusStrip
            //
            this.statusStrip.ImageScalingSize = new Size(20, 20);
            this.statusStrip.Items.AddRange(new ToolStripItem[] {
            this.tsslStatus});
            this.statusStrip.Location = new Point(0, 815);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Padding = new Padding(1, 0, 18, 0);
            this.statusStrip.Size = new Size(1378, 26);
            this.statusStrip.TabIndex = 1;
            //
            // tsslStatus
            //
            this.tsslStatus.Name = "tsslStatus";
            this.tsslStatus.Size = new Size(39, 20);
            this.tsslStatus.Text = "就绪";
            //
            // btnGrabOneFrame
            //
            this.btnGrabOneFrame.Location = new Point(288, 21);
            this.btnGrabOneFrame.Margin = new Padding(4);
            this.btnGrabOneFrame.Name = "btnGrabOneFrame";
            this.btnGrabOneFrame.Size = new Size(125, 35);
            this.btnGrabOneFrame.TabIndex = 6;
            this.btnGrabOneFrame.Text = "开始采集";
            this.btnGrabOneFrame.UseVisualStyleBackColor = true;
            this.btnGrabOneFrame.Click += new EventHandler(this.btnGrabOneFrame_Click);
            //
            // MainForm
            //
            this.AutoScaleDimensions = new SizeF(120F, 120F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(1378, 841);
            this.Controls.Add(this.tabControlMain);
            this.Controls.Add(this.statusStrip);
            this.Margin = new Padding(4, 4, 4, 4);
            this.MinimumSize = new Size(1396, 888);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "华睿相机 × 海康VisionMaster 集成检测系统";
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.tabControlMain.ResumeLayout(false);
            this.tabCamera.ResumeLayout(false);
            this.grpCameraConnection.ResumeLayout(false);
            this.grpCameraParams.ResumeLayout(false);
            this.grpCameraParams.PerformLayout();
            this.grpAcquisition.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picCameraView)).EndInit();
            this.tabVisionMaster.ResumeLayout(false);
            this.grpSolution.ResumeLayout(false);
            this.grpSolution.PerformLayout();
            this.grpVMParams.ResumeLayout(false);
            this.grpVMParams.PerformLayout();
            this.grpVMRun.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picVMResultView)).EndInit();
            this.tabLog.ResumeLayout(false);
            this.tabLog.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Called when the form is disposed, which happens after FormClosing has already released
        /// the camera and the bridge.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only designer components are released here. The camera and bridge are released in
            // MainForm_FormClosing.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The base class disposes the child controls, including any Bitmap still referenced by
            // a picture box's Image only when that control disposes it.
            base.Dispose(disposing);
        }
    }
}
