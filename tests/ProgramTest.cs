/*
 * Base class for the UI tests: its static constructor starts one SiteStandIn for the whole run on
 * a free loopback port and points SoftConfig's site addresses at it, while each test gets its own
 * temporary folder for saved lists and downloads, deleted in Dispose after every open form is
 * disposed. The helpers reach the forms' private fields and methods by reflection. Parallel runs
 * are off because SoftConfig's static fields and Application.OpenForms are shared by all tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using PlayInternetAudiobook;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlayInternetAudiobook.Tests
{
    /// <summary>
    /// 测试基类：启动有声书站替身，把 SoftConfig 指向它及临时文件夹，按程序的方式打开主界面
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        private static readonly SiteStandIn site = new SiteStandIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.txt"));
        protected readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        static ProgramTest()
        {
            // Binding to port 0 lets the system choose a free port, which is released so the site
            // can listen on it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            site.Start(port);
            //测试不再处理消息后，未完成的下载仍占着连接
            ServicePointManager.DefaultConnectionLimit = 50;
            SoftConfig.tswUrl = "http://127.0.0.1:" + port;
            SoftConfig.tswSearchUrl = SoftConfig.tswUrl + "/Ys_so.asp?kwtype=0&keyword=";
        }

        protected ProgramTest()
        {
            Directory.CreateDirectory(dir);
            SoftConfig.savePlayDownList = dir + "/PlayDownList.dat";
            SoftConfig.downPath = dir + "/downFile";
            // Set per test, since SoftConfig's fields are static and outlive each test.
            SoftConfig.downLoadOverTime = 900;
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Dispose();
            }
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// 关于窗口的确定按钮打开主界面
        /// </summary>
        protected static MainForm OpenMain()
        {
            AboutForm about = new AboutForm();
            about.Show();
            Call(about, "btnEnter_Click", null, EventArgs.Empty);
            // Last picks the MainForm just opened, since forms opened earlier in the same test may
            // still be open.
            return Application.OpenForms.OfType<MainForm>().Last();
        }

        /// <summary>
        /// 搜索关键字，选中结果中的书并解析地址
        /// </summary>
        protected static ListView Parse(MainForm main, string keyword, string book)
        {
            Field<TextBox>(main, "txtSearch").Text = keyword;
            Field<Button>(main, "btnSearch").PerformClick();
            ListBox result = Field<ListBox>(main, "lstResult");
            // FindStringExact gives -1 for a title not listed, which leaves nothing selected.
            result.SelectedIndex = result.FindStringExact(book);
            Field<Button>(main, "btnShowList").PerformClick();
            return Field<ListView>(main, "lvFileList");
        }

        /// <summary>
        /// 处理消息（含程序的时钟）直到条件成立，最多30秒
        /// </summary>
        protected static void Pump(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Each pass handles pending messages, so the form's timers run; after 30 seconds it
            // returns anyway and the caller's assertion reports the outcome.
            while (!done() && clock.Elapsed.TotalSeconds < 30)
            {
                Application.DoEvents();
            }
        }

        protected static string[] Texts(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        protected static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        protected static object Call(object o, string name, params object[] args)
        {
            // A Type argument calls a static method with a null target; GetMethod looks up by name
            // only, so an overloaded name throws AmbiguousMatchException.
            Type type = o as Type ?? o.GetType();
            return type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).Invoke(o is Type ? null : o, args);
        }

        protected static void Click(object form, string item)
        {
            Field<ToolStripItem>(form, item).PerformClick();
        }
    }
}
