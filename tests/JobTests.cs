using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PlayInternetAudiobook;
using Xunit;

namespace PlayInternetAudiobook.Tests
{
    /// <summary>
    /// 每个功能一个测试，经由程序自己的窗体、菜单、按钮和时钟
    /// </summary>
    public class JobTests : ProgramTest
    {
        [Fact]
        public void Start_AboutCountsDownAndKeywordOpensMainForm()
        {
            AboutForm about = new AboutForm();
            about.Show();
            Button enter = Field<Button>(about, "btnEnter");
            Assert.Contains("播放网络有声小说", Field<RichTextBox>(about, "rtbAbout").Text);
            // The enter button starts at 30 seconds and disabled; one tick gives 29 s, and 29 more
            // ticks, 30 in all, drop the count and enable the button.
            Assert.Equal("确定(30s)", enter.Text);
            Assert.False(enter.Enabled);
            Call(about, "timerEnter_Tick", null, EventArgs.Empty);
            Assert.Equal("确定(29s)", enter.Text);
            for (int i = 0; i < 29; i++)
            {
                Call(about, "timerEnter_Tick", null, EventArgs.Empty);
            }
            Assert.Equal("确定", enter.Text);
            Assert.True(enter.Enabled);

            // A wrong sequence must open nothing; after Escape and the keyword, Single demands
            // exactly one MainForm, at the narrow 410-pixel width with volume 100 on both the
            // track bar and the player.
            Type("xlorvetor", about);
            Assert.Empty(Application.OpenForms.OfType<MainForm>());
            Call(about, "AboutForm_KeyUp", about, new KeyEventArgs(Keys.Escape));
            Type("LorVetor", about);
            MainForm main = Application.OpenForms.OfType<MainForm>().Single();
            Assert.Equal(410, main.Width);
            Assert.Equal(100, Field<TrackBar>(main, "tbVolume").Value);
            Assert.Equal(100, Field<AxWMPLib.AxWindowsMediaPlayer>(main, "wmp").settings.volume);
        }

        private static void Type(string keys, AboutForm about)
        {
            // Each character goes straight to the key-press handler, as if typed on the about
            // window.
            foreach (char c in keys)
            {
                Call(about, "EnterKeyWord_KeyPress", about, new KeyPressEventArgs(c));
            }
        }

        [Fact]
        public void Search_ListsOnlyMatchingBooks()
        {
            MainForm main = OpenMain();
            // The result list starts with a blank entry, followed only by titles containing the
            // keyword: 三 matches 三国演义 and 三体 but not 水浒传.
            Assert.Equal(new[] { " ", "三国演义", "三体" }, Search(main, "三"));
            //两个版本同名时仍列出
            Assert.Equal(new[] { " ", "西游记" }, Search(main, "西游"));
        }

        private static string[] Search(MainForm main, string keyword)
        {
            Field<TextBox>(main, "txtSearch").Text = keyword;
            Field<Button>(main, "btnSearch").PerformClick();
            ListBox result = Field<ListBox>(main, "lstResult");
            // GetItemText gives the text the list displays, so display strings are compared rather
            // than the item objects.
            return result.Items.Cast<object>().Select(result.GetItemText).ToArray();
        }

        [Fact]
        public void Parse_ListsEpisodesWithPlayAndDownloadPages()
        {
            ListView files = Parse(OpenMain(), "三", "三体");
            Assert.Equal(new[] { "三体-第1集", "三体-第2集", "三体-第3集", "三体-第4集" }, Texts(files));
            // 三体 is book 3, so episode 2's Tag joins its play page, its download page and the
            // title with |.
            Assert.Equal(SoftConfig.tswUrl + "/play/3_2.html|" + SoftConfig.tswUrl + "/down/3_2.html|三体", files.Items[1].Tag);
        }

        [Fact]
        public void FileListMenu_SelectsAndAddsToPlayAndDownloadLists()
        {
            MainForm main = OpenMain();
            ListView files = Parse(main, "水浒", "水浒传");
            // The menu commands act on lvFileList: select all, clear, then with item 0 selected
            // invert, leaving only episode 2 of 水浒传 selected.
            Click(main, "tsmiAllTrue");
            Assert.All(files.Items.Cast<ListViewItem>(), i => Assert.True(i.Selected));
            Click(main, "tsmiAllFalse");
            Assert.Empty(files.SelectedItems);
            files.Items[0].Selected = true;
            Click(main, "tsmiReversion");
            Assert.Equal(new[] { false, true }, files.Items.Cast<ListViewItem>().Select(i => i.Selected));

            // Only selected items are added to the play list, each tagged with its play page
            // alone.
            Click(main, "tsmiAddPlay");
            ListView play = Field<ListView>(main, "lvPlayList");
            Assert.Equal(new[] { "水浒传-第2集" }, Texts(play));
            Assert.Equal(SoftConfig.tswUrl + "/play/2_2.html", play.Items[0].Tag);

            // The first add queues episode 2; after selecting all, the second add appends only
            // episode 1, so an episode already queued is not added twice, and download tags keep
            // the title after |.
            Click(main, "tsmiAddDown");
            Click(main, "tsmiAllTrue");
            Click(main, "tsmiAddDown");
            ListView down = Field<ListView>(main, "lvDownList");
            Assert.Equal(new[] { "水浒传-第2集", "水浒传-第1集" }, Texts(down));
            Assert.Equal(SoftConfig.tswUrl + "/down/2_1.html|水浒传", down.Items[1].Tag);
        }

        [Fact]
        public void Play_DoubleClickPlaysAndNextStartsAtTrackEnd()
        {
            MainForm main = OpenMain();
            Parse(main, "三体", "三体");
            Click(main, "tsmiAllTrue");
            Click(main, "tsmiAddPlay");
            ListView play = Field<ListView>(main, "lvPlayList");
            AxWMPLib.AxWindowsMediaPlayer wmp = Field<AxWMPLib.AxWindowsMediaPlayer>(main, "wmp");
            play.Items[0].Selected = true;
            // Double-clicking loads the first episode; the tick's state read starts it, and its
            // length reads 00:02 because the site makes episode n last 1 + n seconds: (2 × 32000 +
            // 1151) / 1152 = 56 frames, about 2.02 s.
            Call(main, "lvPlayList_DoubleClick", play, EventArgs.Empty);
            // The volume set on the track bar reaches the player by the next tick.
            Field<TrackBar>(main, "tbVolume").Value = 40;
            Tick(main);
            Assert.Equal("状态：播放", Field<Label>(main, "lblState").Text);
            Assert.Equal("三体 第1集", Field<Label>(main, "lblPlayNow").Text);
            Assert.Equal("00:02", Field<Label>(main, "lblPositionAll").Text);
            Assert.Equal(40, wmp.settings.volume);

            // While playing, btnPlay pauses; the tray menu's play item resumes.
            Field<Button>(main, "btnPlay").PerformClick();
            Tick(main);
            Assert.Equal("状态：暂停", Field<Label>(main, "lblState").Text);
            Click(main, "tsmiPlay");
            // The test expects half a second before the end to be handled as the track's end
            // within two ticks: the next item is checked and its mp3 address from the play page
            // loaded and playing.
            wmp.Ctlcontrols.currentPosition = wmp.currentMedia.duration - 0.5;
            Tick(main);
            Tick(main);
            Assert.True(play.Items[1].Checked);
            Assert.Equal("状态：播放", Field<Label>(main, "lblState").Text);
            Assert.Equal("三体 第2集", Field<Label>(main, "lblPlayNow").Text);
            Assert.EndsWith("/mp3/3_2.mp3?from=play", wmp.URL);
        }

        private static void Tick(MainForm main)
        {
            // One pass of the play-state timer, so the test decides when the form polls the
            // player.
            Call(main, "timerCheckPlayState_Tick", null, EventArgs.Empty);
        }

        [Fact]
        public void PlayListMenu_InvertsAndRemoves()
        {
            MainForm main = OpenMain();
            Parse(main, "三体", "三体");
            Click(main, "tsmiAllTrue");
            Click(main, "tsmiAddPlay");
            ListView play = Field<ListView>(main, "lvPlayList");
            play.Items[1].Selected = true;
            // With item 1 selected, inverting selects items 0, 2 and 3, which Remove deletes,
            // leaving only episode 2.
            Click(main, "tsmiChooseBack");
            Click(main, "tsmiRemove");
            Assert.Equal(new[] { "三体-第2集" }, Texts(play));
            Click(main, "tsmiRemoveAll");
            Assert.Empty(play.Items);
        }

        [Fact]
        public void Download_QueuedEpisodeIsSavedWithTitleTagAndRemoved()
        {
            MainForm main = OpenMain();
            ListView files = Parse(main, "三国", "三国演义");
            files.Items[1].Selected = true;
            Click(main, "tsmiAddDown");
            ListView down = Field<ListView>(main, "lvDownList");
            // Pump lets the download timer run until the queue empties; the file lands under
            // downPath in a folder named after the book, titled in both ID3v1 and ID3v2, and
            // episode 2 lasts 1 + 2 = 3 seconds.
            Pump(() => down.Items.Count == 0);
            Assert.Empty(down.Items);
            using (TagLib.File mp3 = TagLib.File.Create(SoftConfig.downPath + "/三国演义/三国演义-第2集.mp3"))
            {
                Assert.Equal("三国演义-第2集", mp3.GetTag(TagLib.TagTypes.Id3v1).Title);
                Assert.Equal("三国演义-第2集", mp3.GetTag(TagLib.TagTypes.Id3v2).Title);
                Assert.Equal(3, (int)Math.Round(mp3.Properties.Duration.TotalSeconds));
            }
        }

        [Fact]
        public void DownloadListMenu_RemovesSelectedAndAllDropsRunningDownload()
        {
            MainForm main = OpenMain();
            Parse(main, "三体", "三体");
            Click(main, "tsmiAllTrue");
            Click(main, "tsmiAddDown");
            ListView down = Field<ListView>(main, "lvDownList");
            Click(main, "tsmiChooseZeroD");
            down.Items[0].Selected = true;
            down.Items[2].Selected = true;
            Click(main, "tsmiRemoveD");
            // Removing items 0 and 2, episodes 1 and 3, leaves episodes 2 and 4 in order.
            Assert.Equal(new[] { "三体-第2集", "三体-第4集" }, Texts(down));
            // One tick of the download timer starts the first queued item, held in the df field.
            Call(main, "timerDown_Tick", null, EventArgs.Empty);
            Assert.Equal("三体-第2集", Field<DownFile>(main, "df").Name);
            //移除正在下载的第一项，下一项重新开始下载
            Click(main, "tsmiChooseZeroD");
            down.Items[0].Selected = true;
            Click(main, "tsmiRemoveD");
            Assert.Null(Field<DownFile>(main, "df"));
            Call(main, "timerDown_Tick", null, EventArgs.Empty);
            Assert.Equal("三体-第4集", Field<DownFile>(main, "df").Name);
            Click(main, "tsmiRemoveAllD");
            Assert.Empty(down.Items);
            Assert.Null(Field<DownFile>(main, "df"));
        }

        [Fact]
        public void ShutDown_EmptyDownloadListSavesListsAndExitsWindows()
        {
            MainForm main = OpenMain();
            // The shutdown is seen through ExitWindowsEx.log, whose first line must read
            // "ExitWindowsEx 1", the shutdown flag; deleting it first keeps an earlier log from
            // passing the test.
            File.Delete("ExitWindowsEx.log");
            Field<CheckBox>(main, "chkShutDown").Checked = true;
            //没有下载过文件时不关机
            Call(main, "timerDown_Tick", null, EventArgs.Empty);
            Assert.False(File.Exists("ExitWindowsEx.log"));
            ListView files = Parse(main, "水浒", "水浒传");
            files.Items[0].Selected = true;
            Click(main, "tsmiAddDown");
            Pump(() => File.Exists("ExitWindowsEx.log"));
            // Before shutting down, the form has written the play and download lists to
            // savePlayDownList.
            Assert.NotEqual(0, new FileInfo(SoftConfig.savePlayDownList).Length);
            Assert.Equal("ExitWindowsEx 1", File.ReadAllLines("ExitWindowsEx.log")[0]);
        }

        [Fact]
        public void ListsKept_SavedListsAndPlayedItemLoadIntoNewMainForm()
        {
            MainForm main = OpenMain();
            Parse(main, "三体", "三体");
            Click(main, "tsmiAllTrue");
            Click(main, "tsmiAddPlay");
            Click(main, "tsmiAddDown");
            // The checked third item marks the episode being played, which a new MainForm must
            // restore along with both four-item lists.
            Field<ListView>(main, "lvPlayList").Items[2].Checked = true;
            // Called directly so the lists are written without closing the form.
            Call(main, "SavePlayDownList");
            main.Dispose();
            MainForm again = OpenMain();
            ListView play = Field<ListView>(again, "lvPlayList");
            Assert.Equal(4, play.Items.Count);
            Assert.Equal(4, Field<ListView>(again, "lvDownList").Items.Count);
            Assert.True(play.Items[2].Checked);
            // The new form loads the checked item's episode, 三体 episode 3, into the player.
            Assert.EndsWith("/mp3/3_3.mp3?from=play", Field<AxWMPLib.AxWindowsMediaPlayer>(again, "wmp").URL);
        }

        [Fact]
        public void Window_ShowsPanesAndHidesToTray()
        {
            MainForm main = OpenMain();
            Button show = Field<Button>(main, "btnShow");
            // btnShow switches between the 835-pixel window showing the list panes and the
            // 410-pixel one, its text starting with 隐 or 显.
            show.PerformClick();
            Assert.Equal(835, main.Width);
            Assert.StartsWith("隐", show.Text);
            show.PerformClick();
            Assert.Equal(410, main.Width);
            Assert.StartsWith("显", show.Text);

            main.WindowState = FormWindowState.Minimized;
            // Hiding to the tray happens on later messages, so Pump waits for it; the tray menu's
            // show item restores the window and hides the icon again.
            Pump(() => !main.Visible);
            Assert.False(main.Visible);
            Assert.True(Field<NotifyIcon>(main, "notifyIcon").Visible);
            Click(main, "tsmiShow");
            Pump(() => main.WindowState == FormWindowState.Normal);
            Assert.True(main.Visible);
            Assert.Equal(FormWindowState.Normal, main.WindowState);
            Assert.False(Field<NotifyIcon>(main, "notifyIcon").Visible);
        }
    }
}
