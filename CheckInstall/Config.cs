/*
 * Reads and writes files under the install's EXES folder: an INI file read through the Win32
 * GetPrivateProfileString call, and ObjLoad.dat, Shift-JIS text holding Base64 of AES-CBC
 * ciphertext. The plaintext is CRLF-separated records of five '|' fields. EnCrypt and DeCrypt both
 * take their key and IV from InitRijndaelInfo, so a file written by SaveObjLoadRecords can be read
 * back by LoadObjLoadRecords and LoadAsObjLoadVer. The version loaders report failure by returning
 * false instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace CheckInstall
{
    public static class Config
    {
        /// <summary>
        /// Turned into bytes with Shift-JIS; AES needs a 16-byte IV to match the 128-bit block.
        /// </summary>
        private const string AesIV = @"YOUR_AES_IV_HERE";
        /// <summary>
        /// Turned into bytes with Shift-JIS; the byte count must be 16, 24 or 32 for AES to accept
        /// it.
        /// </summary>
        private const string AesKey = @"YOUR_AES_KEY_HERE_24CHAR";
        private static readonly Encoding enc_shift_jis = Encoding.GetEncoding("shift_jis");

        /// <summary>
        /// Win32 call that copies one INI value into the buffer, or the default when the key is
        /// absent.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileString")]
        public static extern uint GetPrivateProfileString(
			  string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

        // LoadIniString
        // INIファイルからKeyを指定して、Valueを読み込む
        private static bool LoadIniString(out string val, string sec, string key, string filePath)
        {
            // Set first because an out parameter must be assigned on every return path.
            val = string.Empty;
            if (false == File.Exists(filePath))
            {
                return false;
            }
            try
            {
                // Values longer than the 1024-character buffer come back cut short by the API.
                var tmp = new StringBuilder(1024);
                GetPrivateProfileString(sec, key, string.Empty, tmp, Convert.ToUInt32(tmp.Capacity), filePath);
                val = tmp.ToString();

                // A key with an empty value counts as failure, the same as a missing key, since
                // the default is empty.
                return string.IsNullOrEmpty(val) == false;
            }
            catch
            {
                return false;
            }
        }

        private static string GetAsCmnInfoPath(string asInstallDir)
        {
            // For example "C:\App" gives "C:\App\EXES\CmnInfo.ini".
            return Path.Combine(asInstallDir, @"EXES", @"CmnInfo.ini");
        }

        public static bool LoadAsCmnInfoVer(out string ver, string asInstallDir)
        {
            var filePath = GetAsCmnInfoPath(asInstallDir);
            return LoadIniString(out ver, @"SystemInfo", "PRODUCT_VER", filePath);
        }

        private static string GetAsObjLoadPath(string asInstallDir)
        {
            return Path.Combine(asInstallDir, @"EXES", @"ObjLoad.dat");
        }

        public static bool LoadAsObjLoadVer(out string ver, string asInstallDir)
        {
            var filePath = GetAsObjLoadPath(asInstallDir);
            // The version comes from the encrypted data file, not from the INI file.
            return LoadInstalledData(out ver, filePath);
        }

        /// <summary>
        /// The data file's records, each split into its five '|' fields; none when the file is
        /// missing or unreadable.
        /// </summary>
        public static string[][] LoadObjLoadRecords(string asInstallDir)
        {
            var filePath = GetAsObjLoadPath(asInstallDir);
            if (false == File.Exists(filePath))
            {
                // A missing file yields zero records.
                return new string[0][];
            }
            var deText = DeCrypt(File.ReadAllText(filePath, enc_shift_jis));
            // Lines without exactly five fields are dropped, including the empty text after the
            // last CRLF: "1|x|a|b|c\r\n" splits into "1|x|a|b|c" and "", and only the first is
            // kept.
            return deText.Split(new string[] { "\r\n" }, StringSplitOptions.None).Select(line => line.Split('|')).Where(fields => fields.Length == 5).ToArray();
        }

        /// <summary>
        /// Writes the records, one CRLF-ended line each, encrypted as LoadObjLoadRecords reads them.
        /// </summary>
        public static void SaveObjLoadRecords(string asInstallDir, string[][] records)
        {
            var filePath = GetAsObjLoadPath(asInstallDir);
            // Creates the EXES folder if it does not exist, so the write can succeed on a fresh
            // install folder.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            // Each record is joined with '|' and ended with CRLF, the same separators
            // LoadObjLoadRecords splits on.
            var plainText = string.Concat(records.Select(fields => string.Join("|", fields) + "\r\n"));
            File.WriteAllText(filePath, EnCrypt(plainText), enc_shift_jis);
        }

        private static bool LoadInstalledData(out string ver, string configPath)
        {
            ver = string.Empty;
            if (false == File.Exists(configPath))
            {
                return false;
            }

            try
            {
                var enText = File.ReadAllText(configPath, enc_shift_jis);
                if (string.IsNullOrEmpty(enText))
                {
                    // An empty file is treated as having no version.
                    return false;
                }
                // A file that fails to decrypt gives an empty string, which holds no record, so
                // ver ends up null and false is returned.
                var deText = DeCrypt(enText);
                ver = StringToAsProgramVer(deText);

                return string.IsNullOrEmpty(ver) == false;
            }
            catch
            {
                return false;
            }
        }

        private static string StringToAsProgramVer(string allText)
        {
            var allLines = allText.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            if (allLines.Length == 0)
            {
                return null;
            }

            foreach (var line in allLines)
            {
                var lineSplit = line.Split('|');
                if (lineSplit.Length != 5)
                {
                    continue;
                }
                int intFlag;
                if (false == int.TryParse(lineSplit[0], out intFlag))
                {
                    continue;
                }
                // The first record whose first field is 1 or 3 wins and its second field is the
                // version: with "2|4.0|a|b|c" then "3|5.1|a|b|c", the result is "5.1".
                if ((intFlag == 1) || (intFlag == 3))
                {
                    return lineSplit[1];
                }
            }
            return null;
        }

        /// <summary>
        /// Rijndael暗号化のキー設定
        /// </summary>
        /// <param name="aes">Rijndael情報</param>
        /// <returns>構成結果</returns>
        private static bool InitRijndaelInfo(ref RijndaelManaged aes)
        {
            try
            {
                // A 128-bit block with CBC and PKCS7 padding; both sides of the cipher must use
                // the same settings.
                aes.BlockSize = 128;
                aes.KeySize = 128;
                aes.Padding = PaddingMode.PKCS7;
                aes.Mode = CipherMode.CBC;
                // Assigning Key resets the key size to the key's byte length, so the earlier 128
                // only holds for a 16-byte key.
                aes.Key = enc_shift_jis.GetBytes(AesKey);
                aes.IV = enc_shift_jis.GetBytes(AesIV);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 文字列を暗号化(DeCryptの対)
        /// </summary>
        public static string EnCrypt(string plainText)
        {
            var aes = new RijndaelManaged();
            InitRijndaelInfo(ref aes);
            var src = enc_shift_jis.GetBytes(plainText);
            // Base64 keeps the ciphertext as plain text so it can be written as a text file.
            return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(src, 0, src.Length));
        }

        /// <summary>
        /// ファイルを復号
        /// </summary>
        /// <param name="cryptText">復号する文字列</param>
        /// <returns>復号後の文字列(失敗時string.Empty)</returns>
        public static string DeCrypt(string cryptText)
        {
            try
            {
                var aes = new RijndaelManaged();
                InitRijndaelInfo(ref aes);
                // Text that is not valid Base64 throws here and ends in the catch below.
                byte[] src = Convert.FromBase64String(cryptText);

                // 復号化
                ICryptoTransform decryptor = aes.CreateDecryptor();
                using (var ms = new MemoryStream(src))
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                {
                    // Sized to the ciphertext length, which is never shorter than the plaintext,
                    // because padding only adds bytes.
                    byte[] outStr = new byte[src.Length];
                    cs.Read(outStr, 0, outStr.Length);
                    return enc_shift_jis.GetString(outStr);

                }
            }
            catch
            {
                // Any failure, such as bad Base64, the wrong key or bad padding, gives an empty
                // string.
                return string.Empty;
            }
        }

    }
}
