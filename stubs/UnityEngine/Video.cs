// Stand-in for the Unity engine (not available here): the VideoPlayer, which keeps its state and decodes nothing.
using System;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private string urlField = "";
        private int generation;
        private AudioSource[] audioTargets = new AudioSource[1];

        [field: NonSerialized]
        public event EventHandler prepareCompleted;

        [field: NonSerialized]
        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public RenderTexture targetTexture { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }

        // A new url drops what was prepared for the old one.
        public string url
        {
            get => urlField;
            set
            {
                if (urlField == (value ?? "")) return;
                urlField = value ?? "";
                Stop();
            }
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            if (trackIndex >= audioTargets.Length) Array.Resize(ref audioTargets, trackIndex + 1);
            audioTargets[trackIndex] = source;
        }

        // Prepared in the next frame: prepareCompleted if there is a url, errorReceived if not.
        public void Prepare()
        {
            if (isPrepared) return;
            int gen = ++generation;
            Engine.Post(() =>
            {
                if (gen != generation || destroyed) return;
                if (string.IsNullOrEmpty(urlField))
                {
                    errorReceived?.Invoke(this, "VideoPlayer cannot play url: no url set");
                    return;
                }
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            });
        }

        public void Play()
        {
            if (!isPrepared) Prepare();
            isPlaying = true;
        }

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            generation++;
            isPlaying = false;
            isPrepared = false;
        }
    }
}
