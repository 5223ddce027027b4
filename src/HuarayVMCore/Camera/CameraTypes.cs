/*
 * Plain types that HuarayCamera exchanges with its callers: trigger settings, the device records
 * that enumeration returns, and the argument objects for its frame, connection and stream-error
 * events.
 */
using System;

namespace HuarayVMCore.Camera
{
    /// <summary>
    /// SetTriggerMode sends the member's name to the device as the enum value, so the names must
    /// stay exactly "Off" and "On".
    /// </summary>
    public enum TriggerMode
    {
        Off,
        On
    }

    public enum TriggerSource
    {
        Software
    }

    /// <summary>
    /// An enumerated device; Open finds it by its serial number.
    /// </summary>
    public class CameraDeviceInfo
    {
        public string InterfaceType { get; set; }
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
    }

    public class FrameReceivedEventArgs : EventArgs
    {
        public FrameReceivedEventArgs(int width, int height, int pixelFormat, long frameNumber, byte[] data)
        {
            Width = width;
            Height = height;
            PixelFormat = pixelFormat;
            FrameNumber = frameNumber;
            Data = data;
        }

        public int Width { get; }
        public int Height { get; }
        /// <summary>
        /// The SDK's numeric format code, which ImageConverter matches against its Mono8 and BGR8
        /// constants.
        /// </summary>
        public int PixelFormat { get; }
        public long FrameNumber { get; }

        /// <summary>A copy of the frame's pixels, rows packed without padding.</summary>
        public byte[] Data { get; }
    }

    public class CameraConnectionEventArgs : EventArgs
    {
        /// <summary>
        /// HuarayCamera raises false both from Close and when the device reports that it is lost.
        /// </summary>
        public CameraConnectionEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; }
    }

    public class CameraStreamErrorEventArgs : EventArgs
    {
        public CameraStreamErrorEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }
}
