/*
 * Holds per-device touch state in the static PhoneStateValues registry, keyed by touch id. A
 * network sender id is bound to an entry by setting phoneId, and HasPhoneId resolves it back by
 * scanning the registry. GetPicList is the completion callback for the remote picture request and
 * leaves loadPicState at End unless parsing the result throws.
 */
using LordeTra;
using System.Collections.Generic;
using LitJson;

namespace LordeTra.Phone
{
    /// <summary>
    /// 手持设备创建时初始化信息值
    /// </summary>
    public class PhoneStateValue
    {
        public const int DEFUALTTOUCHID = -876;

        /// <summary>
        /// 当前手机的手势状态
        /// </summary>
        public enum Command
        {
            TTP_Phone_Up = 4,//暂时还是不显示UI
            PTT_Stay_Standard=1,//正常状态，只显示UI
            TTP_Play_Video=2,//正常短链接时触发的状态，播放视频
            PTT_Entry_No_Video=3,//进入视频状态之前
        }
        /// <summary>
        /// New entries start in TTP_Phone_Up, the only state in which an incoming
        /// FaPai_Android_Info binds a sender to the entry.
        /// </summary>
        public Command showEffect = Command.TTP_Phone_Up;
        public Command entry_show_effect = Command.TTP_Phone_Up;
        /// <summary>
        /// 当前触摸设备的IMEI号
        /// </summary>
        public string IMEI;

        /// <summary>
        /// 当前手机设备的ID
        /// 一个touchId 对应n个PhoneId
        /// 一般因为手机断网导致的客户端重新生成
        /// </summary>
        public int phoneId = -999;

        /// <summary>
        /// 上次检查时间
        /// </summary>
        public float checkingTime;

        public const string serverProfileKey = "server_pics";

        /// <summary>
        /// 图片装载状态
        /// </summary>
        public enum LoadPictureState
        {
            None=0,
            Start=1,
            End=2,
        }
        /// <summary>
        /// 加载图片装载状态
        /// </summary>
        public LoadPictureState loadPicState;
        /// <summary>
        /// 图片信息
        /// </summary>
        public Dictionary<int,VideoPicture> picDics;
        /// <summary>
        /// 全局启动一次发牌唯一ID
        /// </summary>
        public static int spawnPosTouchId = DEFUALTTOUCHID;

        /// <summary>
        /// 平台唯一key值
        /// </summary>
        public static Dictionary<int,PhoneStateValue> PhoneStateValues = new Dictionary<int,PhoneStateValue>();

        /// <summary>
        /// 桌面物理理论DPIPPI：根据iv表格 16寸 3456*2234约为80.11PPI 详见物理文件
        /// https://baike.baidu.com/item/PPI/1686766?fr=aladdin
        /// </summary>
        public static float TableDPI = 80.11f;

        /// <summary>
        /// 成功获取图片的宽高百分比
        /// </summary>
        public float image_width_inch = -1;
        public float image_height_inch = -1;

        public float screen_width_inch = -1;

        public float screen_height_inch = -1;

        /// <summary>
        /// 根据手机ID查找对应的设备状态
        /// </summary>
        public static bool HasPhoneId(int phoneId, out PhoneStateValue state)
        {
            // This is a linear scan. If several entries share a phoneId, the first one in
            // dictionary enumeration order is returned, and a lookup for -999 matches an entry
            // that has not been bound yet.
            foreach (var pair in PhoneStateValues)
            {
                if (pair.Value.phoneId == phoneId)
                {
                    state = pair.Value;
                    return true;
                }
            }
            state = null;
            return false;
        }

        /// <summary>
        /// 远程图片列表加载完成回调
        /// </summary>
        public void GetPicList(bool status, string result, string url, bool isUpload)
        {
            if (status)
            {
                JsonData root = JsonMapper.ToObject<JsonData>(result);
                // A top-level result key marks a response without pictures. The state still ends
                // as End, and picDics is left unchanged.
                if (root.ContainsKey("result"))
                {
                    loadPicState = LoadPictureState.End;
                    return;
                }
                if (picDics == null)
                {
                    picDics = new Dictionary<int, VideoPicture>();
                }
                else
                {
                    picDics.Clear();
                }
                // Every other top-level member is one picture. name and id are required, videoName
                // defaults to empty, and a repeated id makes Add throw.
                foreach (string key in root.Keys)
                {
                    JsonData entry = root[key];
                    string videoName = entry.ContainsKey("videoName") ? (string)entry["videoName"] : string.Empty;
                    VideoPicture picture = new VideoPicture();
                    picture.name = (string)entry["name"];
                    picture.videoName = videoName;
                    picDics.Add((int)entry["id"], picture);
                }
                UnityEngine.Debug.LogError("加载远程图片结束");
            }
            // This line is reached for failed requests too, so End means the request finished, not
            // that pictures were loaded.
            loadPicState = LoadPictureState.End;
        }

    }
}
