/*
 * Declares the mintouch camera functions: saving and loading the calibration file by path, reading
 * the camera size into CameraData, and reading four calibration sets as arrays of 31 ints.
 */
using System.Runtime.InteropServices;

namespace LordeTra
{
    // 摄像头型号: XS510 走 mintouch 的 SaveConfigFile/LoadConfigFile, 其余型号走 PluginCore
    public enum PluginCameraType
    {
        XS510,
    }

    /// <summary>
    /// Sequential layout keeps width before height, as in the native struct filled by
    /// GetCameraData.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CameraData
    {
        public int width;
        public int height;
    }

    // 摄像头插件: 标定配置的保存/加载及标定点集
    public static class PluginCore
    {
        /// <summary>
        /// Sets both the array size and the count passed in, so the native call is told it may
        /// write no more than 31 values.
        /// </summary>
        const int PointCount = 31;

        [DllImport("mintouch", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SaveCameraConfiguration(string path);
        [DllImport("mintouch", CallingConvention = CallingConvention.Cdecl)]
        public static extern int LoadCameraConfiguration(string path);
        [DllImport("mintouch", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetCameraData(ref CameraData data);
        [DllImport("mintouch", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetCalibrationSet(int set, [Out] int[] values, int count);

        private static int[] GetSet(int set)
        {
            int[] values = new int[PointCount];
            GetCalibrationSet(set, values, PointCount);
            return values;
        }

        /// <summary>
        /// Set indices 0 to 3 give the X, Y, U and V sets; each call returns a new array.
        /// </summary>
        public static int[] GetXSet() { return GetSet(0); }
        public static int[] GetYSet() { return GetSet(1); }
        public static int[] GetUSet() { return GetSet(2); }
        public static int[] GetVSet() { return GetSet(3); }
    }
}
