/*
 * Reads and writes key-value settings in an INI file through the Windows profile-string functions,
 * keeping only the file path as state.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ObviRio.Win
{
    public class INIClass
    {
        public string path;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public INIClass(string INIPath)
        {
            path = INIPath;
        }
        /// <summary>
        /// write the value to inifile
        /// </summary>
        public void WriteValue(string Section, string Key, string Value)
        {
            // Both calls pass the path each time, so no file handle is held between reads and
            // writes.
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// 读取配置文件
        /// </summary>
        public string ReadValue(string Section, string Key)
        {
            //每次从ini中读取多少字节  
            StringBuilder stringBuilder = new StringBuilder(255);
            // A missing key yields the empty default; values longer than the 255-character buffer
            // come back truncated.
            GetPrivateProfileString(Section, Key, "", stringBuilder, 255, path);
            //stringBuilder转string 
            return stringBuilder.ToString();
        }
    }
}
