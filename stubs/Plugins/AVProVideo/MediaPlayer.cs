// Stand-in for AVPro Video 1.x (RenderHeads.Media.AVProVideo): opens a file and keeps the play state; nothing is decoded, the frame is a blank texture.
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public interface IMediaProducer
    {
        Texture GetTexture(int index = 0);
    }

    public class MediaPlayer : MonoBehaviour, IMediaProducer
    {
        public enum FileLocation { AbsolutePathOrURL, RelativeToProjectFolder, RelativeToStreamingAssetsFolder }

        bool playing;
        Texture2D frame;

        public IMediaProducer TextureProducer => this;

        public static string GetPath(FileLocation location)
        {
            switch (location)
            {
                case FileLocation.RelativeToProjectFolder: return Path.GetFullPath(Path.Combine(Application.dataPath, "..")).Replace('\\', '/');
                case FileLocation.RelativeToStreamingAssetsFolder: return Application.streamingAssetsPath;
                default: return string.Empty;
            }
        }

        // A local file must exist; a URL is taken as it is. The frame (blank) exists once a video is open.
        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            playing = false;
            string full = location == FileLocation.AbsolutePathOrURL ? path : Path.Combine(GetPath(location), path);
            if (string.IsNullOrEmpty(path) || (!full.Contains("://") && !File.Exists(full)))
            {
                Debug.LogError("[AVProVideo] Error: File not found " + full);
                return false;
            }
            if (frame == null) frame = new Texture2D(16, 16);
            playing = autoPlay;
            return true;
        }

        public void Pause() { playing = false; }
        public void Stop() { playing = false; }

        // A copy of the current frame, into target when given.
        public Texture2D ExtractFrame(Texture2D target)
        {
            if (frame == null) return null;
            if (target == null) target = new Texture2D(frame.width, frame.height);
            else target.Resize(frame.width, frame.height);
            target.SetPixels(frame.GetPixels());
            target.Apply();
            return target;
        }

        Texture IMediaProducer.GetTexture(int index) => frame;
    }
}
