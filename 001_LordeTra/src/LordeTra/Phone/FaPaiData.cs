/*
 * Messages the phone and the table exchange about cards. FaPaiAnimation takes its size and start
 * from FaPaiData or FaPai_Internal_L, and it takes position updates from P2T_SynImage.
 */
using UnityEngine;

namespace LordeTra.Phone
{
    // 手机甩出一张牌（"fapai"）：offset 为牌在手机后面露出的比例（手机高度），x_dir/y_dir 为甩的方向
    public class FaPaiData
    {
        public float offset;
        public float x_dir;
        public float y_dir;
        public int id;
        public bool isVideo;
        // 桌面赋值：屏幕方向的速度和系数
        public Vector2 speed_t;
        public float speedFactor;
        public PhoneStateValue phonestate;
    }

    // 手指在手机上拖动时的流数据（"fapai_horizontalMove"）：horizontalMove 为手机宽度的比例
    public class FaPai_Internal_L
    {
        public float horizontalMove;
        /// <summary>
        /// FaPaiAnimation halves this fraction of the phone's screen height before it moves a
        /// dragged card down by it.
        /// </summary>
        public float offset;
        public int id;
        public bool isVideo;
        public PhoneStateValue phonestate;
    }

    // 手机放上桌面后发来的身份信息（"FaPai_Android_Info"），尺寸单位为英寸
    public class FaPai_Android_Info
    {
        public int touchid;
        /// <summary>
        /// Sizes arrive as strings here, unlike the numeric inch fields of PhoneStateValue.
        /// </summary>
        public string image_width_inch;
        public string image_height_inch;
        public string screen_width_inch;
        public string screen_height_inch;
        public string imei;
        public int videostatus;
        public int platform;
    }

    // 手机同步过来的牌的位置和大小（"P2T_SynImage"），和 imagesyn 一样以英寸计，偏移相对手机，y 向下
    public class P2T_SynImage
    {
        public int imageid;
        public float width;
        public float height;
        public float offset_x;
        public float offset_y;
    }

    public enum ImageShowState
    {
        DontChange = 0,
    }
}
