/*
 * Holds at most one loaded VisionMaster solution and reaches its flows by name. Each image or flow
 * call looks the flow up again and throws VMBridgeException when no solution is loaded or when the
 * flow or its image source is not found. SDK failures in LoadSolution, SetImageData and
 * RunProcedure are rewrapped in VMBridgeException with the SDK's message.
 */
using System;
using VM.PlatformSDKCS;

namespace HuarayVMCore.VisionMaster
{
    public class VMBridgeException : Exception
    {
        public VMBridgeException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Loads a VisionMaster solution, feeds images to its flows, runs them and reads their results.
    /// </summary>
    public class VMBridge : IDisposable
    {
        private VmSolution _solution;

        public bool IsLoaded => _solution != null;

        /// <summary>
        /// Loads a solution, replacing the one that is loaded.
        /// </summary>
        public void LoadSolution(string path, string password)
        {
            VmSolution solution;
            try
            {
                solution = VmSolution.Load(path, password);
            }
            catch (VmException ex)
            {
                throw new VMBridgeException("加载方案失败: " + ex.Message, ex);
            }
            // Reached only after a successful load, so a failing path or password keeps the
            // current solution loaded.
            UnloadSolution();
            _solution = solution;
        }

        public void SetImageSourceToSDK(string flowName, string imageSourceName, bool outMono8)
        {
            GetImageSource(flowName, imageSourceName).SetSdkInput(outMono8);
        }

        public void SetImageData(string flowName, string imageSourceName, ImageBaseData imageData)
        {
            ImageSourceModule source = GetImageSource(flowName, imageSourceName);
            try
            {
                source.SetImageData(imageData);
            }
            catch (VmException ex)
            {
                throw new VMBridgeException("设置图像失败: " + ex.Message, ex);
            }
        }

        public void RunProcedure(string flowName)
        {
            VmProcedure procedure = GetProcedure(flowName);
            try
            {
                procedure.Run();
            }
            catch (VmException ex)
            {
                throw new VMBridgeException("执行流程失败: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the flow's output image, or null when the flow has no output of that name.
        /// </summary>
        public ImageBaseData GetProcedureOutputImage(string flowName, string outputName)
        {
            return GetProcedure(flowName).GetOutputImage(outputName);
        }

        public void UnloadSolution()
        {
            // When no solution is loaded, this only clears the field.
            _solution?.Close();
            _solution = null;
        }

        public void Dispose()
        {
            UnloadSolution();
        }

        private VmProcedure GetProcedure(string flowName)
        {
            // Read once into a local so that the null check and the lookup use the same solution.
            VmSolution solution = _solution;
            if (solution == null) throw new VMBridgeException("未加载方案");
            VmProcedure procedure = solution.GetProcedure(flowName);
            if (procedure == null) throw new VMBridgeException("找不到流程: " + flowName);
            return procedure;
        }

        private ImageSourceModule GetImageSource(string flowName, string imageSourceName)
        {
            ImageSourceModule source = GetProcedure(flowName).ImageSource;
            // Only the flow's single ImageSource is checked: any other name is reported as not
            // found.
            if (source.Name != imageSourceName) throw new VMBridgeException("找不到图像源模块: " + imageSourceName);
            return source;
        }
    }
}
