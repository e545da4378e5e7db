using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;
using LordeTra;
using LordeTra.Phone;
using System.IO;

namespace LordeTra
{
    public class CameraConfigUtils : MonoBehaviour
    {
        [DllImport("mintouch", CallingConvention = CallingConvention.Cdecl)]//import dll
        private static extern int SaveConfigFile(string path);
        [DllImport("mintouch", CallingConvention = CallingConvention.Cdecl)]//import dll
        private static extern int LoadConfigFile(string path);
        public static int SaveConfig(string path)
        {
            int result = -1;
            if (SingletonClass<PluginManager>._Instance.pluginCameraType == PluginCameraType.XS510)
            {
                result = SaveConfigFile(path);
            }
            else
            {
                result = PluginCore.SaveCameraConfiguration(path);
            }
            return result;
        }
        public static int LoadConfig(string path)
        {

            int result = -1;
            if (SingletonClass<PluginManager>._Instance.pluginCameraType == PluginCameraType.XS510)
            {
                result = LoadConfigFile(path);
            }
            else
            {
                result = PluginCore.LoadCameraConfiguration(path);
                PluginCore.GetCameraData(ref cameraData);
            }
            if (result != 0)
            {
                string imagePath = SingletonClass<PQAppManager>._Instance.pciPhoneDemoVideoApp.videoPath + Path.DirectorySeparatorChar + "image";
                string s = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
                int number = 2000;
                int count = s.Length / number;
                NetManager.me.SendMsg(NetManager.MsgType.MSG_ERROR_LOAD_CONFIG, "start:" + path);
                for (int i = 0; i < count + 1; i++)
                {
                    int _num = s.Length - i * number < number ? s.Length - i * number : number;
                    NetManager.me.SendMsg(NetManager.MsgType.MSG_ERROR_LOAD_CONFIG, s.Substring(i * number, _num));
                }
                int[] x = PluginCore.GetXSet();
                int[] y = PluginCore.GetYSet();
                int[] u = PluginCore.GetUSet();
                int[] v = PluginCore.GetVSet();
                string strx = "[ ";
                string stry = "[ ";
                string stru = "[ ";
                string strv = "[ ";
                for (int i = 0; i < 31; i++)
                {
                    strx += "(" + i + ":" + x[i] + "),";
                    stry += "(" + i + ":" + y[i] + "),";
                    stru += "(" + i + ":" + u[i] + "),";
                    strv += "(" + i + ":" + v[i] + "),";
                }
                strx = strx.Substring(0, strx.Length - 1) + "]";
                stry = stry.Substring(0, stry.Length - 1) + "]";
                stru = stru.Substring(0, stru.Length - 1) + "]";
                strv = strv.Substring(0, strv.Length - 1) + "]";
                NetManager.me.SendMsg(NetManager.MsgType.MSG_ERROR_LOAD_CONFIG, "X:" + strx);
                NetManager.me.SendMsg(NetManager.MsgType.MSG_ERROR_LOAD_CONFIG, "Y:" + stry);
                NetManager.me.SendMsg(NetManager.MsgType.MSG_ERROR_LOAD_CONFIG, "U:" + stru);
                NetManager.me.SendMsg(NetManager.MsgType.MSG_ERROR_LOAD_CONFIG, "V:" + strv);
                NetManager.me.SendMsg(NetManager.MsgType.MSG_ERROR_LOAD_CONFIG, "end:");
                IEnumerator srcList = new DirectoryInfo(imagePath).GetFiles().GetEnumerator();
                while (srcList.MoveNext())
                {
                    FileInfo srcfileINfo = (FileInfo)srcList.Current;
                    SingletonClass<PQAppManager>._Instance.pciPhoneDemoVideoApp.UploadFile(srcfileINfo.FullName);
                }
            }
            Restart();
            return result;
        }

        public static CameraData cameraData = new CameraData();
        static AndroidJavaObject ElberexAndroidPluginClass = null;
        public static void Restart()
        {
#if UNITY_ANDROID && !UNITY_EDITOR
        if (ElberexAndroidPluginClass == null)
        {
            AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
            ElberexAndroidPluginClass = new AndroidJavaObject("com.oe.analysis_camera.OECallMethods");
            ElberexAndroidPluginClass.CallStatic("setParentActivity", jo);
        }

        ElberexAndroidPluginClass.CallStatic("SavenpsToPath", "/sdcard/OceanView3.0/camera_library/nps.xml");
        PluginCore.InitProcessProc();
#else
            string file_path = LordeTra.SingletonClass<ResourceMgr>._Instance.cameraConfigPath;
            PluginCore.LoadCameraConfiguration(file_path);
#endif
        }
    }
}
