/*
 * Scrapes an audiobook site: a search keyword is turned into GB2312 percent-encoding and appended
 * to a configured search URL, and each fetched page is read as GB2312 text and mined with regular
 * expressions held in SoftConfig. Search results and episode lists come back as dictionaries from
 * title or episode label to an absolute address, built by prefixing the configured site URL to
 * each captured path. Single lookups return one string instead. Every fetch goes through
 * GetHtmlString, whose empty result stands for failure and makes callers return their default.
 * GetPlayInfo also sets the shared static title, so a caller reads title after that call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;

namespace PlayInternetAudiobook
{
    public class Url2Html
    {
        /// <summary>
        /// 读取查询结果地址和标题返回dictionary
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetSearchResult(string keyword)
        {
            Dictionary<string, string> dictionaryLib = new Dictionary<string, string>();
            // The blank placeholder entry is added first, so early returns still hold one entry.
            // Any exception replaces the whole result with an empty dictionary instead.
            dictionaryLib.Add(" ", " ");
            // Each GB2312 byte becomes "%" plus its hex digits, e.g. "a" (byte 0x61) becomes
            // "%61". An empty keyword yields "" and returns just the placeholder, while a null
            // keyword throws from GetBytes, since this call sits outside the try.
            string cnKeyword = GetCn2Ansi(keyword, "%");
            if (cnKeyword == "") { return dictionaryLib; }
            string searchResult = GetHtmlString(SoftConfig.tswSearchUrl + cnKeyword);
            string tswUrl = SoftConfig.tswUrl;
            if (searchResult == "" || tswUrl == "") { return dictionaryLib; }
            try
            {
                Regex reg = new Regex(SoftConfig.tswSearchRegex, RegexOptions.IgnoreCase);
                MatchCollection mc = reg.Matches(searchResult);
                string key;
                string value;
                foreach (Match m in mc)
                {
                    // Group 2 holds the title and group 1 the path. Text from the first "<font" on
                    // is dropped, so "Name<font ...>" gives "Name". An empty group 2 leaves no
                    // pieces, so indexing [0] throws and the catch clears the whole result.
                    key = m.Groups[2].Value.Split(new string[] { "<font" }, StringSplitOptions.RemoveEmptyEntries)[0];
                    // The path is joined to the site URL with no separator added, so the
                    // configured pattern and site URL have to agree on where the slash goes.
                    value = tswUrl + m.Groups[1].Value;
                    // Of two matches with the same title only the first is kept.
                    if (!dictionaryLib.ContainsKey(key)) { dictionaryLib.Add(key, value); }
                }

            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
                dictionaryLib = new Dictionary<string, string>();
            }

            return dictionaryLib;
        }
        /// <summary>
        /// 读取播放列表
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetPlayList(string url)
        {
            Dictionary<string, string> dictionaryLib = new Dictionary<string, string>();
            dictionaryLib.Add(" ", " ");
            // The url is fetched exactly as given, typically a value taken from the search result
            // dictionary.
            string searchResult = GetHtmlString(url);
            string tswUrl = SoftConfig.tswUrl;
            if (searchResult == "" || tswUrl == "") { return dictionaryLib; }
            try
            {
                Regex reg = new Regex(SoftConfig.tswPlayListRegex, RegexOptions.IgnoreCase);
                MatchCollection mc = reg.Matches(searchResult);
                string key;
                string value;
                foreach (Match m in mc)
                {
                    // Keys take the form "第" + number + "集"; a repeated episode number keeps its
                    // first address.
                    key = "第" + m.Groups[2].Value + "集";
                    // Group 1 is the episode page path, made absolute with the site URL prefix
                    // like the search entries.
                    value = tswUrl + m.Groups[1].Value;
                    if (!dictionaryLib.ContainsKey(key)) { dictionaryLib.Add(key, value); }
                }

            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
                dictionaryLib = new Dictionary<string, string>();
            }

            return dictionaryLib;
        }
        /// <summary>
        /// 从播放页取播放地址
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetPlayInfo(string url)
        {
            string r = "";
            string searchResult = GetHtmlString(url);
            // This early return leaves title unchanged, so it still holds whatever an earlier call
            // stored.
            if (searchResult == "") { return r; }
            try
            {
                Regex reg = new Regex(SoftConfig.tswPlayMp3Regex, RegexOptions.IgnoreCase);
                MatchCollection mc = reg.Matches(searchResult);
                // When the pattern finds nothing, mc[0] throws and the catch returns "" with title
                // cleared. The captured address is returned without the site URL prefix, unlike
                // the list entries.
                r = mc[0].Groups[1].Value;
                // The title comes from the page text already fetched, so no second request is
                // made. GetTitle gives "" when its own pattern fails.
                title = GetTitle(searchResult);

            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
                r = "";
                title = "";
            }

            return r;
        }
        /// <summary>
        /// 读取下载列表
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetDownList(string url)
        {
            Dictionary<string, string> dictionaryLib = new Dictionary<string, string>();
            dictionaryLib.Add(" ", " ");
            string searchResult = GetHtmlString(url);
            string tswUrl = SoftConfig.tswUrl;
            if (searchResult == "" || tswUrl == "") { return dictionaryLib; }
            try
            {
                Regex reg = new Regex(SoftConfig.tswDownListRegex, RegexOptions.IgnoreCase);
                MatchCollection mc = reg.Matches(searchResult);
                string key;
                string value;
                foreach (Match m in mc)
                {
                    // This follows the same key rule as GetPlayList, so both lists share their keys.
                    key = "第" + m.Groups[2].Value + "集";
                    value = tswUrl + m.Groups[1].Value;
                    if (!dictionaryLib.ContainsKey(key)) { dictionaryLib.Add(key, value); }
                }

            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
                dictionaryLib = new Dictionary<string, string>();
            }

            return dictionaryLib;
        }
        /// <summary>
        /// 从下载页取播放地址
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetDownInfo(string url)
        {
            string r = "";
            string searchResult = GetHtmlString(url);
            if (searchResult == "") { return r; }
            try
            {
                Regex reg = new Regex(SoftConfig.tswDownMp3Regex, RegexOptions.IgnoreCase);
                MatchCollection mc = reg.Matches(searchResult);
                // This follows the same first-match rule as GetPlayInfo but leaves title alone.
                r = mc[0].Groups[1].Value;
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
                r = "";
            }

            return r;
        }
        /// <summary>
        /// 读取下载那文件名
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetDownFileName(string url)
        {
            // The fallback name is the local time as 14 digits, year through second, followed by
            // ".mp3".
            string r = DateTime.Now.ToString("yyyyMMddHHmmss") + ".mp3";
            try
            {
                Regex reg = new Regex(SoftConfig.tswDownFileNameRegex, RegexOptions.IgnoreCase);
                // The pattern runs on the url string itself, so no request is made here.
                MatchCollection mc = reg.Matches(url);
                // Group 0 is the whole match, and its last "/"-separated piece becomes the name,
                // e.g. a match "x/y/ep1.mp3" yields "ep1.mp3". Empty pieces are dropped, so a
                // trailing slash gives the segment before it.
                string fullfilename = mc[0].Groups[0].Value;
                string[] pathList = fullfilename.Split(new string[] { @"/" }, StringSplitOptions.RemoveEmptyEntries);
                r = pathList[pathList.Length - 1];

            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
                r = DateTime.Now.ToString("yyyyMMddHHmmss") + ".mp3";
            }

            return r;
        }
        /// <summary>
        /// 读取HTML源码
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static String GetHtmlString(string url)
        {
            WebResponse response = null;
            StreamReader objSr = null;
            string sTotHtml = "";
            try
            {
                // The handler is chosen by the URL scheme, and a malformed URL throws here and
                // ends in "".
                WebRequest request = WebRequest.Create(url);
                response = request.GetResponse();
                // The body is decoded as GB2312 whatever charset the response declares.
                objSr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("GB2312"));
                sTotHtml = objSr.ReadToEnd();
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
                // Any failure, whether network, stream or decoding, collapses to "", which every
                // caller treats as having no page.
                sTotHtml = "";
            }
            finally
            {
                // The reader is closed before the response, and each is null-checked because an
                // earlier throw may have stopped it from being created.
                if (objSr != null) { objSr.Close(); }
                if (response != null) { response.Close(); }
            }
            return sTotHtml;
        }
        /// <summary>
        /// 提取页面title
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static string GetTitle(string str)
        {
            string r = "";
            try
            {
                Regex reg = new Regex(SoftConfig.tswTitleRegex, RegexOptions.IgnoreCase);
                MatchCollection mc = reg.Matches(str);
                // Only group 1 of the first match is used. With no match, mc[0] throws and the
                // result is "".
                r = mc[0].Groups[1].Value;

            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
                r = "";
            }

            return r;
        }
        /// <summary>
        /// 汉字转URL编码
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="split"></param>
        /// <returns></returns>
        private static string GetCn2Ansi(string cn, string split)
        {
            string result = "";
            // Each byte is encoded separately, so a Chinese character, two bytes in GB2312, yields
            // two "%" pieces.
            byte[] cnByte = System.Text.Encoding.GetEncoding("GB2312").GetBytes(cn);
            foreach (byte b in cnByte)
            {
                result += split + b.ToString("X");
            }
            return result;
        }

        /// <summary>
        /// Only GetPlayInfo writes this, storing the last parsed page title or "" after a failed
        /// parse. Being static, it is shared by every caller.
        /// </summary>
        public static string title = "";
    }
}
