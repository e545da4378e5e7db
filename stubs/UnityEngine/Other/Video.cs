// Stand-in for the Unity engine: UnityEngine.Video.VideoPlayer.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
    }
}
