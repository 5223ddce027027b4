/*
 * Wraps one SDK camera. Open looks a device up by serial number and reads its stored trigger mode.
 * StartGrabbing starts the stream and a background thread, which pulls frames in a loop, copies
 * each one and raises FrameReceived on that thread. GetOneFrame shares _waitLock, _waiting and
 * _waitedFrame with that thread to take the first frame after its call, and it starts and stops
 * the stream itself when the stream was not already running. Failed SDK calls made through Check
 * become InvalidOperationException, while a failed frame read in the grab thread ends the loop and
 * raises StreamError.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CameraSdk;

namespace HuarayVMCore.Camera
{
    /// <summary>
    /// A camera through its SDK: enumeration, features, the grab thread and its events.
    /// </summary>
    public class HuarayCamera : IDisposable
    {
        /// <summary>
        /// Set by Open and cleared by Close; it stays set after a loss, so Close can still release
        /// the device.
        /// </summary>
        private VirtualCamera _device;
        private Thread _grabThread;
        /// <summary>
        /// Volatile because the grab thread reads it on each pass, while StopGrabbing clears it
        /// from the caller's thread and the grab thread clears it itself on a read error.
        /// </summary>
        private volatile bool _isGrabbing;
        private volatile bool _lost;
        /// <summary>
        /// Cached so GetOneFrame knows whether a frame comes only after a software trigger; it is
        /// read from the device in Open and updated by SetTriggerMode.
        /// </summary>
        private TriggerMode _triggerMode = TriggerMode.Off;

        // GetOneFrame waits here for the next frame that the grab thread takes.
        private readonly object _waitLock = new object();
        /// <summary>
        /// True only while a GetOneFrame call is collecting; the grab thread hands over a frame
        /// only then and only if none is held yet, so the first frame after the reset wins.
        /// </summary>
        private bool _waiting;
        private FrameReceivedEventArgs _waitedFrame;

        public event EventHandler<FrameReceivedEventArgs> FrameReceived;
        public event EventHandler<CameraConnectionEventArgs> ConnectionChanged;
        public event EventHandler<CameraStreamErrorEventArgs> StreamError;

        /// <summary>
        /// A lost device still holds _device, yet it counts as not opened.
        /// </summary>
        public bool IsOpened => _device != null && !_lost;

        public bool IsGrabbing => _isGrabbing;

        public static List<CameraDeviceInfo> EnumerateDevices()
        {
            var list = new List<CameraDeviceInfo>();
            foreach (DeviceEntry entry in DeviceSystem.EnumDevices())
            {
                list.Add(new CameraDeviceInfo
                {
                    InterfaceType = entry.InterfaceName,
                    ModelName = entry.Model,
                    SerialNumber = entry.Serial
                });
            }
            return list;
        }

        public void Open(CameraDeviceInfo info)
        {
            // Closing first releases any previous device, so one instance holds at most one open
            // camera.
            Close();
            VirtualCamera device;
            // A failed open throws here while _device is still null, so the instance stays closed.
            Check(DeviceSystem.Open(info.SerialNumber, out device), "打开相机");
            _device = device;
            _lost = false;
            // Subscribed only after the open has succeeded; Close unsubscribes it.
            device.Lost += OnDeviceLost;
            // The device keeps its trigger mode from earlier sessions.
            string mode;
            Check(device.GetEnum("TriggerMode", out mode), "读取触发模式");
            // Any value other than "On" is taken as Off.
            _triggerMode = mode == "On" ? TriggerMode.On : TriggerMode.Off;
            ConnectionChanged?.Invoke(this, new CameraConnectionEventArgs(true));
        }

        public void Close()
        {
            if (_device == null) return;
            // Taken before teardown: after a loss, OnDeviceLost has already reported the
            // disconnection, so Close does not report it a second time.
            bool wasOpened = IsOpened;
            StopGrabbing();
            _device.Lost -= OnDeviceLost;
            int ret = _device.Close();
            _device = null;
            // The status is checked only after _device has been cleared, so a failing close still
            // leaves the instance closed.
            Check(ret, "关闭相机");
            if (wasOpened)
            {
                ConnectionChanged?.Invoke(this, new CameraConnectionEventArgs(false));
            }
        }

        public double GetExposureTime()
        {
            return GetDoubleFeatureValue("ExposureTime");
        }

        public double GetGain()
        {
            return GetDoubleFeatureValue("Gain");
        }

        public void SetGain(double gain)
        {
            SetDoubleFeatureValue("Gain", gain);
        }

        public void SetDoubleFeatureValue(string name, double value)
        {
            Check(Device.SetDouble(name, value), "设置" + name);
        }

        private double GetDoubleFeatureValue(string name)
        {
            double value;
            Check(Device.GetDouble(name, out value), "读取" + name);
            return value;
        }

        public void SetTriggerMode(TriggerMode mode, TriggerSource source)
        {
            Check(Device.SetEnum("TriggerSource", source.ToString()), "设置触发源");
            Check(Device.SetEnum("TriggerMode", mode.ToString()), "设置触发模式");
            // Updated only after both calls have succeeded, so a failure leaves the cached mode as
            // it was.
            _triggerMode = mode;
        }

        public void SetBufferCount(int count)
        {
            Check(Device.SetBufferCount(count), "设置缓存数量");
        }

        public void StartGrabbing()
        {
            // A second call while grabbing does nothing, so GetOneFrame can call this without
            // checking first.
            if (_isGrabbing) return;
            Check(Device.StartStream(), "开始采集");
            _isGrabbing = true;
            _grabThread = new Thread(GrabLoop) { IsBackground = true, Name = "CameraGrab" };
            // The thread gets the device as its argument instead of reading _device, which Close
            // clears.
            _grabThread.Start(_device);
        }

        public void StopGrabbing()
        {
            if (!_isGrabbing) return;
            // The flag goes down first, so the grab thread takes the stopped stream as an end
            // and not as an error.
            _isGrabbing = false;
            int ret = _device.StopStream();
            // Waits for the grab thread to leave its loop, at most about the 500 ms wait of its
            // pending GetFrame, before the stream's status is checked.
            _grabThread.Join();
            Check(ret, "停止采集");
        }

        public void TriggerSoftware()
        {
            Check(Device.ExecuteCommand("TriggerSoftware"), "软触发");
        }

        /// <summary>
        /// Returns the next frame, or null once the timeout has passed.
        /// </summary>
        public FrameReceivedEventArgs GetOneFrame(int timeoutMs)
        {
            // Taken before StartGrabbing so that the finally block stops only a stream that this
            // call started; a stream that the caller started keeps running.
            bool startedHere = !_isGrabbing;
            lock (_waitLock)
            {
                // Reset and armed before the stream starts, so a frame that arrives just after
                // StartGrabbing is not missed.
                _waitedFrame = null;
                _waiting = true;
            }
            try
            {
                StartGrabbing();
                // With the trigger on, frames come only when triggered, so one trigger is fired;
                // with it off, the free-running stream is awaited.
                if (_triggerMode == TriggerMode.On)
                {
                    TriggerSoftware();
                }

                DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                lock (_waitLock)
                {
                    while (_waitedFrame == null)
                    {
                        // Recomputed on each pass because Monitor.Wait can return early; for
                        // example, a 1000 ms timeout with 300 ms already gone waits 700 ms more.
                        int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                        // A zero or negative timeout returns null at once unless a frame has
                        // already arrived.
                        if (left <= 0) return null;
                        Monitor.Wait(_waitLock, left);
                    }
                    return _waitedFrame;
                }
            }
            finally
            {
                lock (_waitLock)
                {
                    // Disarmed before the stream stops, so frames that still arrive are not
                    // stored.
                    _waiting = false;
                }
                if (startedHere)
                {
                    StopGrabbing();
                }
            }
        }

        public void Dispose()
        {
            Close();
        }

        private VirtualCamera Device
        {
            get
            {
                // Checked on every feature call, so after a loss these calls throw here instead of
                // reaching the SDK.
                if (!IsOpened) throw new InvalidOperationException("相机未打开");
                return _device;
            }
        }

        /// <summary>
        /// Runs on the grab thread until _isGrabbing drops; each GetFrame waits up to 500 ms, so a
        /// timeout just loops back to recheck the flag.
        /// </summary>
        private void GrabLoop(object state)
        {
            var device = (VirtualCamera)state;
            while (_isGrabbing)
            {
                RawFrame raw;
                int ret = device.GetFrame(500, out raw);
                if (!_isGrabbing) break;
                if (ret == Status.Timeout) continue;
                if (ret != Status.OK)
                {
                    // Cleared by the thread itself so that IsGrabbing reports the end of grabbing.
                    _isGrabbing = false;
                    StreamError?.Invoke(this, new CameraStreamErrorEventArgs("取帧失败: " + Describe(ret)));
                    break;
                }

                // The pixels are cloned so that the event's array belongs to this frame alone.
                var frame = new FrameReceivedEventArgs(raw.Width, raw.Height, raw.PixelFormat, raw.FrameId, (byte[])raw.Data.Clone());
                lock (_waitLock)
                {
                    if (_waiting && _waitedFrame == null)
                    {
                        _waitedFrame = frame;
                        Monitor.PulseAll(_waitLock);
                    }
                }
                // Raised on the grab thread outside the lock, after any waiting GetOneFrame has
                // been given the same frame object.
                FrameReceived?.Invoke(this, frame);
            }
        }

        private void OnDeviceLost(object sender, EventArgs e)
        {
            // Only marks the loss; the device stays held until Close, which then skips a second
            // disconnection event.
            _lost = true;
            ConnectionChanged?.Invoke(this, new CameraConnectionEventArgs(false));
        }

        private static void Check(int ret, string action)
        {
            if (ret != Status.OK)
            {
                throw new InvalidOperationException(action + "失败: " + Describe(ret));
            }
        }

        private static string Describe(int ret)
        {
            switch (ret)
            {
                case Status.NotFound: return "未找到设备";
                case Status.Busy: return "设备已被占用";
                case Status.NotOpened: return "设备未打开";
                case Status.UnknownFeature: return "不支持的参数";
                case Status.OutOfRange: return "参数超出范围";
                case Status.WrongState: return "当前状态不允许此操作";
                case Status.Timeout: return "超时";
                case Status.DeviceLost: return "设备已断开";
                // Codes without a case are shown as their number.
                default: return "错误码 " + ret;
            }
        }
    }
}
