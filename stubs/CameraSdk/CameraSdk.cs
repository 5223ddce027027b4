// Stand-in for the camera maker's SDK, which drives real devices that are not here. It offers
// virtual cameras with only the calls that HuarayCamera makes, and computes their frames from
// their settings. The number of cameras comes from the environment variable
// VIRTUAL_CAMERA_COUNT (2 when unset): even ones are Mono8, odd ones BGR8 colour.
using System;
using System.Collections.Generic;
using System.Threading;

namespace CameraSdk
{
    /// <summary>Status codes returned by the SDK's calls; OK is success.</summary>
    public static class Status
    {
        public const int OK = 0;
        public const int NotFound = -1;
        public const int Busy = -2;
        public const int NotOpened = -3;
        public const int UnknownFeature = -4;
        public const int OutOfRange = -5;
        public const int WrongState = -6;
        public const int Timeout = -7;
        public const int DeviceLost = -8;
    }

    public class DeviceEntry
    {
        public string InterfaceName { get; set; }
        public string Model { get; set; }
        public string Serial { get; set; }
    }

    public class RawFrame
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int PixelFormat { get; set; }
        public long FrameId { get; set; }
        public byte[] Data { get; set; }
    }

    public static class DeviceSystem
    {
        private static readonly List<VirtualCamera> _cameras = new List<VirtualCamera>();

        public static List<DeviceEntry> EnumDevices()
        {
            int count;
            if (!int.TryParse(Environment.GetEnvironmentVariable("VIRTUAL_CAMERA_COUNT"), out count) || count < 0)
            {
                count = 2;
            }

            var list = new List<DeviceEntry>();
            lock (_cameras)
            {
                for (int i = 0; i < count; i++)
                {
                    // An unplugged camera is found again as a new device, as after replugging.
                    if (i == _cameras.Count) _cameras.Add(new VirtualCamera(i));
                    else if (_cameras[i].Unplugged) _cameras[i] = new VirtualCamera(i);
                    list.Add(_cameras[i].Entry);
                }
            }
            return list;
        }

        public static int Open(string serial, out VirtualCamera camera)
        {
            lock (_cameras)
            {
                camera = _cameras.Find(c => c.Entry.Serial == serial && !c.Unplugged);
            }
            return camera == null ? Status.NotFound : camera.Open();
        }

        /// <summary>Pulls a virtual camera's cable: only a test's own call does this.</summary>
        public static void Unplug(string serial)
        {
            VirtualCamera camera;
            lock (_cameras)
            {
                camera = _cameras.Find(c => c.Entry.Serial == serial);
            }
            camera?.Unplug();
        }
    }

    public class VirtualCamera
    {
        private const int Width = 330;
        private const int Height = 250;
        private const int Mono8 = 0x01080001;
        private const int BGR8 = 0x02180015;

        private readonly object _lock = new object();
        private readonly Queue<RawFrame> _queue = new Queue<RawFrame>();
        private readonly bool _colour;
        private double _exposure = 10000;
        private double _gain = 1.0;
        private bool _triggerOn;
        private int _bufferCount = 8;
        private bool _opened;
        private bool _streaming;
        private long _frameId;
        private Timer _timer;

        public event EventHandler Lost;

        internal VirtualCamera(int index)
        {
            _colour = index % 2 == 1;
            Entry = new DeviceEntry
            {
                InterfaceName = "GigE",
                Model = _colour ? "Virtual-Color" : "Virtual-Mono",
                Serial = "VC" + index.ToString("D4")
            };
        }

        internal DeviceEntry Entry { get; }

        internal bool Unplugged { get; private set; }

        internal int Open()
        {
            lock (_lock)
            {
                if (_opened) return Status.Busy;
                _opened = true;
                return Status.OK;
            }
        }

        private int State()
        {
            if (Unplugged) return Status.DeviceLost;
            return _opened ? Status.OK : Status.NotOpened;
        }

        public int GetDouble(string name, out double value)
        {
            lock (_lock)
            {
                value = 0;
                if (State() != Status.OK) return State();
                if (name == "ExposureTime") value = _exposure;
                else if (name == "Gain") value = _gain;
                else return Status.UnknownFeature;
                return Status.OK;
            }
        }

        public int SetDouble(string name, double value)
        {
            lock (_lock)
            {
                if (State() != Status.OK) return State();
                if (name == "ExposureTime")
                {
                    if (value < 10 || value > 1000000) return Status.OutOfRange;
                    _exposure = value;
                }
                else if (name == "Gain")
                {
                    if (value < 1 || value > 32) return Status.OutOfRange;
                    _gain = value;
                }
                else return Status.UnknownFeature;
                return Status.OK;
            }
        }

        public int GetEnum(string name, out string value)
        {
            lock (_lock)
            {
                value = null;
                if (State() != Status.OK) return State();
                if (name == "TriggerMode") value = _triggerOn ? "On" : "Off";
                else return Status.UnknownFeature;
                return Status.OK;
            }
        }

        public int SetEnum(string name, string value)
        {
            lock (_lock)
            {
                if (State() != Status.OK) return State();
                if (name == "TriggerMode")
                {
                    if (value != "Off" && value != "On") return Status.OutOfRange;
                    _triggerOn = value == "On";
                }
                else if (name == "TriggerSource")
                {
                    // Software is the only source that a virtual camera has.
                    if (value != "Software") return Status.OutOfRange;
                }
                else return Status.UnknownFeature;
                return Status.OK;
            }
        }

        public int SetBufferCount(int count)
        {
            lock (_lock)
            {
                if (State() != Status.OK) return State();
                if (count < 1) return Status.OutOfRange;
                _bufferCount = count;
                return Status.OK;
            }
        }

        public int StartStream()
        {
            lock (_lock)
            {
                if (State() != Status.OK) return State();
                if (_streaming) return Status.WrongState;
                _streaming = true;
                _queue.Clear();
                // About ten frames a second come by themselves while the trigger is off.
                _timer = new Timer(_ => { lock (_lock) { if (_streaming && !_triggerOn) Enqueue(); } }, null, 100, 100);
                return Status.OK;
            }
        }

        public int StopStream()
        {
            lock (_lock)
            {
                if (State() != Status.OK) return State();
                StopLocked();
                return Status.OK;
            }
        }

        public int ExecuteCommand(string name)
        {
            lock (_lock)
            {
                if (State() != Status.OK) return State();
                if (name != "TriggerSoftware") return Status.UnknownFeature;
                if (!_streaming || !_triggerOn) return Status.WrongState;
                Enqueue();
                return Status.OK;
            }
        }

        public int GetFrame(int timeoutMs, out RawFrame frame)
        {
            frame = null;
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (_lock)
            {
                while (_queue.Count == 0)
                {
                    if (State() != Status.OK) return State();
                    if (!_streaming) return Status.WrongState;
                    int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0) return Status.Timeout;
                    Monitor.Wait(_lock, left);
                }
                frame = _queue.Dequeue();
                return Status.OK;
            }
        }

        public int Close()
        {
            lock (_lock)
            {
                StopLocked();
                _opened = false;
                return Status.OK;
            }
        }

        internal void Unplug()
        {
            lock (_lock)
            {
                Unplugged = true;
                StopLocked();
            }
            Lost?.Invoke(this, EventArgs.Empty);
        }

        private void StopLocked()
        {
            _streaming = false;
            _timer?.Dispose();
            _timer = null;
            _queue.Clear();
            Monitor.PulseAll(_lock);
        }

        private void Enqueue()
        {
            // A full buffer drops its oldest frame.
            if (_queue.Count >= _bufferCount) _queue.Dequeue();
            _queue.Enqueue(MakeFrame(++_frameId));
            Monitor.PulseAll(_lock);
        }

        private RawFrame MakeFrame(long id)
        {
            // A moving pattern, scaled by exposure and gain: 10000 µs at gain 1 gives a mean of
            // about 128.
            double factor = _exposure / 10000 * _gain;
            int channels = _colour ? 3 : 1;
            var data = new byte[Width * Height * channels];
            int shift = (int)(id * 10);
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    int i = (y * Width + x) * channels;
                    data[i] = Level(x + 2 * y + shift, factor);
                    if (_colour)
                    {
                        data[i + 1] = Level(2 * x - shift, factor);
                        data[i + 2] = Level(3 * y + shift, factor);
                    }
                }
            }
            return new RawFrame { Width = Width, Height = Height, PixelFormat = _colour ? BGR8 : Mono8, FrameId = id, Data = data };
        }

        private static byte Level(int v, double factor)
        {
            return (byte)Math.Min(255, ((v & 127) + 64) * factor);
        }
    }
}
