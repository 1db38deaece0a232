/*
 * Reads and writes an INI file, and every call reads the whole file again as Shift_JIS lines, so
 * only the path is kept between calls. A lookup finds the header line with FindSection, then
 * FindKey scans the following lines up to the next header. The getters build on each other:
 * string, then int, then comma token, then token as int. SetIniString edits the lines in memory by
 * replacing a line, inserting one, or appending a new section, then rewrites the whole file with
 * CRLF endings. A missing file reads as empty, so getters report not found and the first write
 * creates the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WebBkAccess
{
    /// <summary>
    /// Windows形式のINIファイル（Shift_JIS）を読み書きする。
    /// セクション名・キー名は大文字小文字を区別せず、値の前後の空白と囲みの " は取り除く。
    /// トークンは値をカンマで区切った一つの項目。
    /// </summary>
    internal class IniFile
    {
        /// <summary>
        /// One encoding is used for both reading and writing, so an edited file keeps the byte
        /// encoding it was read with.
        /// </summary>
        private static readonly Encoding encoding = Encoding.GetEncoding("Shift_JIS");

        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        public bool IsExistSection(string section)
        {
            // FindSection returns -1 both when the file is missing and when no header matches.
            return FindSection(ReadLines(), section) >= 0;
        }

        /// <summary>
        /// 値を取得する。セクションまたはキーがない場合は空文字を返す。
        /// </summary>
        public bool GetIniString(string section, string key, out string value)
        {
            string[] lines = ReadLines();
            // FindKey returns -1 for a section index of -1, so this one check covers both a
            // missing section and a missing key.
            int index = FindKey(lines, FindSection(lines, section), key);
            // For the line `Name = " abc "`, ValueOf gives ` " abc "` and Unquote gives ` abc `:
            // the outer spaces are trimmed, but the spaces inside the quotes are kept.
            value = index < 0 ? "" : Unquote(ValueOf(lines[index]));
            return index >= 0;
        }

        /// <summary>
        /// 値を整数で取得する。ない場合、数値でない場合は 0。
        /// </summary>
        public bool GetIniInt(string section, string key, out int value)
        {
            string text;
            value = 0;
            // value is set to 0 first because the short-circuit skips TryParse when the key is
            // missing; "12" gives 12, while "1.5" returns false with 0.
            return GetIniString(section, key, out text) && int.TryParse(text, out value);
        }

        /// <summary>
        /// 値の <paramref name="index"/> 番目（0から）のトークンを取得する。取得できない場合は value を変更しない。
        /// </summary>
        public bool GetIniTargetTokenString(string section, string key, int index, ref string value)
        {
            string text;
            if (!GetIniString(section, key, out text))
            {
                return false;
            }
            // Quotes do not protect commas here: `"a,b",c` splits into `"a`, `b"` and `c`.
            string[] tokens = text.Split(',');
            // "x,y" has two tokens, so index 2 or a negative index returns false and leaves value
            // as it was.
            if (index < 0 || tokens.Length <= index)
            {
                return false;
            }
            // Each token is trimmed and unquoted on its own, so ` "b" ` becomes b.
            value = Unquote(tokens[index]);
            return true;
        }

        public bool GetIniTargetTokenInt(string section, string key, int index, ref int value)
        {
            string token = null;
            int number;
            // token is read only after a successful lookup; on failure value keeps its old
            // content, unlike GetIniInt, which resets it to 0.
            if (!GetIniTargetTokenString(section, key, index, ref token) || !int.TryParse(token, out number))
            {
                return false;
            }
            value = number;
            return true;
        }

        /// <summary>
        /// 値を書き込む。セクションやキーがなければ作成する。
        /// </summary>
        public bool SetIniString(string section, string key, string value)
        {
            List<string> lines = new List<string>(ReadLines());
            // The helpers take arrays, so the list is copied for each search; the indexes they
            // return stay valid for the list because nothing is inserted in between.
            int sectionIndex = FindSection(lines.ToArray(), section);
            if (sectionIndex < 0)
            {
                // A blank line separates the new section from the previous content, unless the
                // file is empty or already ends with a blank line.
                if (0 < lines.Count && lines[lines.Count - 1].Trim().Length != 0)
                {
                    lines.Add("");
                }
                // key and value are written as given, without quotes, so leading or trailing
                // spaces in value are lost when it is read back.
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                int keyIndex = FindKey(lines.ToArray(), sectionIndex, key);
                if (keyIndex >= 0)
                {
                    // The whole line is replaced, so the old spacing, quotes and key casing on
                    // that line are not kept.
                    lines[keyIndex] = key + "=" + value;
                }
                else
                {
                    // セクションの最後の項目の後ろに追加する
                    int last = sectionIndex;
                    // last tracks the last non-blank line before the next header, so blank
                    // separator lines stay below the new entry; with [A] at 0, a=1 at 1, a blank
                    // line at 2 and [B] at 3, the new key goes to index 2.
                    for (int i = sectionIndex + 1; i < lines.Count && !IsSectionLine(lines[i]); i++)
                    {
                        if (lines[i].Trim().Length != 0)
                        {
                            last = i;
                        }
                    }
                    lines.Insert(last + 1, key + "=" + value);
                }
            }
            try
            {
                // The file is always rewritten in full with a trailing CRLF; only I/O and access
                // errors become false, and any other exception reaches the caller.
                File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n", encoding);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private string[] ReadLines()
        {
            if (!File.Exists(path))
            {
                return new string[0];
            }
            return File.ReadAllLines(path, encoding);
        }

        private static bool IsSectionLine(string line)
        {
            string trimmed = line.Trim();
            // The ']' must come after the leading '['; text after ']' is ignored, and "[]" counts
            // as a header with an empty name.
            return trimmed.StartsWith("[") && trimmed.IndexOf(']') > 0;
        }

        private static int FindSection(string[] lines, string section)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                if (IsSectionLine(lines[i]))
                {
                    string trimmed = lines[i].Trim();
                    // The name between '[' and the first ']' is trimmed, so "[ Main ]" matches
                    // "main"; when a section appears twice, the first one wins.
                    string name = trimmed.Substring(1, trimmed.IndexOf(']') - 1).Trim();
                    if (string.Equals(name, section, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        private static int FindKey(string[] lines, int sectionIndex, string key)
        {
            if (sectionIndex < 0)
            {
                return -1;
            }
            for (int i = sectionIndex + 1; i < lines.Length && !IsSectionLine(lines[i]); i++)
            {
                string line = lines[i].TrimStart();
                int equal = line.IndexOf('=');
                // Lines starting with ';' after leading whitespace are skipped, and so are lines
                // without '='.
                if (line.StartsWith(";") || equal < 0)
                {
                    continue;
                }
                if (string.Equals(line.Substring(0, equal).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private static string ValueOf(string line)
        {
            // Only the first '=' separates the key, so a value may itself contain '='.
            return line.Substring(line.IndexOf('=') + 1);
        }

        private static string Unquote(string text)
        {
            string trimmed = text.Trim();
            // A lone `"` stays as it is, and only one pair is removed: `""x""` gives `"x"`.
            if (2 <= trimmed.Length && trimmed[0] == '"' && trimmed[trimmed.Length - 1] == '"')
            {
                return trimmed.Substring(1, trimmed.Length - 2);
            }
            return trimmed;
        }
    }
}
