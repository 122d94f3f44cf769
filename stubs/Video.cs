// Stand-in for the Unity engine: VideoPlayer, which times a video by the mp4's own duration and draws nothing.
using System;
using System.Buffers.Binary;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        private bool preparing;
        private double playedTime;

        public string url { get; set; }
        public VideoSource source { get; set; }
        public bool isLooping { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double length { get; private set; }
        public Texture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public VideoRenderMode renderMode { get; set; }

        /// <summary>Reads the file's duration; the player is prepared on the next step.</summary>
        public void Prepare()
        {
            // Only a local file path works here and source is ignored, unlike Unity, which also
            // plays web URLs and video clips.
            if (!File.Exists(url))
            {
                Debug.LogError($"VideoPlayer: cannot read {url}");
                return;
            }
            byte[] mp4 = File.ReadAllBytes(url);
            // The mvhd box: version, flags, then the times, the timescale and the duration, 64-bit in version 1.
            Span<byte> box = mp4.AsSpan(mp4.AsSpan().IndexOf("mvhd"u8) + 4);
            length = box[0] == 1
                ? (double)BinaryPrimitives.ReadUInt64BigEndian(box.Slice(24)) / BinaryPrimitives.ReadUInt32BigEndian(box.Slice(20))
                : (double)BinaryPrimitives.ReadUInt32BigEndian(box.Slice(16)) / BinaryPrimitives.ReadUInt32BigEndian(box.Slice(12));
            preparing = true;
        }

        /// <summary>
        /// Sets playing at once even when unprepared, unlike Unity, which prepares the video first
        /// if needed.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
            playedTime = 0;
        }

        public void Stop() => isPlaying = false;

        internal void Advance(float dt)
        {
            if (preparing)
            {
                preparing = false;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
            else if (isPlaying && (playedTime += dt) >= length)
            {
                isPlaying = isLooping;
                playedTime = 0;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
