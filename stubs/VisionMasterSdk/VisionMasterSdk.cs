// Stand-in for VisionMaster's SDK. VisionMaster is a host program that is not here: this library
// has only the calls that VMBridge makes. Its solution files are plain text, a line a flow:
//   flow name | image source module name | threshold (0-255)
// Lines that start with # are comments. Running a flow thresholds the image that its source
// holds, byte by byte, and publishes the result as the flow's output "ImageData".
using System;
using System.Collections.Generic;
using System.IO;

namespace VM.PlatformSDKCS
{
    public class ImageBaseData
    {
        public byte[] Data { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int PixelFormat { get; set; }
    }

    public class VmException : Exception
    {
        public VmException(string message) : base(message)
        {
        }
    }

    public class VmSolution
    {
        private readonly Dictionary<string, VmProcedure> _procedures;

        private VmSolution(Dictionary<string, VmProcedure> procedures)
        {
            _procedures = procedures;
        }

        /// <summary>The stand-in's files are not encrypted, so the password is not needed.</summary>
        public static VmSolution Load(string path, string password)
        {
            if (!File.Exists(path)) throw new VmException("方案文件不存在: " + path);

            var procedures = new Dictionary<string, VmProcedure>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;

                string[] parts = line.Split('|');
                int threshold = -1;
                if (parts.Length != 3 || !int.TryParse(parts[2].Trim(), out threshold) || threshold < 0 || threshold > 255
                    || procedures.ContainsKey(parts[0].Trim()))
                {
                    throw new VmException("方案文件格式错误: " + line);
                }
                procedures[parts[0].Trim()] = new VmProcedure(new ImageSourceModule(parts[1].Trim()), threshold);
            }
            if (procedures.Count == 0) throw new VmException("方案中没有流程: " + path);
            return new VmSolution(procedures);
        }

        /// <summary>Returns null when the solution has no flow of that name.</summary>
        public VmProcedure GetProcedure(string name)
        {
            VmProcedure procedure;
            _procedures.TryGetValue(name, out procedure);
            return procedure;
        }

        public void Close()
        {
            _procedures.Clear();
        }
    }

    public class VmProcedure
    {
        private readonly Dictionary<string, ImageBaseData> _outputs = new Dictionary<string, ImageBaseData>();
        private readonly int _threshold;

        internal VmProcedure(ImageSourceModule imageSource, int threshold)
        {
            ImageSource = imageSource;
            _threshold = threshold;
        }

        public ImageSourceModule ImageSource { get; }

        public void Run()
        {
            ImageBaseData input = ImageSource.Image;
            if (input == null) throw new VmException("图像源没有图像: " + ImageSource.Name);

            var result = new byte[input.Data.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = input.Data[i] >= _threshold ? (byte)255 : (byte)0;
            }
            _outputs["ImageData"] = new ImageBaseData { Data = result, Width = input.Width, Height = input.Height, PixelFormat = input.PixelFormat };
        }

        /// <summary>Returns null when the flow has no output of that name.</summary>
        public ImageBaseData GetOutputImage(string name)
        {
            ImageBaseData image;
            _outputs.TryGetValue(name, out image);
            return image;
        }
    }

    public class ImageSourceModule
    {
        private const int Mono8 = 0x01080001;
        private bool _sdkInput;
        private bool _outMono8;

        internal ImageSourceModule(string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal ImageBaseData Image { get; private set; }

        public void SetSdkInput(bool outMono8)
        {
            _sdkInput = true;
            _outMono8 = outMono8;
        }

        public void SetImageData(ImageBaseData image)
        {
            if (!_sdkInput) throw new VmException("图像源未设置为SDK输入: " + Name);
            Image = _outMono8 ? ToMono8(image) : image;
        }

        private static ImageBaseData ToMono8(ImageBaseData image)
        {
            if (image.PixelFormat == Mono8) return image;
            if (image.Data.Length != image.Width * image.Height * 3)
            {
                throw new VmException(string.Format("无法转换为Mono8的图像格式: 0x{0:X8}", image.PixelFormat));
            }

            // B, G, R bytes to grey.
            var grey = new byte[image.Width * image.Height];
            for (int i = 0; i < grey.Length; i++)
            {
                grey[i] = (byte)((image.Data[3 * i] * 114 + image.Data[3 * i + 1] * 587 + image.Data[3 * i + 2] * 299) / 1000);
            }
            return new ImageBaseData { Data = grey, Width = image.Width, Height = image.Height, PixelFormat = Mono8 };
        }
    }
}
