// Stand-in for Android.Media, Android.Database and Android.Provider of Mono.Android: a media player
// that keeps its real state and says what it plays, and alarm tones from the stand-in device.
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Database;

namespace Android.Media
{
    public enum AudioUsageKind
    {
        Media = 1
    }

    public enum AudioContentType
    {
        Music = 2
    }

    public enum Stream
    {
        Music = 3
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public AudioUsageKind Usage { get; private set; }
        public AudioContentType ContentType { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly AudioAttributes attributes = new AudioAttributes();

            public Builder SetUsage(AudioUsageKind usage)
            {
                attributes.Usage = usage;
                return this;
            }

            public Builder SetContentType(AudioContentType contentType)
            {
                attributes.ContentType = contentType;
                return this;
            }

            public AudioAttributes Build()
            {
                return attributes;
            }
        }
    }

    public enum MediaPlayerState
    {
        Idle,
        Initialized,
        Prepared,
        Started,
        Paused,
        Stopped,
        End,
        Error
    }

    /// <summary>
    /// Follows Android's MediaPlayer state diagram; a call in a state that does not allow it puts
    /// the player in Error, as Android does.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        /// <summary>
        /// Completion is never raised by this stub, while Android raises it when a track that is
        /// not looping ends.
        /// </summary>
        public event EventHandler Completion;

        public MediaPlayerState State { get; private set; }
        public string DataSource { get; private set; }
        public bool Looping { get; set; }
        /// <summary>
        /// Changes only on SeekTo here, while Android's position advances during playback.
        /// </summary>
        public int CurrentPosition { get; private set; }
        public bool IsPlaying => State == MediaPlayerState.Started;

        /// <summary>
        /// Attributes and stream type are ignored in this stub.
        /// </summary>
        public void SetAudioAttributes(AudioAttributes attributes)
        {
        }

        public void SetAudioStreamType(Stream streamtype)
        {
        }

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            Move("set data source", MediaPlayerState.Initialized, MediaPlayerState.Idle);
            DataSource = fd.Path;
        }

        public void Prepare()
        {
            Move("prepare", MediaPlayerState.Prepared, MediaPlayerState.Initialized, MediaPlayerState.Stopped);
        }

        public void Start()
        {
            Move("start", MediaPlayerState.Started, MediaPlayerState.Prepared, MediaPlayerState.Started, MediaPlayerState.Paused);
            Console.WriteLine("MediaPlayer: " + (IsPlaying ? "playing " + DataSource + (Looping ? " looping" : "") : "cannot play"));
        }

        public void Pause()
        {
            Move("pause", MediaPlayerState.Paused, MediaPlayerState.Started, MediaPlayerState.Paused);
            Console.WriteLine("MediaPlayer: paused " + DataSource);
        }

        public void Stop()
        {
            Move("stop", MediaPlayerState.Stopped, MediaPlayerState.Prepared, MediaPlayerState.Started, MediaPlayerState.Paused, MediaPlayerState.Stopped);
        }

        public void SeekTo(int msec)
        {
            Move("seek", State, MediaPlayerState.Prepared, MediaPlayerState.Started, MediaPlayerState.Paused);
            CurrentPosition = msec;
        }

        public void Reset()
        {
            State = MediaPlayerState.Idle;
            DataSource = null;
        }

        public void Release()
        {
            State = MediaPlayerState.End;
        }

        void Move(string call, MediaPlayerState to, params MediaPlayerState[] from)
        {
            if (!from.Contains(State))
            {
                Console.WriteLine("MediaPlayer: " + call + " called in state " + State);
                to = MediaPlayerState.Error;
            }
            State = to;
        }
    }

    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4
    }

    /// <summary>
    /// Lists the tones in the stand-in device's folder for the type ("alarms" for alarm tones),
    /// titled by file name.
    /// </summary>
    public class RingtoneManager : Java.Lang.Object
    {
        RingtoneType type = RingtoneType.Ringtone;
        FileCursor cursor;

        public RingtoneManager(Context context)
        {
        }

        public void SetType(RingtoneType type)
        {
            this.type = type;
        }

        public ICursor Cursor
        {
            get
            {
                var folder = Android.App.StandInDevice.Folder(type == RingtoneType.Alarm ? "alarms" : type == RingtoneType.Notification ? "notifications" : "ringtones");
                // Rows are sorted by file path, so Chime.ogg comes before Morning.ogg. Each read
                // of Cursor builds a fresh cursor, which GetRingtoneUri then indexes.
                return cursor = new FileCursor(folder, Directory.GetFiles(folder).OrderBy(f => f).ToArray());
            }
        }

        /// <summary>
        /// The uri of the tone at a position of the last cursor.
        /// </summary>
        public string GetRingtoneUri(int position)
        {
            return new Uri(cursor.Files[position]).AbsoluteUri;
        }

        class FileCursor : ICursor
        {
            internal readonly string[] Files;

            public FileCursor(string folder, string[] files)
            {
                Files = files;
                NotificationUri = new Uri(folder).AbsoluteUri;
            }

            public string NotificationUri { get; }
            public int Position { get; private set; } = -1;

            public bool MoveToNext()
            {
                return ++Position < Files.Length;
            }

            public int GetColumnIndex(string columnName)
            {
                return columnName == Android.Provider.MediaStore.MediaColumns.Title ? 0 : -1;
            }

            public string GetString(int columnIndex)
            {
                return columnIndex == 0 ? Path.GetFileNameWithoutExtension(Files[Position]) : null;
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        string NotificationUri { get; }
        int Position { get; }
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class MediaColumns
        {
            public const string Title = "title";
        }
    }
}
