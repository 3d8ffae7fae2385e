/*
 * Entry point: fills SoftConfig's public static fields from SoftConfig.configFile by reflection,
 * then runs the Windows Forms message loop with AboutForm as its main form.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace PlayInternetAudiobook
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点
        /// </summary>
        [STAThread]
        static void Main()
        {
            //读取配置文件：每行 名称=值，设置 SoftConfig 中同名的公共静态字段
            if (File.Exists(SoftConfig.configFile))
            {
                foreach (string line in File.ReadAllLines(SoftConfig.configFile))
                {
                    // Only the first '=' splits the line, so a value may itself contain '='; a
                    // line without '=' is skipped.
                    int eq = line.IndexOf('=');
                    if (eq < 0)
                    {
                        continue;
                    }
                    // The name is trimmed and matched case-sensitively; a name with no matching
                    // field is ignored.
                    FieldInfo field = typeof(SoftConfig).GetField(line.Substring(0, eq).Trim(), BindingFlags.Public | BindingFlags.Static);
                    if (field != null)
                    {
                        // A value that cannot convert to the field's type, such as "abc" for an
                        // int field, throws here and ends Main before any form opens.
                        field.SetValue(null, Convert.ChangeType(line.Substring(eq + 1).Trim(), field.FieldType));
                    }
                }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Run returns when AboutForm closes.
            Application.Run(new AboutForm());
        }
    }
}
