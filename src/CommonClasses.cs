/*
 * Holds the site settings and file paths, an about window that must stay open for a 30-second
 * countdown before it opens the main window, a serializable play and download list, and a file
 * downloader. The about window's timer ticks once a second: each tick counts down, scrolls the
 * text box through Win32 scroll calls, and enables the button at zero. The downloader starts its
 * transfer in the constructor. Its WebClient event handlers then update speed, progress and
 * completion fields, which callers read through read-only properties.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Net;
using System.IO;
using System.Text;
using System.IO.Compression;
using WMPLib;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using ID3;

namespace PlayInternetAudiobook
{
    #region Class SoftConfig

    /// <summary>
    /// 程序的相关全局变量
    /// </summary>
    public class SoftConfig
    {
        #region tt 听听网

        /// <summary>
        /// 听听网名称
        /// </summary>
        public static string tswName = "有声听书吧";
        /// <summary>
        /// 听听网站点
        /// </summary>
        public static string tswUrl = "http://www.ysts8.com";
        /// <summary>
        /// 搜索地址
        /// </summary>
        public static string tswSearchUrl = "http://www.ysts8.com/Ys_so.asp?kwtype=0&keyword=";
        /// <summary>
        /// 搜索信息的正则式，第1组为地址，第2组为相关描述
        /// </summary>
        public static string tswSearchRegex = @"<a href='(/Yshtml\S+.html)[^>]+>([^<]+)</a>";
        /// <summary>
        /// 取得播放列表的正则式，第1组为播放地址，第2组为集号
        /// </summary>
        public static string tswPlayListRegex = @"(/play\S+.html)[^>]+>\[第(\S+)集\]";
        /// <summary>
        /// 取得播放mp3地址的正则式，第1组为mp3地址
        /// </summary>
        public static string tswPlayMp3Regex = @"<embed src=""(\S+.mp3\S+)""";
        /// <summary>
        /// 取得title内容的正则式，第1组为title内容
        /// </summary>
        public static string tswTitleRegex = @"<title>([^<]+)</title>";
        /// <summary>
        /// 取得下载地址的正则式，第1组为下载地址
        /// </summary>
        public static string tswDownListRegex = @"(/down\S+.html)[^.]+下载(\S+)集";
        /// <summary>
        /// 取得下载mp3地址的正则式，第1组为mp3地址
        /// </summary>
        public static string tswDownMp3Regex = @"<a href=""(\S+.mp3\S+)""";
        /// <summary>
        /// 下载文件名的正则式
        /// </summary>
        public static string tswDownFileNameRegex = @"/\S+.mp3";

        #endregion

        #region 程序配置

        /// <summary>
        /// 配置文件位置
        /// </summary>
        public static string configFile = Application.StartupPath + "/config.ini";

        /// <summary>
        /// 存放下载的mp3文件的位置
        /// </summary>
        public static string downPath = Application.StartupPath + "/downFile";

        /// <summary>
        /// 保存播放和下载的文件列表位置
        /// </summary>
        public static string savePlayDownList = Application.StartupPath + "/PlayDownList.dat";

        
        /// <summary>
        /// 下载完成的提示音
        /// </summary>
        public static string downLoadCompleteWav = Application.StartupPath + "/download-complete.wav";

        /// <summary>
        /// 文件下载超时时间（秒）
        /// </summary>
        public static int downLoadOverTime = 900;
        #endregion
    }
    #endregion

    /// <summary>
    /// 关于软件和作者窗口
    /// </summary>
    public class AboutForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Seconds left before the confirm button is enabled; set to 30 on load and lowered by one
        /// on each timer tick.
        /// </summary>
        private int time;
        /// <summary>
        /// Lowercased characters typed so far, compared against a fixed word that opens the main
        /// window before the countdown ends.
        /// </summary>
        private string key;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnEnter;
        private System.Windows.Forms.Timer timerEnter;
        private System.Windows.Forms.RichTextBox rtbAbout;

        public AboutForm()
        {

            InitializeComponent();
            
        }

        /// <summary>
        /// Runs every 1000 ms. The label shows the value after the decrement, so the button reads
        /// 29s after the first tick and is enabled on the 30th tick.
        /// </summary>
        private void timerEnter_Tick(object sender, EventArgs e)
        {
            this.btnEnter.Text= "确定(" + --time + "s)";
            if (time == 0)
            {
                btnEnter.Text = "确定";
                btnEnter.Enabled = true;
                timerEnter.Stop();
            }
            // Scrolls the about text 20 units on every tick, including the tick that stops the
            // timer.
            scroll(this.rtbAbout.Handle, 20);
        }

        /// <summary>
        /// Resets the countdown and key buffer on load and disables the button, so Enter through
        /// AcceptButton does nothing until the countdown ends.
        /// </summary>
        private void AboutForm_Load(object sender, EventArgs e)
        {
            time = 30;
            key = "";
            btnEnter.Enabled = false;
            btnEnter.Text = "确定(" + time + "s)";
            timerEnter.Start();
        }

        /// <summary>
        /// The about form is only hidden, not closed, so it stays alive while the main window is
        /// shown.
        /// </summary>
        private void btnEnter_Click(object sender, EventArgs e)
        {
            this.Hide();
            Form main = new MainForm();
            main.Show();
        }

        /// <summary>
        /// Wired to both the form and the read-only text box, so keys typed in either place add to
        /// the same buffer.
        /// </summary>
        private void EnterKeyWord_KeyPress(object sender, KeyPressEventArgs e)
        {
            key += e.KeyChar.ToString().ToLower();
            // The buffer only grows, so any wrong character means it can never match until Escape
            // clears it; for example, one typo followed by the full word still fails.
            if (key == "lorvetor")
            {
                btnEnter_Click(sender, e);
            }
        }

        /// <summary>
        /// Escape empties the buffer so the word can be typed again from the start.
        /// </summary>
        private void AboutForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                key = "";
            }
        }

        ///滚动文本框的方法
        private void scroll(IntPtr handle, int pixels)
        {

            const int SB_VERT = 1;
            const int SB_ENDSCROLL = 8;
            const int SB_THUMBTRACK = 5;
            System.IntPtr wParam, lParam = System.IntPtr.Zero;
            // cbSize must hold the struct size before GetScrollInfo, and the mask asks for
            // position, page, range and track position.
            ScrollInfo.SCROLLINFO scroll = new ScrollInfo.SCROLLINFO();
            scroll.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(scroll);
            scroll.fMask = ScrollInfo.SIF_POS | ScrollInfo.SIF_PAGE | ScrollInfo.SIF_RANGE | ScrollInfo.SIF_TRACKPOS;

            ScrollInfo.GetScrollInfo(handle, SB_VERT, ref scroll);//取得当前的滚动信息
            // For example, with nMax 1000 and nPage 420, a position of 570 is below 580, so it
            // moves to 590; at 580 or more, the bottom branch runs.
            if (scroll.nPos < scroll.nMax - scroll.nPage)//当前位置到最底部的距离是否超过了显示的行数
            {
                scroll.nPos = scroll.nPos + pixels;//修改当前位置
            }
            else//已经到最底部
            {
                // At the bottom, an end-scroll notification is sent, and the position stays
                // unchanged for the calls below.
                wParam = new System.IntPtr(SB_ENDSCROLL);
                ScrollInfo.SendMessage(handle, ScrollInfo.WM_VSCROLL, wParam, lParam);
            }

            ScrollInfo.SetScrollInfo(handle, SB_VERT, ref scroll, true);//设置滚动信息

            ///发送滚动消息到滚动条，滚动到指定位置
            wParam = new System.IntPtr(SB_THUMBTRACK + 0x10000 * scroll.nPos);
            // The low word carries the thumb-track code and the high word the new position; for
            // position 590, wParam is 5 + 590 × 65536.
            ScrollInfo.SendMessage(handle, ScrollInfo.WM_VSCROLL, wParam, lParam);

        }

        /// <summary>
        /// Disposes the designer container, which owns the timer, before the base form disposes its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form has no border and is 95% opaque. The timer is created in the components
        /// container so that Dispose releases it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this.btnEnter = new System.Windows.Forms.Button();
            this.timerEnter = new System.Windows.Forms.Timer(this.components);
            this.rtbAbout = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // btnEnter
            // 
            this.btnEnter.Location = new System.Drawing.Point(283, 445);
            this.btnEnter.Name = "btnEnter";
            this.btnEnter.Size = new System.Drawing.Size(75, 23);
            this.btnEnter.TabIndex = 0;
            this.btnEnter.TabStop = false;
            this.btnEnter.UseVisualStyleBackColor = true;
            this.btnEnter.Click += new System.EventHandler(this.btnEnter_Click);
            // 
            // timerEnter
            // 
            this.timerEnter.Interval = 1000;
            this.timerEnter.Tick += new System.EventHandler(this.timerEnter_Tick);
            // 
            // rtbAbout
            // 
            this.rtbAbout.BackColor = System.Drawing.SystemColors.Control;
            this.rtbAbout.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbAbout.Font = new System.Drawing.Font("宋体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.rtbAbout.Location = new System.Drawing.Point(12, 12);
            this.rtbAbout.Name = "rtbAbout";
            this.rtbAbout.ReadOnly = true;
            this.rtbAbout.Size = new System.Drawing.Size(616, 420);
            this.rtbAbout.TabIndex = 1;
            this.rtbAbout.TabStop = false;
            this.rtbAbout.Text = resources.GetString("rtbAbout.Text");
            this.rtbAbout.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.EnterKeyWord_KeyPress);
            // 
            // AboutForm
            // 
            this.AcceptButton = this.btnEnter;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.Controls.Add(this.rtbAbout);
            this.Controls.Add(this.btnEnter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AboutForm";
            this.Opacity = 0.95D;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "关于作者";
            this.Load += new System.EventHandler(this.AboutForm_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.EnterKeyWord_KeyPress);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.AboutForm_KeyUp);
            this.ResumeLayout(false);

        }

    }

    /// <summary>
    /// 播放下载列表
    /// </summary>
    [Serializable()]
    public class PlayDownList
    {
        private Dictionary<string, string> playList = new Dictionary<string, string>();
        private Dictionary<string, string> downList = new Dictionary<string, string>();
        /// <summary>
        /// Stored with the two lists so the whole object can be serialized and restored together.
        /// </summary>
        private int lastPlayIndex;

        /// <summary>
        /// The setter replaces the dictionary reference rather than copying entries, and the same
        /// applies to DownList.
        /// </summary>
        public Dictionary<string, string> PlayList
        {
            get { return playList; }
            set { playList = value; }
        }

        public Dictionary<string, string> DownList
        {
            get { return downList; }
            set { downList = value; }
        }

        public int LastPlayIndex
        {
            get { return lastPlayIndex; }
            set { lastPlayIndex = value; }
        }


        public PlayDownList()
        {

        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="pl">待播放列表</param>
        /// <param name="dl">待下载列表</param>
        /// <param name="lpi">最后播放位置</param>
        public PlayDownList(Dictionary<string, string> pl, Dictionary<string, string> dl, int lpi)
        {
            // Keeps the caller's dictionaries by reference, so later changes through either
            // reference are seen by both.
            playList = pl;
            downList = dl;
            lastPlayIndex = lpi;
        }
    }

    /// <summary>
    /// mp3文件下载类
    /// </summary>
    public class DownFile
    {
        /// <summary>
        /// Bytes received at the last progress event; used as the baseline for the next speed
        /// sample.
        /// </summary>
        private long downBytes;
        private long totalBytes;
        private int downProgress;
        private bool finish;
        private string downUrl;
        private string name;
        private string savePath;
        /// <summary>
        /// Bytes per second over the interval between the two most recent progress events.
        /// </summary>
        private long speed;
        /// <summary>
        /// Tick count of the last speed sample; it starts at construction time, so the first sample
        /// measures from when the download began.
        /// </summary>
        private long useTime;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="url">下载地址</param>
        /// <param name="path">保存路径</param>
        /// <param name="name">文件名（不包含文件后缀）</param>
        public DownFile(string url, string path, string name)
        {
            this.finish = false;
            this.downUrl = url;
            this.name = name;
            this.speed = 0;
            // Gives the first progress event a time base.
            this.useTime = DateTime.Now.Ticks;
            this.downBytes = 0;
            // Creates the target folder if it is missing, so DownloadFileAsync has a directory to
            // write into.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            
            WebClient wc = new WebClient();
            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.OnDownloadProgressChanged);
            wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(this.OnDownloadFileCompleted);
            String downFileName = Url2Html.GetDownFileName(url);
            // Only the local parameter gets the extension; the name field keeps the bare name,
            // which later becomes the ID3 title. If the download name ends in ".mp3", then "Ep1"
            // is saved as "Ep1.mp3".
            name += downFileName.Substring(downFileName.LastIndexOf("."));
            // Returns at once; the download runs in the background and reports only through the
            // two handlers.
            wc.DownloadFileAsync(new Uri(url), path + "/" + name);
            this.savePath = path + "/" + name;
        }

        ///下载进度改变的处理
        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                ///计算下载速度（字节/秒）
                long currentTime = DateTime.Now.Ticks;
                long currentBytes = e.BytesReceived;
                // Example: 50,000 new bytes over 5,000,000 ticks (half a second) gives 50,000 ×
                // 10,000,000 / 5,000,000 = 100,000 bytes per second.
                speed = ((currentBytes - downBytes) * TimeSpan.TicksPerSecond) / (currentTime - useTime);

                downBytes = currentBytes;//已经下载的大小
                useTime = currentTime;//本次计算速度的时间
                this.totalBytes = e.TotalBytesToReceive;//文件总大小
                this.downProgress = e.ProgressPercentage;//百分比
                
            }
            catch (Exception ex)
            {
                // If the calculation throws, the stored bytes, time, size and percentage keep
                // their previous values.
                Console.WriteLine(ex.Message);
            }
        }

        ///更新文件下载状态为结束
        ///并写入ID3标签
        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            //下载失败或取消时不算结束，停滞检测会重新下载
            if (e.Error != null || e.Cancelled)
            {
                // Finish stays false in this case, so the object keeps reporting an unfinished
                // download.
                return;
            }
            ID3Info mp3 = null;

            ///读取ID3信息
            try
            {
                // If reading the tags fails, mp3 stays null. The two tag writes below then throw
                // and are logged, and Save is skipped.
                mp3 = new ID3Info(savePath, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            ///以下为mp3写入标签处理
            try
            {
                // Both the ID3v1 title and the ID3v2 TIT2 frame get the name without its
                // extension.
                mp3.ID3v1Info.Title = name;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            try
            {
                mp3.ID3v2Info.SetTextFrame("TIT2", name);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            //无论标签是否写入成功，都保存
            if(mp3!=null)
                mp3.Save();

            // Set after any successful transfer, even if tagging or saving the tags failed.
            this.finish = true;
        }
        #region 域访问器
        ///上次计算下载速度的时间
        public long UseTime
        {
            get { return useTime; }
        }
        ///下载速度
        public long Speed
        {
            get { return speed; }
        }
        ///保存路径
        public string SavePath
        {
            get { return savePath; }
        }
        ///保存名称
        public string Name
        {
            get { return name; }
        }
        ///下载地址
        public string DownUrl
        {
            get { return downUrl; }
        }
        ///下载结束
        public bool Finish
        {
            // True only after a download that completed without error or cancellation.
            get { return finish; }
        }
        ///下载地百分比
        public int DownProgress
        {
            get { return downProgress; }
        }
        ///文件总大小
        public long TotalBytes
        {
            get { return totalBytes; }
        }
        ///以下载的大小
        public long DownBytes
        {
            get { return downBytes; }

        }
        #endregion
    }


}
