/*
 * Tests the rules, branches and failure paths behind the main form and the page-reading helpers.
 * Each test either opens the main form or builds objects directly, invokes non-public members by
 * name, and asserts on control state, returned dictionaries or fields. Two tests first write a
 * PlayDownList file with DataContractSerializer so that the form restores lists from it when it
 * opens. Download tests call timerDown_Tick by hand, which makes each tick an explicit step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using PlayInternetAudiobook;
using Xunit;

namespace PlayInternetAudiobook.Tests
{
    /// <summary>
    /// 各功能所依赖的规则、分支及出错路径
    /// </summary>
    public class RuleTests : ProgramTest
    {
        [Fact]
        public void GetSelectIndex_IsFirstCheckedItemOrMinusOne()
        {
            MainForm main = OpenMain();
            ListView list = new ListView();
            // An empty list has no checked item, so the result is -1.
            Assert.Equal(-1, Call(main, "GetSelectIndex", list));
            list.Items.AddRange(new[] { new ListViewItem("a"), new ListViewItem("b"), new ListViewItem("c") });
            // Items that are present but unchecked still give -1, so the index depends on check
            // marks, not on rows.
            Assert.Equal(-1, Call(main, "GetSelectIndex", list));
            list.Items[0].Checked = true;
            Assert.Equal(0, Call(main, "GetSelectIndex", list));
            list.Items[0].Checked = false;
            list.Items[2].Checked = true;
            // With only the third row checked the result is 2, which shows the index of the
            // checked row is returned.
            Assert.Equal(2, Call(main, "GetSelectIndex", list));
        }

        [Fact]
        public void SetControlsState_FollowsPlayerStateAndPlayListEnds()
        {
            MainForm main = OpenMain();
            ListView play = Field<ListView>(main, "lvPlayList");
            play.Items.AddRange(new[] { new ListViewItem("a"), new ListViewItem("b"), new ListViewItem("c") });
            Button btnPlay = Field<Button>(main, "btnPlay"), btnStop = Field<Button>(main, "btnStop");
            Button btnPre = Field<Button>(main, "btnPre"), btnNext = Field<Button>(main, "btnNext");
            ToolStripItem tsmiPlay = Field<ToolStripItem>(main, "tsmiPlay");

            play.Items[0].Checked = true;
            // With the first row checked and state 1, Play and Next are on while Stop and Pre are
            // off, because the first row has nothing before it.
            Call(main, "SetControlsState", 1);
            Assert.Equal(new[] { true, false, false, true }, new[] { btnPlay.Enabled, btnStop.Enabled, btnPre.Enabled, btnNext.Enabled });
            Assert.Equal("播放", btnPlay.Text);
            Assert.False(Field<ToolStripItem>(main, "tsmiPre").Enabled);

            play.Items[0].Checked = false;
            play.Items[2].Checked = true;
            // With the last row checked and state 2, Stop and Pre are on but Next and its menu
            // item are off, because nothing follows the last row.
            Call(main, "SetControlsState", 2);
            Assert.Equal(new[] { true, true, true, false }, new[] { btnPlay.Enabled, btnStop.Enabled, btnPre.Enabled, btnNext.Enabled });
            Assert.Equal("播放", btnPlay.Text);
            Assert.False(Field<ToolStripItem>(main, "tsmiNext").Enabled);

            // State 3 changes the caption of both the button and the menu item from 播放 to 暂停.
            Call(main, "SetControlsState", 3);
            Assert.Equal("暂停", btnPlay.Text);
            Assert.Equal("暂停", tsmiPlay.Text);

            // A state outside the ones used above, here 9, switches off every transport button,
            // the progress bar and the play menu item.
            Call(main, "SetControlsState", 9);
            Assert.Equal(new[] { false, false, false, false }, new[] { btnPlay.Enabled, btnStop.Enabled, btnPre.Enabled, btnNext.Enabled });
            Assert.False(Field<TrackBar>(main, "tbProgress").Enabled);
            Assert.False(tsmiPlay.Enabled);
        }

        [Fact]
        public void Url2Html_MissingPageOrLinkGivesEmptyResults()
        {
            string missing = SoftConfig.tswUrl + "/Yshtml/ys9.html";
            // A failed lookup returns a dictionary holding one key made of a single space, not an
            // empty dictionary.
            Assert.Equal(new[] { " " }, Url2Html.GetSearchResult("红楼").Keys);
            Assert.Equal(new[] { " " }, Url2Html.GetPlayList(missing).Keys);
            Assert.Equal(new[] { " " }, Url2Html.GetDownList(missing).Keys);
            Assert.Equal("", Url2Html.GetDownInfo(missing));
            // This play page is read first without an assertion, so the assertions below check a
            // failed read that follows a successful one.
            Url2Html.GetPlayInfo(SoftConfig.tswUrl + "/play/1_1.html");
            Assert.Equal("", Url2Html.GetPlayInfo(SoftConfig.tswUrl + "/Yshtml/ys1.html"));
            // After the failed read, title is empty.
            Assert.Equal("", Url2Html.title);
        }

        [Fact]
        public void FileNames_FallBackAndReplaceInvalidCharacters()
        {
            // The name is the last path segment with the query string removed.
            Assert.Equal("1_2.mp3", Url2Html.GetDownFileName("http://127.0.0.1/mp3/1_2.mp3?from=down"));
            // A link that names no .mp3 file falls back to a 14-digit name ending in .mp3.
            Assert.Matches(@"^\d{14}\.mp3$", Url2Html.GetDownFileName("http://127.0.0.1/down/1_2.html"));
            // ToFileName is static. A slash becomes an underscore.
            Assert.Equal("a_b", Call(typeof(MainForm), "ToFileName", "a/b"));
            // Each dot becomes an underscore, so ".." gives "__".
            Assert.Equal("__", Call(typeof(MainForm), "ToFileName", ".."));
        }

        [Fact]
        public void LoadPlayDownList_SavedIndexPastRowsKeepsLoadedLists()
        {
            Dictionary<string, string> play = new Dictionary<string, string> { { "三体-第1集", SoftConfig.tswUrl + "/play/3_1.html" } };
            using (FileStream file = new FileStream(SoftConfig.savePlayDownList, FileMode.Create))
            {
                // The saved index 5 points past the single saved row.
                new DataContractSerializer(typeof(PlayDownList)).WriteObject(file, new PlayDownList(play, new Dictionary<string, string>(), 5));
            }
            ListView list = Field<ListView>(OpenMain(), "lvPlayList");
            Assert.Equal(new[] { "三体-第1集" }, Texts(list));
            // The row still loads, but none is checked for the index that is out of range.
            Assert.False(list.Items[0].Checked);
        }

        [Fact]
        public void Download_StalledDownloadRestarts()
        {
            // With the overtime set to 1, a download that makes no progress is dropped after very
            // few ticks.
            SoftConfig.downLoadOverTime = 1;
            MainForm main = OpenMain();
            Parse(main, "三体", "三体");
            Click(main, "tsmiAllTrue");
            Click(main, "tsmiAddDown");
            // The first tick starts a download and stores it in df.
            Call(main, "timerDown_Tick", null, EventArgs.Empty);
            DownFile first = Field<DownFile>(main, "df");
            Call(main, "timerDown_Tick", null, EventArgs.Empty);
            // The second tick keeps the same download object.
            Assert.Same(first, Field<DownFile>(main, "df"));
            Call(main, "timerDown_Tick", null, EventArgs.Empty);
            // The third tick treats it as stalled and clears df.
            Assert.Null(Field<DownFile>(main, "df"));
            Call(main, "timerDown_Tick", null, EventArgs.Empty);
            Assert.NotSame(first, Field<DownFile>(main, "df"));
            // The fourth tick starts a new object for the same first item.
            Assert.Equal("三体-第1集", Field<DownFile>(main, "df").Name);
        }

        [Fact]
        public void Download_FailedOrUnresolvedDownloadIsNotFinished()
        {
            //文件不存在时下载失败，不算下载完毕
            DownFile missing = new DownFile(SoftConfig.tswUrl + "/mp3/3_9.mp3?from=down", SoftConfig.downPath + "/三体", "三体-第9集");
            DateTime until = DateTime.Now.AddSeconds(2);
            // Messages are pumped for two seconds so the download of the missing file can run and
            // fail.
            Pump(() => DateTime.Now > until);
            Assert.False(missing.Finish);

            //下载页不存在时该项留在下载列表中
            Dictionary<string, string> down = new Dictionary<string, string> { { "三体-第9集", SoftConfig.tswUrl + "/down/3_9.html|三体" } };
            using (FileStream file = new FileStream(SoftConfig.savePlayDownList, FileMode.Create))
            {
                // Only a download entry whose page does not exist is saved, with play index -1.
                new DataContractSerializer(typeof(PlayDownList)).WriteObject(file, new PlayDownList(new Dictionary<string, string>(), down, -1));
            }
            MainForm main = OpenMain();
            Call(main, "timerDown_Tick", null, EventArgs.Empty);
            // The tick cannot resolve the page, so no download starts.
            Assert.Null(Field<DownFile>(main, "df"));
            // The entry stays in the download list.
            Assert.Equal(new[] { "三体-第9集" }, Texts(Field<ListView>(main, "lvDownList")));
        }
    }
}
