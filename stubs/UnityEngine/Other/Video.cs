// Stand-in for the Unity engine: UnityEngine.Video.VideoPlayer (play state kept; no decoding, no frames).
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public string url { get; set; }
        public bool isLooping { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        public void Prepare()
        {
            if (isPrepared) return;
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            Prepare();
            isPlaying = true;
            isPaused = false;
        }

        public void Pause()
        {
            isPaused = isPlaying || isPaused;
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = isPaused = isPrepared = false;
        }
    }
}
