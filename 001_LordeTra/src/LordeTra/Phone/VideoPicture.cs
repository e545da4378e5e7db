/*
 * The file names of one server entry and the settings row for each media kind.
 */
namespace LordeTra.Phone
{
    // 文件服务器上的一项：name 为图片（视频时为其缩略图），videoName 为视频文件，图片时为空
    public class VideoPicture
    {
        public string name;
        public string videoName;
    }

    // 设置页中的行，值即行号
    public enum UpdateType
    {
        Image = 0,
        Video = 1,
        Doc = 2,
    }
}
