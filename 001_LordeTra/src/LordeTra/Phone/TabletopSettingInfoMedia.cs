/*
 * SetAbsolutePathStart opens a local video that starts playing on its own, and from then on Update
 * copies each frame into rawImage. getRawData can grab the current frame as PNG bytes.
 */
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;

namespace LordeTra.Phone
{
    // 设置页中本地视频的预览（Prefabs/ObjDetectItem 上）：SetAbsolutePathStart 之后才显示视频帧
    public class TabletopSettingInfoMedia : MonoBehaviour
    {
        public MediaPlayer mediaPlayer;
        public RawImage rawImage;
        private bool startUpdate = false;

        public void SetAbsolutePathStart(string absolutePath)
        {
            mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, absolutePath, true);
            startUpdate = true;
        }

        void Update()
        {
            if (startUpdate)
            {
                rawImage.texture = mediaPlayer.TextureProducer.GetTexture();
            }
        }

        // 当前帧的 PNG 数据，tex 由调用者销毁
        public byte[] getRawData(out Texture2D tex)
        {
            // ExtractFrame(null) gives a new texture on each call.
            tex = mediaPlayer.ExtractFrame(null);
            return tex.EncodeToPNG();
        }
    }
}
