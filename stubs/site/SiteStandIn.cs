// Stand-in for the audiobook site that SoftConfig names (tswUrl, tswSearchUrl): a small HTTP server
// on 127.0.0.1 that serves the catalogue in catalogue.txt as GB2312 pages that SoftConfig's regexes
// read (search results, a book's play and download links, play and download pages) and MP3
// episodes of silent MPEG audio frames that it makes. A book's page repeats its latest episode's play
// and download links at its foot, so that episode number is listed twice.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PlayInternetAudiobook
{
    /// <summary>
    /// 有声书站的替身
    /// </summary>
    public class SiteStandIn
    {
        private static readonly Encoding gb2312 = Encoding.GetEncoding("GB2312");
        private readonly List<string> titles = new List<string>();
        private readonly List<int> episodes = new List<int>();
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// 读取目录文件：每行 书名|集数，#开头为注释
        /// </summary>
        public SiteStandIn(string catalogueFile)
        {
            foreach (string line in File.ReadAllLines(catalogueFile, Encoding.UTF8))
            {
                string[] parts = line.Split('|');
                if (line.StartsWith("#") || parts.Length != 2)
                {
                    continue;
                }
                titles.Add(parts[0].Trim());
                episodes.Add(int.Parse(parts[1]));
            }
        }

        /// <summary>
        /// 在 127.0.0.1 的指定端口开始服务
        /// </summary>
        public void Start(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string site = "http://" + context.Request.Url.Authority;
            StringBuilder html = new StringBuilder();
            Match m;
            if (path == "/Ys_so.asp")
            {
                string query = context.Request.Url.Query;
                int at = query.IndexOf("keyword=");
                byte[] raw = Encoding.ASCII.GetBytes(at < 0 ? "" : query.Substring(at + 8));
                string keyword = gb2312.GetString(WebUtility.UrlDecodeToBytes(raw, 0, raw.Length));
                for (int i = 0; i < titles.Count; i++)
                {
                    if (titles[i].Contains(keyword))
                    {
                        html.AppendFormat("<li><a href='/Yshtml/ys{0}.html' target='_blank'>{1}</a></li>\n", i + 1, titles[i]);
                    }
                }
            }
            else if ((m = Regex.Match(path, @"^/Yshtml/ys(\d+)\.html$")).Success && Book(m) >= 0)
            {
                int book = Book(m);
                html.AppendFormat("<title>{0}</title>\n", titles[book]);
                for (int n = 1; n <= episodes[book]; n++)
                {
                    html.AppendFormat("<li><a href='/play/{0}_{1}.html' target='_blank'>[第{1}集]</a></li>\n", book + 1, n);
                }
                for (int n = 1; n <= episodes[book]; n++)
                {
                    html.AppendFormat("<li><a href='/down/{0}_{1}.html' target='_blank'>下载{1}集</a></li>\n", book + 1, n);
                }
                html.AppendFormat("<p>最新：<a href='/play/{0}_{1}.html' target='_blank'>[第{1}集]</a></p>\n", book + 1, episodes[book]);
                html.AppendFormat("<p><a href='/down/{0}_{1}.html' target='_blank'>下载{1}集</a></p>\n", book + 1, episodes[book]);
            }
            else if ((m = Regex.Match(path, @"^/(play|down|mp3)/(\d+)_(\d+)\.(html|mp3)$")).Success && Episode(m) > 0)
            {
                string mp3 = site + "/mp3/" + m.Groups[2].Value + "_" + m.Groups[3].Value + ".mp3?from=" + m.Groups[1].Value;
                if (m.Groups[1].Value == "play")
                {
                    html.AppendFormat("<title>{0} 第{1}集</title>\n", titles[Book(m)], m.Groups[3].Value);
                    html.AppendFormat("<embed src=\"{0}\" autostart=\"true\">\n", mp3);
                }
                else if (m.Groups[1].Value == "down")
                {
                    html.AppendFormat("<a href=\"{0}\" target=\"_blank\">下载</a>\n", mp3);
                }
                else
                {
                    Send(context, "audio/mpeg", SilentMp3(1 + Episode(m)));
                    return;
                }
            }
            else
            {
                context.Response.StatusCode = 404;
                html.Append("<title>404</title>");
            }
            Send(context, "text/html; charset=gb2312", gb2312.GetBytes("<html>\n" + html + "</html>\n"));
        }

        /// <summary>
        /// 地址中的书号（从1起）对应的书，没有时为-1
        /// </summary>
        private int Book(Match m)
        {
            int book = int.Parse(m.Groups[m.Groups.Count > 2 ? 2 : 1].Value) - 1;
            return book < titles.Count ? book : -1;
        }

        /// <summary>
        /// 地址中的集号，书或集不存在时为0
        /// </summary>
        private int Episode(Match m)
        {
            int book = Book(m);
            int n = int.Parse(m.Groups[3].Value);
            return book >= 0 && n >= 1 && n <= episodes[book] ? n : 0;
        }

        private static void Send(HttpListenerContext context, string type, byte[] body)
        {
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// 指定秒数的静音MP3：MPEG-1 Layer III，32 kbps，32 kHz，单声道，每帧144字节、1152个采样
        /// </summary>
        private static byte[] SilentMp3(int seconds)
        {
            int frames = (seconds * 32000 + 1151) / 1152;
            byte[] data = new byte[frames * 144];
            for (int i = 0; i < frames; i++)
            {
                data[i * 144] = 0xFF;
                data[i * 144 + 1] = 0xFB;
                data[i * 144 + 2] = 0x18;
                data[i * 144 + 3] = 0xC0;
            }
            return data;
        }

        static void Main(string[] args)
        {
            string catalogue = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.txt");
            SiteStandIn site = new SiteStandIn(catalogue);
            site.Start(int.Parse(args[0]));
            Console.WriteLine("有声书站替身: http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
