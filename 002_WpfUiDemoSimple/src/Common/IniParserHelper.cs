/*
 * Keeps an INI file's sections and key=value pairs in memory as nested dictionaries, loaded once
 * by the constructor through ParseIniFile. Reads come from that in-memory copy and fall back to
 * the caller's default. Every write updates the copy and then rewrites the whole file through
 * Save. The int and bool helpers go through ReadString and WriteString, so all access to the
 * shared data is serialized on one lock.
 */
using System.IO;
using System.Text;

namespace Wpf.Ui.Demo.Simple.Common
{
    /// <summary>
    /// INI 配置文件读写：[section] 下的 key=value，读不到时返回默认值，写入后立即保存文件。
    /// </summary>
    public class IniParserHelper
    {
        private readonly object mLock = new object();
        private readonly string mFilePath;
        /// <summary>
        /// Maps section name to (key to value). Both levels use the default case-sensitive
        /// comparer, so "Main" and "main" are different sections.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> mData;

        public IniParserHelper(string filePath)
        {
            mFilePath = filePath;
            // A file that does not exist yet gives an empty store, and the first write creates the
            // file.
            mData = File.Exists(filePath) ? ParseIniFile(filePath) : new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// Lines are trimmed first, and blank lines and lines starting with ';' or '#' are skipped.
        /// A repeated section header reopens the same dictionary, so its keys merge, and a repeated
        /// key keeps its last value.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> ParseIniFile(string filePath)
        {
            var data = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> section = null;
            foreach (string rawLine in File.ReadAllLines(filePath, Encoding.UTF8))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!data.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>();
                        data[name] = section;
                    }
                    continue;
                }
                // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c". Lines before
                // any section header, lines without '=', and lines starting with '=' (an empty
                // key) are dropped.
                int index = line.IndexOf('=');
                if (section != null && index > 0)
                {
                    section[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }
            return data;
        }

        public string ReadString(string section, string key, string defaultValue = "")
        {
            lock (mLock)
            {
                if (mData.TryGetValue(section, out var keys) && keys.TryGetValue(key, out string value))
                {
                    return value;
                }
                return defaultValue;
            }
        }

        public bool WriteString(string section, string key, string value)
        {
            lock (mLock)
            {
                if (!mData.TryGetValue(section, out var keys))
                {
                    keys = new Dictionary<string, string>();
                    mData[section] = keys;
                }
                // A null value is stored as "", so ReadString then returns "" rather than the
                // default.
                keys[key] = value ?? "";
                return Save();
            }
        }

        public int ReadInt(string section, string key, int defaultValue = 0)
        {
            // An absent key, or text int.TryParse rejects such as "12a", gives defaultValue.
            return int.TryParse(ReadString(section, key, ""), out int value) ? value : defaultValue;
        }

        public bool WriteInt(string section, string key, int value)
        {
            return WriteString(section, key, value.ToString());
        }

        public bool ReadBool(string section, string key, bool defaultValue = false)
        {
            // bool.TryParse accepts "true"/"false" in any case, which matches the "True"/"False"
            // that WriteBool writes.
            return bool.TryParse(ReadString(section, key, ""), out bool value) ? value : defaultValue;
        }

        public bool WriteBool(string section, string key, bool value)
        {
            return WriteString(section, key, value.ToString());
        }

        /// <summary>
        /// Rebuilds the whole file from memory, creating its folder first, so comments from the
        /// original file are not kept. Any exception returns false, while the in-memory change
        /// stays.
        /// </summary>
        private bool Save()
        {
            try
            {
                string dir = Path.GetDirectoryName(mFilePath);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                var text = new StringBuilder();
                foreach (var section in mData)
                {
                    text.Append('[').Append(section.Key).Append("]\r\n");
                    foreach (var pair in section.Value)
                    {
                        text.Append(pair.Key).Append('=').Append(pair.Value).Append("\r\n");
                    }
                    text.Append("\r\n");
                }
                File.WriteAllText(mFilePath, text.ToString(), Encoding.UTF8);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
