// Replacement for the ID3 tag library (namespace ID3, class ID3Info) that the downloader calls:
// only the members it uses, handing the work on to TagLibSharp.
using System.Text;

namespace ID3
{
    /// <summary>
    /// mp3文件的ID3v1及ID3v2标签
    /// </summary>
    public class ID3Info
    {
        private readonly TagLib.File file;

        static ID3Info()
        {
            // ID3v1 没有编码标记，中文标题按 GB2312 保存
            TagLib.Id3v1.Tag.DefaultStringHandler = new Gb2312Handler();
        }

        /// <summary>
        /// 打开mp3文件读取标签
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="load">读取已有标签（总是读取）</param>
        public ID3Info(string path, bool load)
        {
            file = TagLib.File.Create(path);
        }

        public TagLib.Id3v1.Tag ID3v1Info
        {
            get { return (TagLib.Id3v1.Tag)file.GetTag(TagLib.TagTypes.Id3v1, true); }
        }

        public TagLib.Id3v2.Tag ID3v2Info
        {
            get { return (TagLib.Id3v2.Tag)file.GetTag(TagLib.TagTypes.Id3v2, true); }
        }

        /// <summary>
        /// 写入标签
        /// </summary>
        public void Save()
        {
            file.Save();
            file.Dispose();
        }

        private class Gb2312Handler : TagLib.Id3v1.StringHandler
        {
            public override string Parse(TagLib.ByteVector data)
            {
                return Encoding.GetEncoding("GB2312").GetString(data.Data).TrimEnd('\0', ' ');
            }

            public override TagLib.ByteVector Render(string text)
            {
                return new TagLib.ByteVector(Encoding.GetEncoding("GB2312").GetBytes(text));
            }
        }
    }
}
