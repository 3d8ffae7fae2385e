/*
 * Plays and downloads audiobooks fetched through Url2Html: a search fills lstResult, a chosen book
 * fills lvFileList with chapters, and chapters are copied into lvPlayList for streaming or into
 * lvDownList for download. The hidden wmp control plays one play-list row at a time. That row is
 * marked by its Checked flag, which GetSelectIndex reads and setPlayUrl, previous/next, the state
 * tick and SavePlayDownList all share. Two timers drive the form: timerCheckPlayState polls wmp to
 * refresh buttons, labels and bars and to advance to the next row, and timerDown feeds the
 * download queue one row at a time through df. Both lists are written with DataContractSerializer
 * on exit and read back in MainForm_Load before the timers start, with row tags carrying
 * '|'-joined ids from list to list.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WMPLib;

#endregion

namespace PlayInternetAudiobook
{
    public class MainForm : Form
    {
        /// <summary>
        /// Owns the timers, tray icon and context menus created with it, so disposing it in Dispose
        /// releases them.
        /// </summary>
        private IContainer components;

        private Label lblPlayNow;
        private Label label4;
        private TextBox txtSearch;
        private Button btnSearch;

        /// <summary>
        /// No Interval is set in InitializeComponent, so this timer runs at the Windows Forms Timer
        /// default of 100 ms.
        /// </summary>
        private Timer timerCheckPlayState;

        private NotifyIcon notifyIcon;

        private TrackBar tbProgress;
        private ProgressBar pbPlay;
        private ProgressBar pbDown;
        private TrackBar tbVolume;

        private Button btnPlay;
        private Button btnStop;
        private Button btnPre;
        private Button btnNext;
        private Label lblPositionNow;
        private Label lblLine;
        private Label lblPositionAll;

        private GroupBox grpControl;
        private GroupBox grpVolume;
        private GroupBox grpInfo;
        private GroupBox grpProgress;
        private Label lblState;
        private ListBox lstResult;

        private ContextMenuStrip cmsIcon;
        private ToolStripMenuItem tsmiPlay;
        private ToolStripMenuItem tsmiStop;
        private ToolStripMenuItem tsmiPre;
        private ToolStripMenuItem tsmiNext;
        private ToolStripMenuItem tsmiExit;
        private ToolStripMenuItem tsmiShow;
        private ToolStripSeparator tss1;
        private GroupBox grpSearch;
        private GroupBox grpFileList;
        private GroupBox grpCanDown;
        private GroupBox grpPlayList;
        private Button btnShowList;
        /// <summary>
        /// ActiveX media player used only for audio; MainForm_Load hides it, and it is driven
        /// through Ctlcontrols and settings.
        /// </summary>
        private AxWMPLib.AxWindowsMediaPlayer wmp;
        private ListView lvDownList;
        private ColumnHeader colTitle;
        private ColumnHeader colSize;
        private ColumnHeader colProgress;
        private ListView lvFileList;
        private ColumnHeader colFile;
        private ContextMenuStrip cmsChooseAll;
        private ToolStripMenuItem tsmiAllTrue;
        private ToolStripMenuItem tsmiAllFalse;
        private ToolStripMenuItem tsmiReversion;
        private Timer timerDown;
        private ListView lvPlayList;
        private ColumnHeader columnHeader1;
        private Button btnShow;
        private ToolStripSeparator tss11;
        private ToolStripMenuItem tsmiAddPlay;
        private ToolStripMenuItem tsmiAddDown;
        private StatusStrip mainSs;
        private ToolStripStatusLabel tssLblTip;
        private ContextMenuStrip cmsPlayList;
        private ToolStripMenuItem tsmiChooseAll;
        private ToolStripMenuItem tsmiChooseZero;
        private ToolStripMenuItem tsmiChooseBack;
        private ToolStripSeparator tss111;
        private ToolStripMenuItem tsmiRemove;
        private ToolStripMenuItem tsmiRemoveAll;
        private ToolStripSeparator tss1111;
        private ContextMenuStrip cmsDownList;
        private ToolStripMenuItem tsmiChooseAllD;
        private ToolStripMenuItem tsmiChooseZeroD;
        private ToolStripMenuItem tsmiChooseBackD;
        private ToolStripSeparator tss11111;
        private ToolStripMenuItem tsmiRemoveD;
        private ToolStripMenuItem tsmiRemoveAllD;
        private GroupBox grpDownConfig;
        private CheckBox chkShutDown;
        private CheckBox chkPlayWav;
        private ColumnHeader colDownBytes;

        /// <summary>
        /// Disposes the designer container, and with it the timers and tray icon it owns, before
        /// the base form cleanup.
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
        /// Lays out an 829-pixel-wide client area whose right half (search, file, download and
        /// settings groups at x 411) stays out of view until btnShow_Click widens the form. Several
        /// menu items reuse button handlers, and each group of three select items shares one
        /// handler that branches on the clicked item's Text.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.lblPlayNow = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.btnSearch = new System.Windows.Forms.Button();
            this.timerCheckPlayState = new System.Windows.Forms.Timer(this.components);
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmsIcon = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiShow = new System.Windows.Forms.ToolStripMenuItem();
            this.tss1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiPlay = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiStop = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPre = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiNext = new System.Windows.Forms.ToolStripMenuItem();
            this.tss1111 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiExit = new System.Windows.Forms.ToolStripMenuItem();
            this.tbProgress = new System.Windows.Forms.TrackBar();
            this.pbPlay = new System.Windows.Forms.ProgressBar();
            this.pbDown = new System.Windows.Forms.ProgressBar();
            this.tbVolume = new System.Windows.Forms.TrackBar();
            this.btnPlay = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnPre = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.lblPositionNow = new System.Windows.Forms.Label();
            this.lblLine = new System.Windows.Forms.Label();
            this.lblPositionAll = new System.Windows.Forms.Label();
            this.grpControl = new System.Windows.Forms.GroupBox();
            this.grpVolume = new System.Windows.Forms.GroupBox();
            this.grpInfo = new System.Windows.Forms.GroupBox();
            this.lblState = new System.Windows.Forms.Label();
            this.grpProgress = new System.Windows.Forms.GroupBox();
            this.lstResult = new System.Windows.Forms.ListBox();
            this.grpSearch = new System.Windows.Forms.GroupBox();
            this.btnShowList = new System.Windows.Forms.Button();
            this.grpFileList = new System.Windows.Forms.GroupBox();
            this.lvFileList = new System.Windows.Forms.ListView();
            this.colFile = new System.Windows.Forms.ColumnHeader();
            this.cmsChooseAll = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiAllTrue = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAllFalse = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiReversion = new System.Windows.Forms.ToolStripMenuItem();
            this.tss11 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiAddPlay = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAddDown = new System.Windows.Forms.ToolStripMenuItem();
            this.grpCanDown = new System.Windows.Forms.GroupBox();
            this.lvDownList = new System.Windows.Forms.ListView();
            this.colTitle = new System.Windows.Forms.ColumnHeader();
            this.colSize = new System.Windows.Forms.ColumnHeader();
            this.colProgress = new System.Windows.Forms.ColumnHeader();
            this.colDownBytes = new System.Windows.Forms.ColumnHeader();
            this.cmsDownList = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiChooseAllD = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiChooseZeroD = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiChooseBackD = new System.Windows.Forms.ToolStripMenuItem();
            this.tss11111 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiRemoveD = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiRemoveAllD = new System.Windows.Forms.ToolStripMenuItem();
            this.grpPlayList = new System.Windows.Forms.GroupBox();
            this.lvPlayList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.cmsPlayList = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiChooseAll = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiChooseZero = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiChooseBack = new System.Windows.Forms.ToolStripMenuItem();
            this.tss111 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiRemoveAll = new System.Windows.Forms.ToolStripMenuItem();
            this.wmp = new AxWMPLib.AxWindowsMediaPlayer();
            this.timerDown = new System.Windows.Forms.Timer(this.components);
            this.btnShow = new System.Windows.Forms.Button();
            this.mainSs = new System.Windows.Forms.StatusStrip();
            this.tssLblTip = new System.Windows.Forms.ToolStripStatusLabel();
            this.grpDownConfig = new System.Windows.Forms.GroupBox();
            this.chkShutDown = new System.Windows.Forms.CheckBox();
            this.chkPlayWav = new System.Windows.Forms.CheckBox();
            this.cmsIcon.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tbProgress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbVolume)).BeginInit();
            this.grpControl.SuspendLayout();
            this.grpVolume.SuspendLayout();
            this.grpInfo.SuspendLayout();
            this.grpProgress.SuspendLayout();
            this.grpSearch.SuspendLayout();
            this.grpFileList.SuspendLayout();
            this.cmsChooseAll.SuspendLayout();
            this.grpCanDown.SuspendLayout();
            this.cmsDownList.SuspendLayout();
            this.grpPlayList.SuspendLayout();
            this.cmsPlayList.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.wmp)).BeginInit();
            this.mainSs.SuspendLayout();
            this.grpDownConfig.SuspendLayout();
            this.SuspendLayout();
            //
            // lblPlayNow
            //
            this.lblPlayNow.AutoEllipsis = true;
            this.lblPlayNow.Location = new System.Drawing.Point(13, 17);
            this.lblPlayNow.Name = "lblPlayNow";
            this.lblPlayNow.Size = new System.Drawing.Size(280, 12);
            this.lblPlayNow.TabIndex = 9;
            this.lblPlayNow.Text = "当前播放：无";
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(13, 23);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(65, 12);
            this.label4.TabIndex = 10;
            this.label4.Text = "关 键 字：";
            //
            // txtSearch
            //
            this.txtSearch.Location = new System.Drawing.Point(84, 20);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(231, 21);
            this.txtSearch.TabIndex = 11;
            //
            // btnSearch
            //
            this.btnSearch.Location = new System.Drawing.Point(321, 18);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(75, 23);
            this.btnSearch.TabIndex = 12;
            this.btnSearch.TabStop = false;
            this.btnSearch.Text = "搜索";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            //
            // timerCheckPlayState
            //
            this.timerCheckPlayState.Tick += new System.EventHandler(this.timerCheckPlayState_Tick);
            //
            // notifyIcon
            //
            this.notifyIcon.ContextMenuStrip = this.cmsIcon;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Visible = true;
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            //
            // cmsIcon
            //
            this.cmsIcon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiShow,
            this.tss1,
            this.tsmiPlay,
            this.tsmiStop,
            this.tsmiPre,
            this.tsmiNext,
            this.tss1111,
            this.tsmiExit});
            this.cmsIcon.Name = "cmsIcon";
            this.cmsIcon.Size = new System.Drawing.Size(131, 148);
            //
            // tsmiShow
            //
            this.tsmiShow.Name = "tsmiShow";
            this.tsmiShow.Size = new System.Drawing.Size(130, 22);
            this.tsmiShow.Text = "显示主界面";
            this.tsmiShow.Click += new System.EventHandler(this.notifyIcon_DoubleClick);
            //
            // tss1
            //
            this.tss1.Name = "tss1";
            this.tss1.Size = new System.Drawing.Size(127, 6);
            //
            // tsmiPlay
            //
            this.tsmiPlay.Name = "tsmiPlay";
            this.tsmiPlay.Size = new System.Drawing.Size(130, 22);
            this.tsmiPlay.Text = "播放";
            this.tsmiPlay.Click += new System.EventHandler(this.btnPlay_Click);
            //
            // tsmiStop
            //
            this.tsmiStop.Name = "tsmiStop";
            this.tsmiStop.Size = new System.Drawing.Size(130, 22);
            this.tsmiStop.Text = "停止";
            this.tsmiStop.Click += new System.EventHandler(this.btnStop_Click);
            //
            // tsmiPre
            //
            this.tsmiPre.Name = "tsmiPre";
            this.tsmiPre.Size = new System.Drawing.Size(130, 22);
            this.tsmiPre.Text = "上个";
            this.tsmiPre.Click += new System.EventHandler(this.btnPre_Click);
            //
            // tsmiNext
            //
            this.tsmiNext.Name = "tsmiNext";
            this.tsmiNext.Size = new System.Drawing.Size(130, 22);
            this.tsmiNext.Text = "下个";
            this.tsmiNext.Click += new System.EventHandler(this.btnNext_Click);
            //
            // tss1111
            //
            this.tss1111.Name = "tss1111";
            this.tss1111.Size = new System.Drawing.Size(127, 6);
            //
            // tsmiExit
            //
            this.tsmiExit.Name = "tsmiExit";
            this.tsmiExit.Size = new System.Drawing.Size(130, 22);
            this.tsmiExit.Text = "退出程序";
            this.tsmiExit.Click += new System.EventHandler(this.tsmiExit_Click);
            //
            // tbProgress
            //
            this.tbProgress.AutoSize = false;
            this.tbProgress.Location = new System.Drawing.Point(2, 49);
            this.tbProgress.Maximum = 100;
            this.tbProgress.Name = "tbProgress";
            this.tbProgress.Size = new System.Drawing.Size(353, 25);
            this.tbProgress.TabIndex = 16;
            this.tbProgress.TabStop = false;
            this.tbProgress.TickStyle = System.Windows.Forms.TickStyle.None;
            this.tbProgress.Scroll += new System.EventHandler(this.tbProgress_Scroll);
            //
            // pbPlay
            //
            this.pbPlay.ForeColor = System.Drawing.Color.Blue;
            this.pbPlay.Location = new System.Drawing.Point(15, 36);
            this.pbPlay.Name = "pbPlay";
            this.pbPlay.Size = new System.Drawing.Size(330, 10);
            this.pbPlay.TabIndex = 17;
            //
            // pbDown
            //
            this.pbDown.ForeColor = System.Drawing.Color.Red;
            this.pbDown.Location = new System.Drawing.Point(15, 20);
            this.pbDown.Name = "pbDown";
            this.pbDown.Size = new System.Drawing.Size(330, 10);
            this.pbDown.TabIndex = 18;
            //
            // tbVolume
            //
            this.tbVolume.AutoSize = false;
            this.tbVolume.Location = new System.Drawing.Point(11, 12);
            this.tbVolume.Maximum = 100;
            this.tbVolume.Name = "tbVolume";
            this.tbVolume.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.tbVolume.Size = new System.Drawing.Size(25, 100);
            this.tbVolume.TabIndex = 19;
            this.tbVolume.TabStop = false;
            this.tbVolume.TickStyle = System.Windows.Forms.TickStyle.None;
            //
            // btnPlay
            //
            this.btnPlay.Location = new System.Drawing.Point(15, 19);
            this.btnPlay.Name = "btnPlay";
            this.btnPlay.Size = new System.Drawing.Size(65, 23);
            this.btnPlay.TabIndex = 20;
            this.btnPlay.TabStop = false;
            this.btnPlay.Text = "播放";
            this.btnPlay.UseVisualStyleBackColor = true;
            this.btnPlay.Click += new System.EventHandler(this.btnPlay_Click);
            //
            // btnStop
            //
            this.btnStop.Location = new System.Drawing.Point(86, 19);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(65, 23);
            this.btnStop.TabIndex = 21;
            this.btnStop.TabStop = false;
            this.btnStop.Text = "停止";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            //
            // btnPre
            //
            this.btnPre.Location = new System.Drawing.Point(157, 19);
            this.btnPre.Name = "btnPre";
            this.btnPre.Size = new System.Drawing.Size(65, 23);
            this.btnPre.TabIndex = 22;
            this.btnPre.TabStop = false;
            this.btnPre.Text = "上个";
            this.btnPre.UseVisualStyleBackColor = true;
            this.btnPre.Click += new System.EventHandler(this.btnPre_Click);
            //
            // btnNext
            //
            this.btnNext.Location = new System.Drawing.Point(228, 19);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(65, 23);
            this.btnNext.TabIndex = 23;
            this.btnNext.TabStop = false;
            this.btnNext.Text = "下个";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            //
            // lblPositionNow
            //
            this.lblPositionNow.AutoSize = true;
            this.lblPositionNow.Location = new System.Drawing.Point(200, 33);
            this.lblPositionNow.Name = "lblPositionNow";
            this.lblPositionNow.Size = new System.Drawing.Size(35, 12);
            this.lblPositionNow.TabIndex = 27;
            this.lblPositionNow.Text = "00:00";
            //
            // lblLine
            //
            this.lblLine.AutoSize = true;
            this.lblLine.Location = new System.Drawing.Point(241, 33);
            this.lblLine.Name = "lblLine";
            this.lblLine.Size = new System.Drawing.Size(11, 12);
            this.lblLine.TabIndex = 28;
            this.lblLine.Text = "/";
            //
            // lblPositionAll
            //
            this.lblPositionAll.AutoSize = true;
            this.lblPositionAll.Location = new System.Drawing.Point(258, 33);
            this.lblPositionAll.Name = "lblPositionAll";
            this.lblPositionAll.Size = new System.Drawing.Size(35, 12);
            this.lblPositionAll.TabIndex = 29;
            this.lblPositionAll.Text = "99:99";
            //
            // grpControl
            //
            this.grpControl.Controls.Add(this.btnPlay);
            this.grpControl.Controls.Add(this.btnStop);
            this.grpControl.Controls.Add(this.btnPre);
            this.grpControl.Controls.Add(this.btnNext);
            this.grpControl.Location = new System.Drawing.Point(12, 73);
            this.grpControl.Name = "grpControl";
            this.grpControl.Size = new System.Drawing.Size(307, 55);
            this.grpControl.TabIndex = 30;
            this.grpControl.TabStop = false;
            this.grpControl.Text = "播放控制";
            //
            // grpVolume
            //
            this.grpVolume.Controls.Add(this.tbVolume);
            this.grpVolume.Location = new System.Drawing.Point(325, 12);
            this.grpVolume.Name = "grpVolume";
            this.grpVolume.Size = new System.Drawing.Size(45, 116);
            this.grpVolume.TabIndex = 31;
            this.grpVolume.TabStop = false;
            this.grpVolume.Text = "音量";
            //
            // grpInfo
            //
            this.grpInfo.Controls.Add(this.lblState);
            this.grpInfo.Controls.Add(this.lblPlayNow);
            this.grpInfo.Controls.Add(this.lblPositionNow);
            this.grpInfo.Controls.Add(this.lblLine);
            this.grpInfo.Controls.Add(this.lblPositionAll);
            this.grpInfo.Location = new System.Drawing.Point(12, 12);
            this.grpInfo.Name = "grpInfo";
            this.grpInfo.Size = new System.Drawing.Size(307, 55);
            this.grpInfo.TabIndex = 32;
            this.grpInfo.TabStop = false;
            this.grpInfo.Text = "播放信息";
            //
            // lblState
            //
            this.lblState.AutoSize = true;
            this.lblState.Location = new System.Drawing.Point(13, 33);
            this.lblState.Name = "lblState";
            this.lblState.Size = new System.Drawing.Size(77, 12);
            this.lblState.TabIndex = 31;
            this.lblState.Text = "播放状态：无";
            //
            // grpProgress
            //
            this.grpProgress.Controls.Add(this.pbDown);
            this.grpProgress.Controls.Add(this.pbPlay);
            this.grpProgress.Controls.Add(this.tbProgress);
            this.grpProgress.Location = new System.Drawing.Point(12, 134);
            this.grpProgress.Name = "grpProgress";
            this.grpProgress.Size = new System.Drawing.Size(358, 80);
            this.grpProgress.TabIndex = 33;
            this.grpProgress.TabStop = false;
            this.grpProgress.Text = "进度控制";
            //
            // lstResult
            //
            this.lstResult.ItemHeight = 12;
            this.lstResult.Location = new System.Drawing.Point(15, 49);
            this.lstResult.Name = "lstResult";
            this.lstResult.Size = new System.Drawing.Size(340, 76);
            this.lstResult.TabIndex = 34;
            this.lstResult.TabStop = false;
            //
            // grpSearch
            //
            this.grpSearch.Controls.Add(this.btnShowList);
            this.grpSearch.Controls.Add(this.label4);
            this.grpSearch.Controls.Add(this.txtSearch);
            this.grpSearch.Controls.Add(this.btnSearch);
            this.grpSearch.Controls.Add(this.lstResult);
            this.grpSearch.Location = new System.Drawing.Point(411, 12);
            this.grpSearch.Name = "grpSearch";
            this.grpSearch.Size = new System.Drawing.Size(406, 138);
            this.grpSearch.TabIndex = 37;
            this.grpSearch.TabStop = false;
            this.grpSearch.Text = "搜索查询";
            //
            // btnShowList
            //
            this.btnShowList.Location = new System.Drawing.Point(361, 49);
            this.btnShowList.Name = "btnShowList";
            this.btnShowList.Size = new System.Drawing.Size(35, 76);
            this.btnShowList.TabIndex = 41;
            this.btnShowList.TabStop = false;
            this.btnShowList.Text = "解析地址";
            this.btnShowList.UseVisualStyleBackColor = true;
            this.btnShowList.Click += new System.EventHandler(this.btnShowList_Click);
            //
            // grpFileList
            //
            this.grpFileList.Controls.Add(this.lvFileList);
            this.grpFileList.Location = new System.Drawing.Point(411, 156);
            this.grpFileList.Name = "grpFileList";
            this.grpFileList.Size = new System.Drawing.Size(406, 170);
            this.grpFileList.TabIndex = 38;
            this.grpFileList.TabStop = false;
            this.grpFileList.Text = "文件列表";
            //
            // lvFileList
            //
            this.lvFileList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colFile});
            this.lvFileList.ContextMenuStrip = this.cmsChooseAll;
            this.lvFileList.FullRowSelect = true;
            this.lvFileList.Location = new System.Drawing.Point(15, 20);
            this.lvFileList.Name = "lvFileList";
            this.lvFileList.Size = new System.Drawing.Size(381, 138);
            this.lvFileList.TabIndex = 2;
            this.lvFileList.TabStop = false;
            this.lvFileList.UseCompatibleStateImageBehavior = false;
            this.lvFileList.View = System.Windows.Forms.View.Details;
            //
            // colFile
            //
            this.colFile.Text = "文件";
            this.colFile.Width = 350;
            //
            // cmsChooseAll
            //
            this.cmsChooseAll.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiAllTrue,
            this.tsmiAllFalse,
            this.tsmiReversion,
            this.tss11,
            this.tsmiAddPlay,
            this.tsmiAddDown});
            this.cmsChooseAll.Name = "cmsChooseAll";
            this.cmsChooseAll.Size = new System.Drawing.Size(179, 120);
            //
            // tsmiAllTrue
            //
            this.tsmiAllTrue.Name = "tsmiAllTrue";
            this.tsmiAllTrue.Size = new System.Drawing.Size(178, 22);
            this.tsmiAllTrue.Text = "全部选择";
            this.tsmiAllTrue.Click += new System.EventHandler(this.tsmiChoose_Click);
            //
            // tsmiAllFalse
            //
            this.tsmiAllFalse.Name = "tsmiAllFalse";
            this.tsmiAllFalse.Size = new System.Drawing.Size(178, 22);
            this.tsmiAllFalse.Text = "全部不选";
            this.tsmiAllFalse.Click += new System.EventHandler(this.tsmiChoose_Click);
            //
            // tsmiReversion
            //
            this.tsmiReversion.Name = "tsmiReversion";
            this.tsmiReversion.Size = new System.Drawing.Size(178, 22);
            this.tsmiReversion.Text = "反向选择";
            this.tsmiReversion.Click += new System.EventHandler(this.tsmiChoose_Click);
            //
            // tss11
            //
            this.tss11.Name = "tss11";
            this.tss11.Size = new System.Drawing.Size(175, 6);
            //
            // tsmiAddPlay
            //
            this.tsmiAddPlay.Name = "tsmiAddPlay";
            this.tsmiAddPlay.Size = new System.Drawing.Size(178, 22);
            this.tsmiAddPlay.Text = "选中项加入播放列表";
            this.tsmiAddPlay.Click += new System.EventHandler(this.tsmiAddPlay_Click);
            //
            // tsmiAddDown
            //
            this.tsmiAddDown.Name = "tsmiAddDown";
            this.tsmiAddDown.Size = new System.Drawing.Size(178, 22);
            this.tsmiAddDown.Text = "选中项加入下载列表";
            this.tsmiAddDown.Click += new System.EventHandler(this.tsmiAddDown_Click);
            //
            // grpCanDown
            //
            this.grpCanDown.Controls.Add(this.lvDownList);
            this.grpCanDown.Location = new System.Drawing.Point(411, 332);
            this.grpCanDown.Name = "grpCanDown";
            this.grpCanDown.Size = new System.Drawing.Size(406, 170);
            this.grpCanDown.TabIndex = 39;
            this.grpCanDown.TabStop = false;
            this.grpCanDown.Text = "下载列表";
            //
            // lvDownList
            //
            this.lvDownList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colTitle,
            this.colSize,
            this.colProgress,
            this.colDownBytes});
            this.lvDownList.ContextMenuStrip = this.cmsDownList;
            this.lvDownList.FullRowSelect = true;
            this.lvDownList.Location = new System.Drawing.Point(15, 20);
            this.lvDownList.Name = "lvDownList";
            this.lvDownList.Size = new System.Drawing.Size(381, 138);
            this.lvDownList.TabIndex = 6;
            this.lvDownList.TabStop = false;
            this.lvDownList.UseCompatibleStateImageBehavior = false;
            this.lvDownList.View = System.Windows.Forms.View.Details;
            //
            // colTitle
            //
            this.colTitle.Text = "文件";
            this.colTitle.Width = 160;
            //
            // colSize
            //
            this.colSize.Text = "大小";
            this.colSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.colSize.Width = 75;
            //
            // colProgress
            //
            this.colProgress.Text = "进度";
            this.colProgress.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.colProgress.Width = 50;
            //
            // colDownBytes
            //
            this.colDownBytes.Text = "已下载";
            this.colDownBytes.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.colDownBytes.Width = 75;
            //
            // cmsDownList
            //
            this.cmsDownList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiChooseAllD,
            this.tsmiChooseZeroD,
            this.tsmiChooseBackD,
            this.tss11111,
            this.tsmiRemoveD,
            this.tsmiRemoveAllD});
            this.cmsDownList.Name = "cmsDownList";
            this.cmsDownList.Size = new System.Drawing.Size(131, 120);
            //
            // tsmiChooseAllD
            //
            this.tsmiChooseAllD.Name = "tsmiChooseAllD";
            this.tsmiChooseAllD.Size = new System.Drawing.Size(130, 22);
            this.tsmiChooseAllD.Text = "全部选择";
            this.tsmiChooseAllD.Click += new System.EventHandler(this.tsmiDownChoose_Click);
            //
            // tsmiChooseZeroD
            //
            this.tsmiChooseZeroD.Name = "tsmiChooseZeroD";
            this.tsmiChooseZeroD.Size = new System.Drawing.Size(130, 22);
            this.tsmiChooseZeroD.Text = "全部不选";
            this.tsmiChooseZeroD.Click += new System.EventHandler(this.tsmiDownChoose_Click);
            //
            // tsmiChooseBackD
            //
            this.tsmiChooseBackD.Name = "tsmiChooseBackD";
            this.tsmiChooseBackD.Size = new System.Drawing.Size(130, 22);
            this.tsmiChooseBackD.Text = "反向选择";
            this.tsmiChooseBackD.Click += new System.EventHandler(this.tsmiDownChoose_Click);
            //
            // tss11111
            //
            this.tss11111.Name = "tss11111";
            this.tss11111.Size = new System.Drawing.Size(127, 6);
            //
            // tsmiRemoveD
            //
            this.tsmiRemoveD.Name = "tsmiRemoveD";
            this.tsmiRemoveD.Size = new System.Drawing.Size(130, 22);
            this.tsmiRemoveD.Text = "移除选中项";
            this.tsmiRemoveD.Click += new System.EventHandler(this.tsmiRemoveD_Click);
            //
            // tsmiRemoveAllD
            //
            this.tsmiRemoveAllD.Name = "tsmiRemoveAllD";
            this.tsmiRemoveAllD.Size = new System.Drawing.Size(130, 22);
            this.tsmiRemoveAllD.Text = "移除所有";
            this.tsmiRemoveAllD.Click += new System.EventHandler(this.tsmiRemoveAllD_Click);
            //
            // grpPlayList
            //
            this.grpPlayList.Controls.Add(this.lvPlayList);
            this.grpPlayList.Location = new System.Drawing.Point(12, 220);
            this.grpPlayList.Name = "grpPlayList";
            this.grpPlayList.Size = new System.Drawing.Size(358, 336);
            this.grpPlayList.TabIndex = 40;
            this.grpPlayList.TabStop = false;
            this.grpPlayList.Text = "当前播放列表";
            //
            // lvPlayList
            //
            this.lvPlayList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lvPlayList.ContextMenuStrip = this.cmsPlayList;
            this.lvPlayList.FullRowSelect = true;
            this.lvPlayList.Location = new System.Drawing.Point(15, 20);
            this.lvPlayList.Name = "lvPlayList";
            this.lvPlayList.Size = new System.Drawing.Size(330, 300);
            this.lvPlayList.TabIndex = 7;
            this.lvPlayList.TabStop = false;
            this.lvPlayList.UseCompatibleStateImageBehavior = false;
            this.lvPlayList.View = System.Windows.Forms.View.Details;
            this.lvPlayList.DoubleClick += new System.EventHandler(this.lvPlayList_DoubleClick);
            //
            // columnHeader1
            //
            this.columnHeader1.Text = "播放列表";
            this.columnHeader1.Width = 290;
            //
            // cmsPlayList
            //
            this.cmsPlayList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiChooseAll,
            this.tsmiChooseZero,
            this.tsmiChooseBack,
            this.tss111,
            this.tsmiRemove,
            this.tsmiRemoveAll});
            this.cmsPlayList.Name = "cmsPlayList";
            this.cmsPlayList.Size = new System.Drawing.Size(131, 120);
            //
            // tsmiChooseAll
            //
            this.tsmiChooseAll.Name = "tsmiChooseAll";
            this.tsmiChooseAll.Size = new System.Drawing.Size(130, 22);
            this.tsmiChooseAll.Text = "全部选择";
            this.tsmiChooseAll.Click += new System.EventHandler(this.tsmiPlayChoose_Click);
            //
            // tsmiChooseZero
            //
            this.tsmiChooseZero.Name = "tsmiChooseZero";
            this.tsmiChooseZero.Size = new System.Drawing.Size(130, 22);
            this.tsmiChooseZero.Text = "全部不选";
            this.tsmiChooseZero.Click += new System.EventHandler(this.tsmiPlayChoose_Click);
            //
            // tsmiChooseBack
            //
            this.tsmiChooseBack.Name = "tsmiChooseBack";
            this.tsmiChooseBack.Size = new System.Drawing.Size(130, 22);
            this.tsmiChooseBack.Text = "反向选择";
            this.tsmiChooseBack.Click += new System.EventHandler(this.tsmiPlayChoose_Click);
            //
            // tss111
            //
            this.tss111.Name = "tss111";
            this.tss111.Size = new System.Drawing.Size(127, 6);
            //
            // tsmiRemove
            //
            this.tsmiRemove.Name = "tsmiRemove";
            this.tsmiRemove.Size = new System.Drawing.Size(130, 22);
            this.tsmiRemove.Text = "移除选中项";
            this.tsmiRemove.Click += new System.EventHandler(this.tsmiRemove_Click);
            //
            // tsmiRemoveAll
            //
            this.tsmiRemoveAll.Name = "tsmiRemoveAll";
            this.tsmiRemoveAll.Size = new System.Drawing.Size(130, 22);
            this.tsmiRemoveAll.Text = "移除所有";
            this.tsmiRemoveAll.Click += new System.EventHandler(this.tsmiRemoveAll_Click);
            //
            // wmp
            //
            this.wmp.Enabled = true;
            this.wmp.Location = new System.Drawing.Point(3, 3);
            this.wmp.Margin = new System.Windows.Forms.Padding(1);
            this.wmp.Name = "wmp";
            this.wmp.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("wmp.OcxState")));
            this.wmp.Size = new System.Drawing.Size(10, 10);
            this.wmp.TabIndex = 41;
            //
            // timerDown
            //
            this.timerDown.Interval = 1000;
            this.timerDown.Tick += new System.EventHandler(this.timerDown_Tick);
            //
            // btnShow
            //
            this.btnShow.Location = new System.Drawing.Point(376, 12);
            this.btnShow.Name = "btnShow";
            this.btnShow.Size = new System.Drawing.Size(17, 544);
            this.btnShow.TabIndex = 42;
            this.btnShow.TabStop = false;
            this.btnShow.Text = "显  示  搜  索  及  下  载  界  面";
            this.btnShow.UseVisualStyleBackColor = true;
            this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
            //
            // mainSs
            //
            this.mainSs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tssLblTip});
            this.mainSs.Location = new System.Drawing.Point(0, 566);
            this.mainSs.Name = "mainSs";
            this.mainSs.Size = new System.Drawing.Size(829, 22);
            this.mainSs.SizingGrip = false;
            this.mainSs.TabIndex = 43;
            this.mainSs.Text = "mainSs";
            //
            // tssLblTip
            //
            this.tssLblTip.Name = "tssLblTip";
            this.tssLblTip.Size = new System.Drawing.Size(263, 17);
            this.tssLblTip.Text = " *** 提示：双击播放列表中的项目开始播放 ***";
            //
            // grpDownConfig
            //
            this.grpDownConfig.Controls.Add(this.chkShutDown);
            this.grpDownConfig.Controls.Add(this.chkPlayWav);
            this.grpDownConfig.Location = new System.Drawing.Point(411, 508);
            this.grpDownConfig.Name = "grpDownConfig";
            this.grpDownConfig.Size = new System.Drawing.Size(406, 48);
            this.grpDownConfig.TabIndex = 44;
            this.grpDownConfig.TabStop = false;
            this.grpDownConfig.Text = "下载设置";
            //
            // chkShutDown
            //
            this.chkShutDown.AutoSize = true;
            this.chkShutDown.Location = new System.Drawing.Point(237, 20);
            this.chkShutDown.Name = "chkShutDown";
            this.chkShutDown.Size = new System.Drawing.Size(132, 16);
            this.chkShutDown.TabIndex = 1;
            this.chkShutDown.TabStop = false;
            this.chkShutDown.Text = "下载完毕后自动关机";
            this.chkShutDown.UseVisualStyleBackColor = true;
            //
            // chkPlayWav
            //
            this.chkPlayWav.AutoSize = true;
            this.chkPlayWav.Checked = true;
            this.chkPlayWav.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkPlayWav.Location = new System.Drawing.Point(15, 20);
            this.chkPlayWav.Name = "chkPlayWav";
            this.chkPlayWav.Size = new System.Drawing.Size(132, 16);
            this.chkPlayWav.TabIndex = 0;
            this.chkPlayWav.TabStop = false;
            this.chkPlayWav.Text = "下载完毕播放提示音";
            this.chkPlayWav.UseVisualStyleBackColor = true;
            //
            // MainForm
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(829, 588);
            this.Controls.Add(this.grpDownConfig);
            this.Controls.Add(this.btnShow);
            this.Controls.Add(this.wmp);
            this.Controls.Add(this.grpInfo);
            this.Controls.Add(this.grpVolume);
            this.Controls.Add(this.grpPlayList);
            this.Controls.Add(this.grpSearch);
            this.Controls.Add(this.grpProgress);
            this.Controls.Add(this.grpFileList);
            this.Controls.Add(this.grpControl);
            this.Controls.Add(this.mainSs);
            this.Controls.Add(this.grpCanDown);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "播放网络有声小说 v1.1.3";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.cmsIcon.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tbProgress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbVolume)).EndInit();
            this.grpControl.ResumeLayout(false);
            this.grpVolume.ResumeLayout(false);
            this.grpInfo.ResumeLayout(false);
            this.grpInfo.PerformLayout();
            this.grpProgress.ResumeLayout(false);
            this.grpSearch.ResumeLayout(false);
            this.grpSearch.PerformLayout();
            this.grpFileList.ResumeLayout(false);
            this.cmsChooseAll.ResumeLayout(false);
            this.grpCanDown.ResumeLayout(false);
            this.cmsDownList.ResumeLayout(false);
            this.grpPlayList.ResumeLayout(false);
            this.cmsPlayList.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.wmp)).EndInit();
            this.mainSs.ResumeLayout(false);
            this.mainSs.PerformLayout();
            this.grpDownConfig.ResumeLayout(false);
            this.grpDownConfig.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region 外部接口

        /// <summary>
        /// 构造函数 - 只加载组件
        /// </summary>
        public MainForm()
        {
            // Only builds the controls; lists, volume and timers are set up in MainForm_Load.
            InitializeComponent();
        }

        #endregion

        #region 加载及退出处理

        /// <summary>
        /// 表单加载完成时的逻辑处理
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            //开始是窄窗体
            Width = 410;
            //不显示流媒体
            wmp.Visible = false;
            //默认音量设置
            tbVolume.Value = 100;
            // tbVolume runs 0 to 100, the same range as the player's volume, so the slider value
            // is copied across unchanged here and on every state tick.
            wmp.settings.volume = tbVolume.Value;
            //托盘图标设置
            notifyIcon.Visible = false;
            // The tray icon stays hidden until the form is minimized; its tooltip later follows
            // the playing title.
            notifyIcon.Text = "当前播放：无";
            //设置搜索框显示来源
            lstResult.DisplayMember = "key";
            // These member names refer to the KeyValuePair entries that btnSearch_Click binds, so
            // the list shows each result key, and SelectedValue gives the address that
            // btnShowList_Click uses.
            lstResult.ValueMember = "value";
            //加载上次关闭程序时的播放列表及下载列表
            LoadPlayDownList();
            //启动时钟
            timerCheckPlayState.Start();
            // Both timers start only after LoadPlayDownList, so their first ticks see the restored
            // play mark and download queue.
            timerDown.Start();
        }

        /// <summary>
        /// 搜索文章
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            string txt = txtSearch.Text;
            // An empty keyword is rejected before any network lookup is made.
            if (txt == "")
            {
                MessageBox.Show("关键字不能为空！");
                return;
            }
            Dictionary<string, string> searchList = Url2Html.GetSearchResult(txt);
            //无搜索结果
            if (searchList.Count <= 1)
            {
                return;
            }
            //绑定搜索结果
            BindingSource bs = new BindingSource(searchList, null);
            // The BindingSource wraps the dictionary so that the list box can bind to its entries.
            lstResult.DataSource = bs;
        }

        /// <summary>
        /// 双击播放列表中的项目
        /// </summary>
        private void lvPlayList_DoubleClick(object sender, EventArgs e)
        {
            // GetSelectIndex returns the first checked row, so the old mark must be cleared first,
            // or an earlier checked row would win over the clicked one inside setPlayUrl.
            int oldIndex = GetSelectIndex(lvPlayList);
            if (oldIndex >= 0)
            {
                lvPlayList.Items[oldIndex].Checked = false;
            }
            ListView mainlist = (ListView) sender;
            // A double-click lands on a row, so SelectedItems holds that row here.
            mainlist.SelectedItems[0].Checked = true;
            setPlayUrl();
        }

        /// <summary>
        /// 设置播放的来源
        /// </summary>
        private void setPlayUrl()
        {
            //获取当前选择项
            int index = GetSelectIndex(lvPlayList);
            // Works from the checked row rather than the selected one; with nothing checked,
            // playback is left unchanged.
            if (index < 0)
            {
                return;
            }
            ListViewItem listViewItem = lvPlayList.Items[index];
            //清空所有播放选中，恢复背景背景
            for (int i = 0; i < lvPlayList.Items.Count; i++)
            {
                lvPlayList.Items[i].Checked = false;
                lvPlayList.Items[i].Selected = false;
                lvPlayList.Items[i].BackColor = Color.FromArgb(255, 255, 255);
                lvPlayList.Items[i].ForeColor = Color.FromArgb(0, 0, 0);
            }
            //设置当前播放，设置背景色
            listViewItem.Checked = true;
            listViewItem.BackColor = Color.FromArgb(0, 128, 255);
            listViewItem.ForeColor = Color.FromArgb(255, 128, 0);
            //滚动到当前播放项
            listViewItem.EnsureVisible();
            // The tag is the play id stored by tsmiAddPlay_Click or restored from disk; with a
            // blank id the row stays highlighted but nothing loads.
            string fId = listViewItem.Tag.ToString();
            if (fId.Trim() == "")
            {
                return;
            }
            string playUrl = Url2Html.GetPlayInfo(fId);
            // An empty address means the lookup failed; wmp keeps its previous URL.
            if (playUrl == "")
            {
                return;
            }
            //网络流媒体文件
            wmp.URL = playUrl;
            //自动播放
            btnPlay_Click(btnPlay, new EventArgs());
        }

        /// <summary>
        /// 执行右侧的播放消息
        /// </summary>
        private void timerCheckPlayState_Tick(object sender, EventArgs e)
        {
            try
            {
                // Labels indexed by the player's numeric playState, with 13 entries covering
                // values 0 to 12.
                string[] states = new string[]
                                  {
                                      "未定义", "停止", "暂停", "播放", "快进", "快退", "正在缓冲", "等待", "媒体损坏", "正在连接",
                                      "准备就绪", "重新链接", "丢失"
                                  };
                // Button states are updated before the zero check, so controls are also disabled
                // while the state is undefined.
                int play = (int) wmp.playState;
                //设置按钮状态
                SetControlsState(play);
                // State 0 returns before currentMedia is read, so the labels keep their last text.
                if (play == 0)
                {
                    return;
                }
                double curPosition = wmp.Ctlcontrols.currentPosition;
                double mediaDuration = wmp.currentMedia.duration;
                //显示当前播放的信息
                lblPlayNow.Text = Url2Html.title;
                notifyIcon.Text = Url2Html.title;
                //显示播放状态及进度百分比
                lblState.Text = "状态：" + states[play];
                lblPositionNow.Text = wmp.Ctlcontrols.currentPositionString;
                lblPositionAll.Text = wmp.currentMedia.durationString;
                // The trackbar range is whole seconds of the media, so its Value and
                // tbProgress_Scroll map directly to seconds; pbPlay shows a percent, for example
                // 90 s of a 600 s file gives 15.
                tbProgress.Maximum = (int) mediaDuration;
                pbPlay.Value = (int) (curPosition/mediaDuration*100);
                //随时设置网络进度条
                pbDown.Value = wmp.network.downloadProgress;
                //随时设置音量
                wmp.settings.volume = tbVolume.Value;
                //随时设置进度条
                tbProgress.Value = (int) curPosition;
                //自动播放下一个是要注意的问题
                if (curPosition > mediaDuration - 1 && play == 3) //播放到最后一秒
                {
                    //自动播放下一个
                    if (btnNext.Enabled)
                    {
                        // btnNext.Enabled was just set by SetControlsState from the checked index,
                        // so this advances only when a later row exists.
                        btnNext_Click(sender, e);
                    }
                    //播放最后一个时，清空当前播放项的背景色
                    else
                    {
                        //清空所有播放选中，恢复背景背景
                        for (int i = 0; i < lvPlayList.Items.Count; i++)
                        {
                            lvPlayList.Items[i].Checked = false;
                            lvPlayList.Items[i].Selected = false;
                            lvPlayList.Items[i].BackColor = Color.FromArgb(255, 255, 255);
                            lvPlayList.Items[i].ForeColor = Color.FromArgb(0, 0, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the player, such as media without a current item, is
                // written to the console, and the next tick tries again.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 双击托盘图标
        /// </summary>
        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            //显示出来
            Show();
            // Also runs from the tray menu's show item; hiding the tray icon re-arms
            // MainForm_SizeChanged so the next minimize sends the form to the tray again.
            WindowState = FormWindowState.Normal;
            Activate();
            notifyIcon.Visible = false;
        }

        /// <summary>
        /// 窗体大小改变的时候
        /// </summary>
        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            //已在托盘时（从托盘恢复、仍为最小化的窗口显示时）不再隐藏
            if (WindowState == FormWindowState.Minimized && !notifyIcon.Visible)
            {
                // Minimizing hides the window and shows the tray icon; the notifyIcon.Visible
                // check stops this from repeating while the window is already in the tray.
                Hide();
                notifyIcon.Visible = true;
                notifyIcon.ShowBalloonTip(0, "提示", "双击这里显示程序界面！\n右键显示更多功能！", ToolTipIcon.Info);
            }
        }

        /// <summary>
        /// 拖动进度条时跳转到对应的播放位置
        /// </summary>
        private void tbProgress_Scroll(object sender, EventArgs e)
        {
            // tbProgress values are seconds, because the state tick sets its Maximum to the media
            // duration.
            wmp.Ctlcontrols.currentPosition = tbProgress.Value;
        }


        /// <summary>
        /// 播放 - 播放当前文件
        /// </summary>
        private void btnPlay_Click(object sender, EventArgs e)
        {
            // The button doubles as pause: SetControlsState shows the pause label only while the
            // state is 3 (playing).
            if (btnPlay.Text == "播放")
            {
                wmp.Ctlcontrols.play();
            }
            else
            {
                // Pauses the current media so that play can resume from the same position.
                wmp.Ctlcontrols.pause();
            }
        }

        /// <summary>
        /// 停止 - 停止当前文件播放
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            wmp.Ctlcontrols.stop();
        }

        /// <summary>
        /// 上个 - 播放上一个文件
        /// </summary>
        private void btnPre_Click(object sender, EventArgs e)
        {
            // Moves the check mark one row up and lets setPlayUrl load and play that row.
            int select = GetSelectIndex(lvPlayList);
            if (select < 0)
            {
                return;
            }
            ListViewItem listViewItem = lvPlayList.Items[select];
            listViewItem.Checked = false;
            select--;
            ListViewItem selectItem = lvPlayList.Items[select];
            if (selectItem == null)
            {
                return;
            }
            selectItem.Checked = true;
            setPlayUrl();
        }

        /// <summary>
        /// 下个 - 播放下一个文件
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            // Moves the check mark one row down; the state tick calls this at the end of a track
            // to play on through the list.
            int select = GetSelectIndex(lvPlayList);
            if (select < 0)
            {
                return;
            }
            ListViewItem listViewItem = lvPlayList.Items[select];
            listViewItem.Checked = false;
            select++;
            ListViewItem selectItem = lvPlayList.Items[select];
            if (selectItem == null)
            {
                return;
            }
            selectItem.Checked = true;
            setPlayUrl();
        }

        /// <summary>
        /// 获取选中的索引
        /// </summary>
        private int GetSelectIndex(ListView lv)
        {
            // Returns the index of the first checked row, or -1. For three unchecked rows, the
            // test at i == 2 returns -1; for an empty list the loop is skipped and the check below
            // turns 0 into -1; with row 1 checked it breaks and returns 1.
            int i = 0;
            for (; i < lv.Items.Count; i++)
            {
                if (lv.Items[i].Checked)
                {
                    break;
                }
                if (i == lv.Items.Count - 1)
                {
                    return -1;
                }
            }
            if (lv.Items.Count == 0)
            {
                i = -1;
            }
            return i;
        }

        /// <summary>
        /// 设置按钮控件状态
        /// </summary>
        private void SetControlsState(int state)
        {
            //播放器状态变化 (0 - 未定义, 1 - 停止，2 - 暂停，3 - 播放，
            //  4 - 向前搜索, 5 - 向后搜索, 6 - 正在缓冲, 7 - 等待，8 - 媒体已结束，9 - 正在转向下一个，10 - 准备就绪)
            switch (state)
            {
                // States 1, 2 and 3 enable the controls. Previous needs a checked index above 0,
                // and Next needs one below Count - 1; for example, 4 rows with row 3 checked
                // disables Next.
                case 1:
                    //停止
                    btnPlay.Enabled = true; //可以播放
                    btnPlay.Text = "播放";
                    btnStop.Enabled = false; //不可以停止按钮
                    tbVolume.Enabled = true;
                    tbProgress.Enabled = true;
                    tsmiPlay.Enabled = true;
                    tsmiPlay.Text = "播放";
                    btnPre.Enabled = GetSelectIndex(lvPlayList) > 0;
                    btnNext.Enabled = GetSelectIndex(lvPlayList) < lvPlayList.Items.Count - 1;
                    tsmiPre.Enabled = GetSelectIndex(lvPlayList) > 0;
                    tsmiNext.Enabled = GetSelectIndex(lvPlayList) < lvPlayList.Items.Count - 1;
                    break;
                case 2:
                    //暂停
                    btnPlay.Enabled = true; //可以播放
                    btnPlay.Text = "播放";
                    btnStop.Enabled = true; //可以停止
                    tbVolume.Enabled = true;
                    tbProgress.Enabled = true;
                    tsmiPlay.Enabled = true;
                    tsmiPlay.Text = "播放";
                    btnPre.Enabled = GetSelectIndex(lvPlayList) > 0;
                    btnNext.Enabled = GetSelectIndex(lvPlayList) < lvPlayList.Items.Count - 1;
                    tsmiPre.Enabled = GetSelectIndex(lvPlayList) > 0;
                    tsmiNext.Enabled = GetSelectIndex(lvPlayList) < lvPlayList.Items.Count - 1;
                    break;
                case 3:
                    //播放
                    btnPlay.Enabled = true; //可以暂停
                    btnPlay.Text = "暂停";
                    btnStop.Enabled = true; //可以停止
                    tbVolume.Enabled = true;
                    tbProgress.Enabled = true;
                    tsmiPlay.Text = "暂停";
                    btnPre.Enabled = GetSelectIndex(lvPlayList) > 0;
                    btnNext.Enabled = GetSelectIndex(lvPlayList) < lvPlayList.Items.Count - 1;
                    tsmiPre.Enabled = GetSelectIndex(lvPlayList) > 0;
                    tsmiNext.Enabled = GetSelectIndex(lvPlayList) < lvPlayList.Items.Count - 1;
                    break;
                // Every other state, including buffering and connecting, locks playback and seek
                // controls until a later tick reports 1, 2 or 3.
                default:
                    //其他情况按钮都不可用
                    btnPlay.Enabled = false;
                    btnStop.Enabled = false;
                    btnNext.Enabled = false;
                    btnPre.Enabled = false;
                    tbVolume.Enabled = false;
                    tbProgress.Enabled = false;
                    break;
            }
            //托盘菜单也对应
            tsmiPlay.Enabled = btnPlay.Enabled;
            tsmiPlay.Text = btnPlay.Text;
            tsmiStop.Enabled = btnStop.Enabled;
            tsmiPre.Enabled = btnPre.Enabled;
            tsmiNext.Enabled = btnNext.Enabled;
        }

        /// <summary>
        /// 显示小说列表
        /// </summary>
        private void btnShowList_Click(object sender, EventArgs e)
        {
            // Nothing happens until a search result is selected.
            if (lstResult.SelectedItem == null)
            {
                return;
            }
            string lstResultUrl = lstResult.SelectedValue.ToString();
            // Both dictionaries are keyed by chapter name; the indexer below requires every
            // play-list key to be present in downList as well.
            Dictionary<string, string> fileList = Url2Html.GetPlayList(lstResultUrl);
            Dictionary<string, string> downList = Url2Html.GetDownList(lstResultUrl);
            //获取专辑列表
            lvFileList.Items.Clear();
            foreach (string item in fileList.Keys)
            {
                //如果有空的去掉
                if (item.Trim() == "")
                {
                    continue;
                }
                // The row text "book-chapter" is the key later used for duplicate checks, saving
                // and the downloaded file name.
                ListViewItem lvi = new ListViewItem(lstResult.Text + "-" + item);
                // Tag layout is "playId|downId|bookTitle"; tsmiAddPlay_Click takes the first part,
                // and tsmiAddDown_Click takes the last two.
                lvi.Tag = fileList[item] + "|" + downList[item] + "|" + lstResult.Text;
                lvFileList.Items.Add(lvi);
            }
        }

        /// <summary>
        /// 确认退出程序
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Yes saves both lists and ends the message loop; No sets Cancel so the form stays
            // open.
            DialogResult dr = MessageBox.Show("确认要退出本程序吗？", "提示", MessageBoxButtons.YesNo);
            if (dr == DialogResult.Yes)
            {
                SavePlayDownList();
                notifyIcon.Visible = false;
                Application.ExitThread();
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 退出程序菜单
        /// </summary>
        private void tsmiExit_Click(object sender, EventArgs e)
        {
            // A new args object is passed in, so answering No here has no effect beyond leaving
            // the form open.
            MainForm_FormClosing(sender, new FormClosingEventArgs(CloseReason.None, false));
        }

        /// <summary>
        /// 保存当前播放列表及下载列表
        /// </summary>
        private void SavePlayDownList()
        {
            // Keys are row texts and values are the row tags, which is the shape LoadPlayDownList
            // reads back.
            Dictionary<string, string> playlist = new Dictionary<string, string>();
            Dictionary<string, string> downlist = new Dictionary<string, string>();
            for (int i = 0; i < lvPlayList.Items.Count; i++)
            {
                ListViewItem item = lvPlayList.Items[i];
                // Duplicate texts in the play list collapse to one row with the last tag, so the
                // index saved below counts the rows that remain.
                playlist[item.Text] = item.Tag.ToString();
            }
            for (int i = 0; i < lvDownList.Items.Count; i++)
            {
                ListViewItem item = lvDownList.Items[i];
                // Download rows are unique by text because tsmiAddDown_Click skips texts already
                // queued, so Add does not meet a duplicate key.
                downlist.Add(item.Text, item.Tag.ToString());
            }
            int index = GetSelectIndex(lvPlayList);
            if (index >= 0)
            {
                // Turns the row index into a position among the saved keys, the order
                // LoadPlayDownList uses to rebuild rows; for rows A, B, A with B checked, the
                // saved index is 1.
                index = new List<string>(playlist.Keys).IndexOf(lvPlayList.Items[index].Text);
            }
            try
            {
                // FileMode.Create replaces any earlier save; failures are only written to the
                // console.
                FileStream fileStream = new FileStream(SoftConfig.savePlayDownList, FileMode.Create);
                DataContractSerializer serializer = new DataContractSerializer(typeof(PlayDownList));
                serializer.WriteObject(fileStream, new PlayDownList(playlist, downlist, index));
                fileStream.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 加载播放列表及下载列表
        /// </summary>
        private void LoadPlayDownList()
        {
            Dictionary<string, string> playlist = new Dictionary<string, string>();
            Dictionary<string, string> downlist = new Dictionary<string, string>();
            int index = -1;
            try
            {
                PlayDownList pdr;
                // OpenOrCreate creates an empty file on first run; reading it throws, and the
                // catch leaves both lists empty.
                using (FileStream fileStream = new FileStream(SoftConfig.savePlayDownList, FileMode.OpenOrCreate))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(PlayDownList));
                    pdr = (PlayDownList) serializer.ReadObject(fileStream);
                }
                playlist = pdr.PlayList;
                downlist = pdr.DownList;
                foreach (string item in playlist.Keys)
                {
                    ListViewItem it = new ListViewItem(item);
                    it.Tag = playlist[item];
                    lvPlayList.Items.Add(it);
                }
                foreach (string item in downlist.Keys)
                {
                    ListViewItem it = new ListViewItem(item);
                    it.Tag = downlist[item];
                    // Placeholders for the size, progress and downloaded columns, which
                    // timerDown_Tick overwrites as SubItems 1 to 3.
                    it.SubItems.AddRange(new string[] {"未知", "0%", "未知"});
                    lvDownList.Items.Add(it);
                }
                index = pdr.LastPlayIndex;
                if (index >= 0)
                {
                    // Restoring the checked row and calling setPlayUrl resumes playback of the
                    // last item automatically on startup.
                    lvPlayList.Items[index].Checked = true;
                    setPlayUrl();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 显示搜索及下载界面
        /// </summary>
        private void btnShow_Click(object sender, EventArgs e)
        {
            // The label's text records which mode the form is in; widths 835 and 410 show or hide
            // everything from x 411 onward.
            if (btnShow.Text.IndexOf("显") >= 0)
            {
                Width = 835;
                btnShow.Text = "隐  藏  搜  索  及  下  载  界  面";
            }
            else
            {
                Width = 410;
                btnShow.Text = "显  示  搜  索  及  下  载  界  面";
            }
            // Focus goes to the keyword box after toggling.
            txtSearch.Focus();
        }

        #endregion

        /// <summary>
        /// 开启下载
        /// </summary>
        private DownFile df;

        /// <summary>
        /// 停滞时间
        /// </summary>
        private int noDownLoadChangeTime;

        /// <summary>
        /// 上一次下载总字节长度
        /// </summary>
        private long preDownLoadBytes;

        /// <summary>
        /// 是否有文件下载完毕
        /// </summary>
        private bool downLoadFinished;

        /// <summary>
        /// 下载文件
        /// </summary>
        private void timerDown_Tick(object sender, EventArgs e)
        {
            //如果没有下载项目
            if (lvDownList.Items.Count < 1)
            {
                //选中了下载完毕后自动关机，并且有文件下载完毕
                if (chkShutDown.Checked && downLoadFinished)
                {
                    //关机之前保存播放列表与下载列表
                    SavePlayDownList();
                    //执行关机
                    ShutDown.DoExitWin(1);
                }
                // With an empty queue there is nothing more to do on this tick.
                return;
            }
            // Only the first row is ever downloaded; the list is a queue, and removing the first
            // row drops df, so the next tick starts on the new first row.
            ListViewItem lvi = lvDownList.Items[0];
            //如果下载控件没有启动
            if (df == null)
            {
                noDownLoadChangeTime = 0;
                preDownLoadBytes = 0;
                // The tag holds "downId|bookTitle" split on '|', so urls[0] resolves the
                // download address and urls[1] names the target folder; empty segments are
                // dropped, which shifts the later indexes if any part is empty.
                string[] urls = lvi.Tag.ToString().Split(new string[] {"|"}, StringSplitOptions.RemoveEmptyEntries);
                // The download id from the tag is resolved to a real address on every start or
                // restart.
                string downUrl = Url2Html.GetDownInfo(urls[0]);
                //取不到下载地址时（如网络错误）下一秒重试
                if (downUrl == "")
                {
                    return;
                }
                // Files go into a folder named after the book, with both names passed through
                // ToFileName.
                df = new DownFile(downUrl, SoftConfig.downPath + "/" + ToFileName(urls[1]), ToFileName(lvi.Text));
            }
            //如果下载控件完毕
            else if (df.Finish)
            {
                // Removing the finished row makes the next row first, and clearing df lets the
                // next tick start it.
                lvDownList.Items.Remove(lvi);
                df = null;
                downLoadFinished = true;
                //取得下载完毕的WAV音频位置
                string wav = SoftConfig.downLoadCompleteWav;
                //如果文件存在并且选择了于自动播放
                if (File.Exists(wav) && chkPlayWav.Checked)
                {
                    // A separate player instance plays the completion sound, so the wmp playback
                    // is not interrupted.
                    WindowsMediaPlayer mp = new WindowsMediaPlayerClass();
                    mp.URL = wav;
                    mp.controls.play();
                }
            }
                //下载进行中：更新信息并检测停滞
            else
            {
                //更新信息
                lvi.SubItems[1].Text = (df.TotalBytes/1024) + " KB";
                // Sizes are shown in whole KB, for example 1,572,864 bytes shows as 1536 KB.
                lvi.SubItems[2].Text = df.DownProgress + "%";
                lvi.SubItems[3].Text = (df.DownBytes/1024) + " KB";
                //如果这一秒下载长度变化为零
                if (preDownLoadBytes == df.DownBytes)
                {
                    // Counts seconds with no growth, since the timer fires every 1000 ms; the
                    // counter is reset whenever bytes arrive, so only one unbroken stall counts.
                    noDownLoadChangeTime++;
                }
                else
                {
                    noDownLoadChangeTime = 0;
                }
                //如果下载停滞时间超过指定时间  重新连接：在构造函数里会自动继续下载
                if (noDownLoadChangeTime > SoftConfig.downLoadOverTime)
                {
                    // With a limit of 30, this fires on the 31st unbroken tick with no growth;
                    // clearing df makes the next tick build a new DownFile for the same row.
                    df = null;
                    return;
                }
                //记录这一秒下载总长度
                preDownLoadBytes = df.DownBytes;
            }
        }

        /// <summary>
        /// 将名称转换为单级文件或文件夹名
        /// </summary>
        private static string ToFileName(string name)
        {
            // Every character the file system rejects in names becomes '_', for example "a:b"
            // becomes "a_b".
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            // A name made only of spaces and dots has its dots replaced, for example ".." becomes
            // "__".
            if (name.Trim(' ', '.').Length == 0)
            {
                name = name.Replace('.', '_');
            }
            return name;
        }

        #region 搜索结果区域操作

        /// <summary>
        /// 得到特定列表的某个项
        /// </summary>
        /// <param name="lv"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private ListViewItem getListViewItemByText(ListView lv, string key)
        {
            // Linear search returning the first row with exactly this text, or null when none
            // matches.
            for (int i = 0; i < lv.Items.Count; i++)
            {
                ListViewItem lvi = lv.Items[i];
                if (key == lvi.Text)
                {
                    return lvi;
                }
            }
            return null;
        }

        /// <summary>
        /// 文件列表选择菜单
        /// </summary>
        private void tsmiChoose_Click(object sender, EventArgs e)
        {
            // The select-all, select-none and invert items all run this method and are told apart
            // by their Text.
            ToolStripMenuItem tsmi = (ToolStripMenuItem) sender;
            string txt = tsmi.Text;
            for (int i = 0; i < lvFileList.Items.Count; i++)
            {
                ListViewItem lvi = lvFileList.Items[i];
                // Select-all sets true, select-none sets false, and any other item inverts the
                // current selection.
                lvi.Selected = txt == "全部选择" || (txt != "全部不选" && !lvi.Selected);
            }
        }

        /// <summary>
        /// 将文件加入播放列表
        /// </summary>
        private void tsmiAddPlay_Click(object sender, EventArgs e)
        {
            // Chapters can be added to the play list more than once; SavePlayDownList collapses
            // repeats by text.
            for (int i = 0; i < lvFileList.Items.Count; i++)
            {
                ListViewItem lvi = lvFileList.Items[i];
                if (lvi.Selected)
                {
                    ListViewItem lvinew = new ListViewItem(lvi.Text);
                    string[] urls = lvi.Tag.ToString().Split(new string[] {"|"},
                                                             StringSplitOptions.RemoveEmptyEntries);
                    // Only the play id is kept, which setPlayUrl passes to Url2Html.GetPlayInfo.
                    lvinew.Tag = urls[0];
                    lvPlayList.Items.Add(lvinew);
                }
            }
        }

        /// <summary>
        /// 选择加入下载列表
        /// </summary>
        private void tsmiAddDown_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lvFileList.Items.Count; i++)
            {
                ListViewItem lvi = lvFileList.Items[i];
                // Rows whose text is already queued are skipped, which keeps download texts
                // unique.
                if ((lvi.Selected) && (getListViewItemByText(lvDownList, lvi.Text) == null))
                {
                    ListViewItem lvinew = new ListViewItem(lvi.Text);
                    string[] urls = lvi.Tag.ToString().Split(new string[] {"|"},
                                                             StringSplitOptions.RemoveEmptyEntries);
                    // Keeps "downId|bookTitle", the pair that timerDown_Tick splits when it starts
                    // a download.
                    lvinew.Tag = urls[1] + "|" + urls[2];
                    lvinew.SubItems.AddRange(new string[] {"未知", "0%", "未知"});
                    lvDownList.Items.Add(lvinew);
                }
            }
        }

        #endregion

        #region 播放列表区域操作

        /// <summary>
        /// 播放选择菜单
        /// </summary>
        private void tsmiPlayChoose_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem) sender;
            string txt = tsmi.Text;
            for (int i = 0; i < lvPlayList.Items.Count; i++)
            {
                ListViewItem lvi = lvPlayList.Items[i];
                lvi.Selected = txt == "全部选择" || (txt != "全部不选" && !lvi.Selected);
            }
        }

        /// <summary>
        /// 移除当前播放列表项
        /// </summary>
        private void tsmiRemove_Click(object sender, EventArgs e)
        {
            // Iterates backward because each removal shrinks SelectedItems.
            for (int i = lvPlayList.SelectedItems.Count - 1; i >= 0; i--)
            {
                ListViewItem lvi = lvPlayList.SelectedItems[i];
                // Removing the checked row leaves no mark, so GetSelectIndex returns -1 until
                // another row is double-clicked.
                lvPlayList.Items.Remove(lvi);
            }
        }

        /// <summary>
        /// 移除所有播放项
        /// </summary>
        private void tsmiRemoveAll_Click(object sender, EventArgs e)
        {
            lvPlayList.Items.Clear();
        }

        #endregion

        #region 下载列表区域操作

        /// <summary>
        /// 下载选择菜单
        /// </summary>
        private void tsmiDownChoose_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem) sender;
            string txt = tsmi.Text;
            for (int i = 0; i < lvDownList.Items.Count; i++)
            {
                ListViewItem lvi = lvDownList.Items[i];
                lvi.Selected = txt == "全部选择" || (txt != "全部不选" && !lvi.Selected);
            }
        }

        /// <summary>
        /// 移除选中项
        /// </summary>
        private void tsmiRemoveD_Click(object sender, EventArgs e)
        {
            // Iterates backward for the same reason as tsmiRemove_Click; lvi.Index is read before
            // the row is removed.
            for (int i = lvDownList.SelectedItems.Count - 1; i >= 0; i--)
            {
                ListViewItem lvi = lvDownList.SelectedItems[i];
                //移除正在下载的第一项时放弃该下载
                if (lvi.Index == 0)
                {
                    df = null;
                }
                lvDownList.Items.Remove(lvi);
            }
        }

        /// <summary>
        /// 移除所有下载项
        /// </summary>
        private void tsmiRemoveAllD_Click(object sender, EventArgs e)
        {
            // Clearing df along with the rows means the next tick finds an empty queue and may run
            // the shutdown check.
            lvDownList.Items.Clear();
            df = null;
        }

        #endregion
    }
}
