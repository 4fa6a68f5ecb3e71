// Stand-in for the Xam.Plugin.SimpleAudioPlayer package (not served by the registry). It plays
// nothing aloud: it reads the MP3's duration with NLayer and moves its position with the clock.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NLayer;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer : IDisposable
    {
        event EventHandler PlaybackEnded;
        double Duration { get; }
        double CurrentPosition { get; }
        double Volume { get; set; }
        bool IsPlaying { get; }
        bool Loop { get; set; }
        bool Load(Stream audioStream);
        void Play();
        void Pause();
        void Stop();
        void Seek(double position);
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer()
        {
            return new SimpleAudioPlayerImplementation();
        }
    }

    public class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        readonly Stopwatch clock = new Stopwatch();
        double start;
        Timer endTimer;

        public event EventHandler PlaybackEnded;
        public double Duration { get; private set; }
        /// <summary>
        /// The volume is stored only; with no audio output it has no effect.
        /// </summary>
        public double Volume { get; set; } = 0.5;
        public bool Loop { get; set; }
        public bool IsPlaying => clock.IsRunning;

        public double CurrentPosition
        {
            get
            {
                var p = start + clock.Elapsed.TotalSeconds;
                if (Duration <= 0)
                {
                    return 0;
                }
                return Loop ? p % Duration : Math.Min(p, Duration);
            }
        }

        public bool Load(Stream audioStream)
        {
            Stop();
            using (var mpeg = new MpegFile(audioStream))
            {
                Duration = mpeg.Duration.TotalSeconds;
            }
            return true;
        }

        public void Play()
        {
            if (IsPlaying)
            {
                return;
            }
            if (!Loop && start >= Duration)
            {
                start = 0;
            }
            clock.Restart();
            if (!Loop)
            {
                endTimer = new Timer(_ => Ended(), null, TimeSpan.FromSeconds(Duration - start), Timeout.InfiniteTimeSpan);
            }
        }

        public void Pause()
        {
            start = CurrentPosition;
            Halt();
        }

        public void Stop()
        {
            Halt();
            start = 0;
        }

        public void Seek(double position)
        {
            var playing = IsPlaying;
            Halt();
            start = Math.Max(0, Math.Min(position, Duration));
            if (playing)
            {
                Play();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        void Halt()
        {
            clock.Reset();
            endTimer?.Dispose();
            endTimer = null;
        }

        void Ended()
        {
            start = Duration;
            Halt();
            PlaybackEnded?.Invoke(this, EventArgs.Empty);
        }
    }
}
