// Stand-in for the Windows Media Player control (AxWMPLib.AxWindowsMediaPlayer) and its COM
// player (WMPLib.WindowsMediaPlayer, WindowsMediaPlayerClass). Only the members the program calls.
// It makes no sound: it loads the media, takes its length from the file with TagLibSharp, and runs
// the position with the clock while playing.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace WMPLib
{
    /// <summary>
    /// 播放状态，数值同 Windows Media Player
    /// </summary>
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3,
        wmppsTransitioning = 9
    }

    /// <summary>
    /// 播放器接口
    /// </summary>
    public interface WindowsMediaPlayer
    {
        string URL { get; set; }
        PlayerCore controls { get; }
    }

    /// <summary>
    /// 播放器
    /// </summary>
    public class WindowsMediaPlayerClass : WindowsMediaPlayer
    {
        private readonly PlayerCore core = new PlayerCore();

        public string URL
        {
            get { return core.URL; }
            set { core.URL = value; }
        }

        public PlayerCore controls
        {
            get { return core; }
        }
    }

    /// <summary>
    /// 播放器核心：媒体、状态、位置、音量
    /// </summary>
    public class PlayerCore
    {
        private string url = "";
        private WMPPlayState state = WMPPlayState.wmppsUndefined;
        private double position;
        private DateTime playStart;
        private double mediaDuration;
        private int progress;

        public int volume { get; set; }

        /// <summary>
        /// 设置地址即打开媒体（http 地址或文件），打开后自动播放（同 autoStart）
        /// </summary>
        public string URL
        {
            get { return url; }
            set
            {
                // Unlike the real control, which opens media asynchronously and streams it, this
                // stub downloads an http address in full on the calling thread, reads only its
                // length and deletes the temporary copy.
                url = value;
                position = 0;
                progress = 0;
                state = WMPPlayState.wmppsUndefined;
                string path = value;
                try
                {
                    if (value.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(new Uri(value).AbsolutePath));
                        using (WebClient client = new WebClient())
                        {
                            client.DownloadFile(value, path);
                        }
                    }
                    using (TagLib.File file = TagLib.File.Create(path))
                    {
                        mediaDuration = file.Properties.Duration.TotalSeconds;
                    }
                    progress = 100;
                    state = WMPPlayState.wmppsTransitioning;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                finally
                {
                    if (path != value)
                        File.Delete(path);
                }
            }
        }

        public WMPPlayState playState
        {
            get
            {
                // Reading the state here drives it, starting a loaded medium and stopping a
                // finished one; the real player changes state on its own and raises events.
                if (state == WMPPlayState.wmppsTransitioning)
                    play();
                if (state == WMPPlayState.wmppsPlaying && currentPosition >= mediaDuration)
                    stop();
                return state;
            }
        }

        public void play()
        {
            if (state == WMPPlayState.wmppsUndefined || state == WMPPlayState.wmppsPlaying)
                return;
            playStart = DateTime.Now;
            state = WMPPlayState.wmppsPlaying;
        }

        public void pause()
        {
            if (state != WMPPlayState.wmppsPlaying)
                return;
            position = currentPosition;
            state = WMPPlayState.wmppsPaused;
        }

        public void stop()
        {
            if (state == WMPPlayState.wmppsUndefined)
                return;
            position = 0;
            state = WMPPlayState.wmppsStopped;
        }

        /// <summary>
        /// 当前位置（秒），播放时随时钟前进
        /// </summary>
        public double currentPosition
        {
            get
            {
                if (state != WMPPlayState.wmppsPlaying)
                    return position;
                return Math.Min(mediaDuration, position + (DateTime.Now - playStart).TotalSeconds);
            }
            set
            {
                position = Math.Max(0, Math.Min(mediaDuration, value));
                playStart = DateTime.Now;
            }
        }

        public string currentPositionString
        {
            get { return ToTimeString(currentPosition); }
        }

        public double duration
        {
            get { return mediaDuration; }
        }

        public string durationString
        {
            get { return ToTimeString(mediaDuration); }
        }

        public int downloadProgress
        {
            get { return progress; }
        }

        private static string ToTimeString(double seconds)
        {
            int s = (int)seconds;
            return (s / 60).ToString("00") + ":" + (s % 60).ToString("00");
        }
    }
}

namespace AxWMPLib
{
    using WMPLib;

    /// <summary>
    /// 播放器控件
    /// </summary>
    public class AxWindowsMediaPlayer : Control, ISupportInitialize
    {
        private readonly PlayerCore core = new PlayerCore();

        public AxHost.State OcxState { get; set; }

        public string URL
        {
            get { return core.URL; }
            set { core.URL = value; }
        }

        public WMPPlayState playState
        {
            get { return core.playState; }
        }

        public PlayerCore Ctlcontrols
        {
            get { return core; }
        }

        /// <summary>
        /// All four return the same core object, where the real control gives separate settings,
        /// controls, media and network objects.
        /// </summary>
        public PlayerCore settings
        {
            get { return core; }
        }

        public PlayerCore currentMedia
        {
            get { return core; }
        }

        public PlayerCore network
        {
            get { return core; }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
