/*
 * Reads and edits INI files as lists of lines. WriteIniKeyValue loads every line, or only the
 * section header when the file is missing. It then replaces the key in that section, inserts it
 * before the next header found by FindSectionEnd, or appends a new section, and rewrites the whole
 * file as UTF-8. ReadIniSection returns one section's pairs as a dictionary. Both methods catch
 * every exception and only print it to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace Wpf.Ui.Demo.Simple.Common
{
    public static class CommonFunction
    {
        /// <summary>
        /// 写入ini文件中key的值
        /// 若要写入的Key已经存在，则对key对应的值进行覆盖保存
        /// 若要写入的Key不存在，则在对应的Section中增加key键值对
        /// 若Section不存在，则在文件末尾添加新的Section段落，并写入key-value
        /// </summary>
        /// <param name="filePath">ini文件的路径</param>
        /// <param name="sectionName">要写入的指定Section段名（不含方括号）</param>
        /// <param name="key">要设置的key键名</param>
        /// <param name="value">要设置的key对应的新值</param>
        public static void WriteIniKeyValue(string filePath, string sectionName, string key, string value)
        {
            // Errors are only printed, including the ArgumentException below, a null value
            // reaching Trim, or I/O failures. An exception thrown before the final write leaves
            // the file as it was.
            try
            {
                if (string.IsNullOrWhiteSpace(sectionName) || string.IsNullOrWhiteSpace(key))
                {
                    throw new ArgumentException("Section name and key cannot be empty");
                }

                // 检查文件是否存在，不存在则后续创建
                bool fileExists = File.Exists(filePath);
                List<string> lines = new List<string>();

                if (fileExists)
                {
                    lines.AddRange(File.ReadAllLines(filePath));
                }
                else
                {
                    // Seeding the header lets the loop below find the section at index 0, so a new
                    // file ends up as [S] followed by key=value.
                    lines.Add($"[{sectionName}]");
                }

                bool inTargetSection = false;
                bool keyUpdated = false;
                int sectionStart = -1;

                // 遍历查找目标Section和key
                for (int i = 0; i < lines.Count; i++)
                {
                    string currentLine = lines[i].Trim();

                    // 识别目标Section的开始
                    if (currentLine.Equals($"[{sectionName}]", StringComparison.OrdinalIgnoreCase))
                    {
                        inTargetSection = true;
                        sectionStart = i;
                    }
                    // 识别其他Section的开始，标记退出目标Section
                    else if (inTargetSection && currentLine.StartsWith("[") && currentLine.EndsWith("]"))
                    {
                        inTargetSection = false;
                    }

                    // 在目标Section中查找并更新key
                    if (inTargetSection && currentLine.StartsWith(key + "="))
                    {
                        lines[i] = $"{key.Trim()}={value.Trim()}";
                        keyUpdated = true;
                        break;
                    }
                }

                // 如果key不存在，但Section存在，则在Section中添加key
                if (!keyUpdated && sectionStart != -1)
                {
                    // FindSectionEnd gives the index of the next header, or -1 when the section
                    // runs to the end, in which case the pair is appended. Example: lines [A],
                    // x=1, [B] with section A yield 2, so the pair goes before [B].
                    int insertIndex = FindSectionEnd(lines, sectionStart);
                    // 将key插入到 Section 段的末尾
                    lines.Insert(insertIndex == -1 ? lines.Count : insertIndex, $"{key.Trim()}={value.Trim()}");
                }
                // 如果Section也不存在，则在文件末尾创建新的Section
                else if (!fileExists || !lines.Any(l => l.Equals($"[{sectionName}]", StringComparison.OrdinalIgnoreCase)))
                {
                    // Reached after an update or when no header was found. After an update the Any
                    // check sees the header and adds nothing.
                    lines.Add($"[{sectionName}]");
                    lines.Add($"{key.Trim()}={value.Trim()}");
                }

                // 规范换行符
                NormalizeLineEndings(lines);
                // 写入文件
                File.WriteAllLines(filePath, lines, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error writing INI key: {ex.Message}");
            }
        }

        /// <summary>
        /// 在INI文件中查找指定Section段的末尾位置（即下一个Section段的开始行）
        /// </summary>
        /// <param name="lines">文件行集合</param>
        /// <param name="startIndex">Section段的开始行索引</param>
        /// <returns>Section段末尾的行索引，若为文件末尾返回-1</returns>
        private static int FindSectionEnd(List<string> lines, int startIndex)
        {
            // Lines are tested untrimmed here, so an indented header does not end the section.
            for (int i = startIndex + 1; i < lines.Count; i++)
            {
                if (lines[i].StartsWith("[") && lines[i].EndsWith("]"))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// 规范INI文件的换行符（移除行尾多余的换行符，避免连续空行）
        /// </summary>
        /// <param name="lines">文件行集合</param>
        private static void NormalizeLineEndings(List<string> lines)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                // Only a trailing CR LF pair is removed; a lone newline at the end stays.
                if (lines[i].EndsWith("\r\n"))
                {
                    lines[i] = lines[i].TrimEnd('\r', '\n');
                }
            }
        }


        /// <summary>
        /// 读取ini文件
        /// </summary>
        /// <param name="filePath"></param>
        public static Dictionary<string, string> ReadIniSection(string filePath, string sectionName)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            bool sectionFound = false;
            try
            {
                // 遍历ini文件查找指定段?
                foreach (string line in File.ReadAllLines(filePath))
                {
                    // The header is compared exactly after trimming, so unlike the writer this
                    // match is case-sensitive. If a header appears twice, both blocks are read and
                    // later keys overwrite earlier ones.
                    string trimmedLine = line.Trim();
                    // 检查是否找到以指定段情?
                    if (trimmedLine == $"[{sectionName}]")
                    {
                        sectionFound = true;
                        continue;
                    }
                    // 遇到其他段落则停止读?
                    if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                    {
                        sectionFound = false;
                        continue;
                    }
                    if (sectionFound)
                    {
                        // 只处理包含=的非空行
                        if (trimmedLine.Contains("="))
                        {
                            // 分割键值对
                            string[] parts = trimmedLine.Split(new[] { '=' }, 2);
                            // Splitting into at most two parts keeps further equals signs in the
                            // value: 'a = b=c' gives key a and value b=c.
                            if (parts.Length == 2)
                            {
                                string key = parts[0].Trim();
                                string value = parts[1].Trim();
                                data[key] = value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing or unreadable file is reported on the console and yields an empty
                // dictionary.
                Console.WriteLine("Error reading INI file: " + ex.Message);
            }
            return data;
        }


    }
}
