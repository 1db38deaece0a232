/*
 * Gathers static helpers for a desktop tool that works on CGBK plan data. It finds the data and
 * settings folders, builds work paths around the executable, packs and unpacks archives through
 * 7-zip32.dll, and reads the property and plan lists from an Access database. Most paths are built
 * from the parent of the executable's folder, so CGBK, WORK and WORK_WEBBK sit beside that folder.
 * The CGBK data folder comes from the ini files under CGBK\Sys: server mode picks the last used
 * server's entry in the server list, and local mode uses the path list file. The result is cached
 * once per process. The selection and export modes come from the command line through Program, and
 * they change which data path, plan path and floor-text rules apply.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Data.OleDb;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using System.Xml.Linq;

namespace WebBkAccess
{
	class Common
	{
        #region 7-zip32.dll制御用

        /// <summary>
        /// The log file name is the assembly name plus ".log" with no folder, so it resolves
        /// against the process's current working directory rather than against the executable's
        /// folder.
        /// </summary>
        private static string GetLogFilePath()
        {
            return GetAssemblyName() + ".log";
        }

        public static Logger GetLogger()
        {
            // Callers fetch the logger again at each use instead of holding a reference, and the
            // path passed is always the one from GetLogFilePath.
            return Logger.GetInstance(GetLogFilePath(), false);
        }

        public static void DeleteLogFile()
        {
            // Any exception from the existence check or the delete is caught and discarded, so a
            // log file that cannot be removed is simply left in place and nothing is reported.
            try
            {
                if (File.Exists(GetLogFilePath()))
                {
                    File.Delete(GetLogFilePath());
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// アセンブリ名（拡張子なし）を返します。
        /// </summary>
        /// <returns></returns>
        public static string GetAssemblyName()
        {
            // Location is the full path of the running assembly file, so for
            // "C:\App\EXES\WebBkAccess.exe" this returns "WebBkAccess".
            return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// 実行中のアセンブリの親ディレクトリを返します。
        /// </summary>
        /// <returns></returns>
        public static string GetAppPath(bool need_delimiter = false)
        {
            // With need_delimiter true a backslash is appended. Many helpers below pass true and
            // then give the result to Path.GetDirectoryName, which drops that trailing separator
            // again and yields the executable folder itself.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + (need_delimiter ? @"\" : "");
        }

        /// <summary>
        /// 実行中のアセンブリの実行パスから見たルートファルダを返します。
        /// </summary>
        /// <returns></returns>
        public static string GetRootPath(bool need_delimiter = false)
        {
            // Directory.GetParent returns a DirectoryInfo whose string form is the full parent
            // path, so for an executable folder "C:\App\EXES" this gives "C:\App". The other
            // root-relative helpers reach the same folder by a different route.
            return Directory.GetParent(GetAppPath()) + (need_delimiter ? @"\" : "");
        }

        /// <summary>
        /// CGBK物件管理システムがサーバーモードかどうかを返します
        /// </summary>
        /// <returns>
        /// ture ： CGBK物件管理システムがサーバーモード
        /// false： CGBK物件管理システムがサーバーモードではない
        /// </returns>
        public static bool IsCGBKServerMode()
        {
            // Selection mode and export mode both bypass the CGBK configuration entirely, so they
            // never count as server mode, whatever the ini file says.
            if (IsBukkenSentakuMode() || IsExportPlanMode())
            {
                return false;
            }

            // ＣＧＢＫシステムパスより、物件管理データベース設定ファイルのパスを取得する
            string cpubk_config_path = GetCGBKSysPath(true) + @"C01_CPUBKConfig.ini";

            IniFile cpubk_config = new IniFile(cpubk_config_path);

            string server_mode;
            cpubk_config.GetIniString("動作設定", "サーバー使用モード", out server_mode);
            // Only the exact string "YES" turns server mode on. Any other value, including an
            // empty one, means local mode.
            return server_mode == "YES";
        }

        /// <summary>
        /// Returns the name of the last connected server as stored under the 最終使用DB section.
        /// GetCGBKTargetDBSection compares this name with each entry of the server list.
        /// </summary>
        private static string GetLastUseDatabase()
        {
            // ＣＧＢＫシステムパスより、物件管理システムの最終使用のデータベースが記述された
            // 物件管理データベース設定ファイルのパスを取得する
            string cpubk_config_path = GetCGBKSysPath(true) + @"C01_CPUBKConfig.ini";

            IniFile cpubk_config = new IniFile(cpubk_config_path);

            string server_name;
            cpubk_config.GetIniString("最終使用DB", "接続先", out server_name);
            return server_name;
            
        }

        private static bool GetCGBKTargetDBSection(out string section)
        {
            // 最終使用のｻｰﾊﾞｰに該当するのセクションを探す
            string target = GetLastUseDatabase();

            // ＣＧＢＫシステムパスより、サーバーリストファイルのパスを取得する
            string server_list_path = GetCGBKSysPath(true) + @"C08_ServerList.ini";

            IniFile server_list = new IniFile(server_list_path);

            // Sections are probed as DB0, DB1, DB2 and so on until the first missing number, so a
            // gap ends the search and servers listed after it are never matched. Example: with DB0
            // and DB1 present and DB2 absent, at most two names are compared.
            int i = 0;
            do {
                // i is incremented after formatting, so the first probe is DB0.
                section = string.Format("DB{0}", i++);
                if (server_list.IsExistSection(section))
                {
                    string server_name;
                    server_list.GetIniString(section, "サーバー名", out server_name);
                    // On a match the out parameter already holds the matching section name, such
                    // as "DB1", and callers read further keys from that section.
                    if (target == server_name) { return true; }
                }
                else
                {
                    break;
                }

            } while (true);

            // When nothing matches, section still holds the first missing name. Callers must
            // ignore it because false is returned.
            return false;

        }

        private static string GetCGBKDataPathIni()
        {

            // The mode is worked out from the ini files at each call. GetCGBKDataPath caches a
            // non-empty result, so in normal use this runs once per process.
            if (IsCGBKServerMode())
            {
                // サーバーの場合の処理
                return GetCGBKDataPathServer();
            }
            else
            {
                // ローカルの場合の処理
                return GetCGBKDataPathLocal();
            }
            
        }

        private static bool PathEndsWithDirectorySeparator(string path)
        {
            // An empty path has no last character, so it is reported as not ending in a separator
            // instead of being indexed out of range.
            if (path.Length == 0)
                return false;
            // Both '\' and '/' count as a trailing separator, so "C:\Data\" and "C:/Data/" are
            // both left unchanged by PathAddBackslash.
            char ch = path[path.Length - 1];
            if (ch != Path.DirectorySeparatorChar)
                return ch == Path.AltDirectorySeparatorChar;
            return true;
        }

        private static char GetDirectorySeparatorUsedInPath(string path)
        {
            // If the path contains any forward slash, a forward slash is chosen so that an
            // appended separator matches the style already in use. Otherwise a backslash is used.
            if (path.Contains<char>(Path.AltDirectorySeparatorChar))
                return Path.AltDirectorySeparatorChar;
            return Path.DirectorySeparatorChar;
        }

        private static string PathAddBackslash(string path)
        {

            if (path == null)
                throw new ArgumentNullException(nameof (path));
            // TrimEnd with an empty array strips trailing whitespace, so "C:\Data  " becomes
            // "C:\Data" before the separator check and then "C:\Data\".
            path = path.TrimEnd(new char[0]);
            if (PathEndsWithDirectorySeparator(path))
                return path;
            return path + GetDirectorySeparatorUsedInPath(path);
        }

        public static bool IsCGBKDataPathServer()
        {
            // Both paths are normalised to end in one separator before comparing, so "C:\D" and
            // "C:\D\" count as the same. The comparison is ordinal and case-sensitive, so two
            // paths that differ only in letter case are reported as different.
            return PathAddBackslash(GetCGBKDataPathServer()) != PathAddBackslash(GetCGBKDataPathLocal());
        }

        private static string GetCGBKDataPathServer()
        {
            string section;
            // The server list's DataPath is used only when the last used connection appears in the
            // list. Otherwise the installation's default data folder is returned.
            if (GetCGBKTargetDBSection(out section))  {

                // ＣＧＢＫシステムパスより、サーバーリストファイルのパスを取得する
                string server_list_path = GetCGBKSysPath(true) + @"C08_ServerList.ini";

                IniFile server_list = new IniFile(server_list_path);

                string data_path;
                // The value is returned exactly as stored; unlike the local path, a trailing
                // separator is not removed here.
                server_list.GetIniString(section , "DataPath", out data_path);
                return data_path;

            } else {

                return GetCGBKDataDefaultPath();
            }

        }

        private static string GetCGBKDataPathLocal()
        {
            // data_path starts empty so the length check below works even before the ini value is
            // read.
            string data_path = "";
            // A single backslash is used to detect and drop one trailing separator from the
            // configured path.
            const string path_filter = @"\";

            // ＣＧＢＫシステムパスより、パスリストファイルのパスを取得する
            string path_list_file_path = GetCGBKSysPath(true)  +  @"CGBKPathList.ini";

            IniFile path_list_file = new IniFile(path_list_file_path);
                
            path_list_file.GetIniString(@"UserDataPath", "DataPath", out data_path);

            // An empty DataPath entry falls back to the default folder next to the executable's
            // folder.
            if (data_path.Length == 0)
            {
                return GetCGBKDataDefaultPath();
            }
            else
            {
                // LastIndexOf equals Length - 1 only when the last character is a backslash, so
                // "D:\CGDATA\" becomes "D:\CGDATA" while "D:\CGDATA" is kept as is. Only one
                // trailing backslash is removed.
                if (data_path.LastIndexOf(path_filter) == data_path.Length - path_filter.Length)
                {
                    data_path = data_path.Remove(data_path.Length - path_filter.Length, path_filter.Length);

                }
                return data_path;
            }
        }

        public static bool IsDBTypeNetworkMDB()
        {
            // The network MDB type is considered only in server mode with a matching server
            // section, and every other case reports false. GetFloorTypeString uses this to choose
            // where gaiyou.dat lives inside a plan folder.
            if (IsCGBKServerMode())
            {
                string section;
                if (GetCGBKTargetDBSection(out section))
                {

                    // ＣＧＢＫシステムパスより、サーバーリストファイルのパスを取得する
                    string server_list_path = GetCGBKSysPath(true) + @"C08_ServerList.ini";

                    IniFile server_list = new IniFile(server_list_path);

                    string db_type;
                    server_list.GetIniString(section, "DataBaseType", out db_type);
                    // The DataBaseType value must match "dbtNetworkMDB" exactly, including case.
                    return db_type == "dbtNetworkMDB";

                }
                else
                {

                    return false;
                }
            }
            else
            {
                return false;

            }

        }



        private static string GetCGBKDataDefaultPath()
        {
            // Built from the parent of the executable's folder, like the other root-relative
            // paths. Unlike the paths read from the ini files, this default keeps a trailing
            // backslash.
            return Directory.GetParent(Path.GetDirectoryName(GetAppPath(true))) + @"\CGBK\DATA\";

        }

        /// <summary>
        /// Process-wide cache for GetCGBKDataPath, where the empty string means "not yet resolved".
        /// If the ini lookup itself yields an empty string, it is looked up again at every call.
        /// </summary>
        private static string CGBKDataPath = "";

        /// <summary>
        /// CG物件データが記述されているルートフォルダを返します。
        /// CG物件データは、「{実行パス}\CGBK\DATA」に記述されています。
        /// </summary>
        /// <returns>
        /// <paramref name="need_delimiter"/> = <see langword="true"/> の場合、
        /// パスの最後にデリミタ（\）を付加します。
        /// </returns>
        public static string GetCGBKDataPath(bool need_delimiter = false)
        {

            // The first call resolves the path and caches it, so changes made to the ini files
            // later in the same run are not seen.
            if (CGBKDataPath == "")
            {
                CGBKDataPath = GetCGBKDataPathIni();
            }

            // need_delimiter appends a backslash without checking whether the cached path already
            // ends in one.
            return CGBKDataPath + (need_delimiter ? @"\" : "");
        }

        /// <summary>
        /// CGBK物件管理システムの各種設定ファイルがあるフォルダのパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetCGBKSysPath(bool need_delimiter = false)
        {
            // Uses the same root as GetCGBKDataDefaultPath, the parent of the executable folder,
            // followed by CGBK\Sys. Every CGBK ini file in this class is read from this folder.
            return Directory.GetParent(Path.GetDirectoryName(GetAppPath(true))) + @"\CGBK\Sys" + (need_delimiter ? @"\" : "");
        }

        public static string GetCmnInfoIniPath()
        {
            return GetAppPath(true) + "CmnInfo.ini";
        }

        public static string GetPlanInfoJsonPath()
        {
            // plan_info.json lives under WORK_WEBBK beside the executable folder, not in the temp
            // folder like export_info.json.
            return Directory.GetParent(Path.GetDirectoryName(GetAppPath(true))) + @"\WORK_WEBBK\plan_info.json";
        }

        public static string GetExportInfoJsonPath()
        {
            // Path.GetTempPath is the current user's temp folder, so each user gets a separate
            // export_info.json.
            return Path.Combine(
                Path.GetTempPath(),
                "export_info.json");
        }

        public static string GetWorkFolderPath()
        {
            // Same folder as GetWorkPath(true), including the trailing backslash.
            return Directory.GetParent(Path.GetDirectoryName(GetAppPath(true))) + @"\WORK\";
        }

        public static string GetWorkWebbkFolderPath()
        {
            return Directory.GetParent(Path.GetDirectoryName(GetAppPath(true))) + @"\WORK_WEBBK\";
        }

        public static string GetUploadCadZipPath()
        {
            // The CAD upload archive is written inside the AsData folder that GetAsDataFolderPath
            // returns.
            return Directory.GetParent(Path.GetDirectoryName(GetAppPath(true))) + @"\WORK_WEBBK\AsData\cad_data.zip";
        }

        public static string GetAsDataFolderPath()
        {
            return Directory.GetParent(Path.GetDirectoryName(GetAppPath(true))) + @"\WORK_WEBBK\AsData\";
        }

        public static string GetTHUMBFolderPath()
        {
            return Directory.GetParent(Path.GetDirectoryName(GetAppPath(true))) + @"\WORK_WEBBK\THUMB\";
        }

        public static string Get3DDataFolderPath(bool need_delimiter = false)
        {
            // With need_delimiter false the result has no trailing separator, so callers joining
            // file names must add one.
            return Directory.GetParent(Path.GetDirectoryName(GetAppPath(true))) + @"\WORK_WEBBK\AS_OUTPUT\3D_DATA" + (need_delimiter ? @"\" : "");
        }

        /// <summary>
        /// webbk_thmb.jpg のパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetWebbkThmbFilePath()
        {
            return Directory.GetParent(Path.GetDirectoryName(GetAppPath(true))) + @"\WORK_WEBBK\webbk_thmb.jpg";
        }

        /// <summary>
        /// WebBkAccess.ini のパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetWebBkAccessIniFilePath()
        {
            return Directory.GetParent(Path.GetDirectoryName(GetAppPath(true))) + @"\EXES\WebBkAccess.ini";
        }

        public static string GetBukkenMdbPath(string data_path)
        {
            // A backslash is always inserted, so data_path is expected without a trailing
            // separator, as GetCGBKDataPath() returns it by default.
            return data_path + @"\D00_BUKKEN.mdb";
        }

        public static string GetMasterMdbPath(string data_path)
        {
            return data_path + @"\D02_Master.mdb";
        }

        public static string GetPlanDataPath(string local_plan_id)
        {
            // In selection mode the id passed in is treated as the plan folder path itself and
            // returned unchanged. Otherwise the plan folder is "<id>.cg" under the CGBK data
            // folder; for example "P001" gives "<data>\P001.cg".
            if (!IsBukkenSentakuMode())
            {
                return Path.Combine(GetCGBKDataPath(), local_plan_id + @".cg");
            }
            return local_plan_id;
        }



        /// <summary>
        /// CGBKの物件管理システムで使用するｱｯﾌﾟﾛｰﾄﾞ/ﾀﾞｳﾝﾛｰﾄﾞ作業用のパスを返します
        /// </summary>
        /// <param name="need_delimiter">
        /// <see langword="true"/> の場合、パスの最後に ""¥"" を付加する
        /// </param>
        /// <returns>作成されたパス</returns>
        public static string GetWorkPath(bool need_delimiter = false)
        {
            // Same base as GetWorkFolderPath, but without a trailing backslash unless
            // need_delimiter is true.
            return Directory.GetParent(Path.GetDirectoryName(GetAppPath(true))) + @"\WORK" + (need_delimiter ? @"\" : "");
        }

        /// <summary>
        /// CGBKの物件管理システムで使用するｱｯﾌﾟﾛｰﾄﾞ/ﾀﾞｳﾝﾛｰﾄﾞ作業用のページから
        /// ﾀﾞｳﾝﾛｰﾄﾞするﾃﾞｰﾀを格納するパスを返します
        /// </summary>
        /// <param name="need_delimiter">
        /// <see langword="true"/> の場合、パスの最後に ""¥"" を付加する
        /// </param>
        /// <returns></returns>
        public static string GetDownloadPath(bool need_delimiter = false)
        {
            // The folder is created on demand, so callers can write into the returned path at
            // once. CreateDirectory also creates any missing parents.
            string path = GetWorkPath(true) + @"\download" + (need_delimiter ? @"\" : "");
            // ディレクトリが見つからない場合は、生成する
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// CGBKの物件管理システムで使用するｱｯﾌﾟﾛｰﾄﾞ/ﾀﾞｳﾝﾛｰﾄﾞ作業用の
        /// Webページの物件情報等を格納するﾌｧｲﾙのﾊﾟｽを返します
        /// </summary>
        /// <param name="need_delimiter">
        /// <see langword="true"/> の場合、パスの最後に ""¥"" を付加する
        /// </param>
        /// <returns></returns>
        public static string GetRenkeiDataPath(bool need_delimiter = false)
        {
            return GetWorkPath(true) + @"renkei_data.txt";
        }

        /// <summary>
        /// 合符化、展開に使用されているDLLへのパスを返す
        /// </summary>
        /// <returns></returns>
        public static string Get7zipDllPath()
        {
            // The DLL path is built from the executable's folder. Compress, Decompress and
            // GetZipStoreList each load it from here through a new UnmanagedLink for every call.
            return GetAppPath(true) + @"7-zip32.dll";
        }

        /// <summary>
        /// Ａ'ｓｸﾗｳﾄﾞﾋﾞｭｰｱに対応したﾊﾟｽを返す
        /// </summary>
        /// <returns></returns>
        private static string GetAsCloudPath() {
            // Points to a fixed vendor subfolder of the machine-wide program data folder, so it is
            // shared by all users.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Inc\\A'sCloud");
        }

        /// <summary>
        /// LocalApplicationDataﾌｫﾙﾀﾞのﾊﾟｽを返す
        /// </summary>
        /// <returns></returns>
        private static string GetLocalAppDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        /// <summary>
        /// Ａ'ｓｸﾗｳﾄﾞの一時ﾌｫﾙﾀﾞのﾊﾟｽを返す
        /// </summary>
        /// <returns></returns>
        public static string GetAsCloudTempPath()
        {
            // Unlike GetAsCloudPath, this temporary folder sits in the per-user local application
            // data folder.
            return Path.Combine(GetLocalAppDataPath(), "Example Inc\\AsCloudTmp");
        }

        /// <summary>
        /// ﾍﾙﾌﾟﾏﾈｰｼﾞｬｰへのﾊﾟｽを返す
        /// </summary>
        /// <returns></returns>
        private static string GetHelpManagerPath()
        {
            // StartHelpManager checks that this executable exists before launching it.
            return GetAppPath(true) + @"c_help.exe";
        }

        /// <summary>
        /// WebBkAgent.ini へのパスを返す
        /// </summary>
        /// <returns></returns>
        public static string GetWebBkAgentIniPath()
        {
            return GetAppPath(true) + @"WebBkAgent.ini";
        }

        public static string GetSysSetngIniPath()
        {
            // SYSSETNG.INI is read from the executable's own folder, not from CGBK\Sys.
            return Path.Combine(GetAppPath(true), "SYSSETNG.INI");
        }

        /// <summary>
        /// プランデータの格納場所を返す
        /// </summary>
        /// <returns></returns>
        public static string GetBukkenSentakuDataPath(bool need_delimiter = false)
        {

            // In selection mode the plan data area is found through the 物件領域 key of SYSSETNG.INI
            // instead of the CGBK ini files.
            IniFile entranceFile = new IniFile(GetSysSetngIniPath());
            string data_path;
            entranceFile.GetIniString("ｼｽﾃﾑﾊﾟｽ", "物件領域", out data_path);
            // The stored value is treated as relative to the root folder. Path.Combine returns the
            // second part alone when it is absolute, so "D:\BS" stays "D:\BS" while "DATA\BS\"
            // becomes "<root>\DATA\BS". Trailing backslashes are trimmed first so that
            // need_delimiter adds exactly one.
            return Path.Combine(GetRootPath(), data_path.TrimEnd('\\')) +  (need_delimiter ? @"\" : "");

        }

        /// <summary>
        /// Set once when the class is first initialized, by reading SYSSETNG.INI. SetBsDataPath can
        /// replace it afterwards, and GetBsDataPath returns whichever value was set last.
        /// </summary>
        private static string _bsDataPath = GetBukkenSentakuDataPath();

        public static void SetBsDataPath(string path)
        {
            // PlanDataExists reads this path only when it first builds its cache, so a change
            // after that first call does not affect plan lookup.
            Common._bsDataPath = path;
        }

        public static string GetBsDataPath()
        {
            return Common._bsDataPath;
        }

        public static long GetLimitPlanSize()
        {
            IniFile webBkAgentIni = new IniFile(GetWebBkAgentIniPath());
            int size = 0;
            // Token 0 of 最大サイズ is taken as megabytes and widened to bytes in long arithmetic so
            // that large values cannot overflow int; for example 500 gives 524,288,000. If the
            // token cannot be read, 300 MB (314,572,800 bytes) is used.
            return webBkAgentIni.GetIniTargetTokenInt("CADデータアップロード", "最大サイズ", 0, ref size) ? (size * 1024L * 1024) : 300 * 1024 * 1024;
        }

        public static long GetLimitTotalPlanSize()
        {
            // 1 GiB is 1,073,741,824 bytes. It is computed in int, which still fits below
            // int.MaxValue, and then widened to long.
            return 1 * 1024 * 1024 * 1024;
        }

        public static bool StartHelpManager(string helpName)
        {
            string path = GetHelpManagerPath();
            // Returns false without launching anything when the help executable is missing. When
            // it is launched, the process is not waited for.
            if (!File.Exists(path))
            {
                return false;
            }
            System.Diagnostics.Process.Start(path, "/name " + helpName);
            return true;
        }

        /// <summary>
        /// Cache of the candidate plan folders for PlanDataExists. It is filled on the first call
        /// and never refreshed or cleared in this class.
        /// </summary>
        private static List<string> _planList = null;

        /// <summary>
        /// 指定したプランの格納領域が存在しているかどうか調べます。
        /// 複数回呼び出された場合、呼び出されたタイミングで参照相当のフォルダのキャッシュが残っているので注意が必要です。
        /// </summary>
        /// <param name="local_plan_id"></param>
        /// <returns></returns>
        public static bool PlanDataExists(string local_plan_id)
        {
            if (_planList == null)
            {
                if (IsBukkenSentakuMode()) {
                    // Selection mode scans every nested folder under the selection data path, so a
                    // plan folder at any depth can match. CGBK mode lists only the direct children
                    // of the data folder.
                    _planList = Directory.GetDirectories(GetBsDataPath(), "*", SearchOption.AllDirectories).ToList();
                } else {
                    _planList = Directory.GetDirectories(GetCGBKDataPath()).ToList();
                }
            }

            // The path is built the same way as the cached entries, so a CGBK plan id "P1" is
            // looked up as "<data>\P1.cg".
            string path = GetPlanDataPath(local_plan_id);

            // Both sides are upper-cased, so the match ignores case: "C:\DATA\p1.cg" matches
            // "c:\data\P1.CG". Otherwise the paths must match exactly, including the separators
            // and the absence of a trailing backslash.
            if (0 <= _planList.FindIndex(x => x.ToUpper().Equals(path.ToUpper())))
            {
                return true;
            }
            else
            {
                // A missing plan is only logged as a warning. GetBukkenList then leaves that plan
                // out of the list.
                GetLogger().Warn(string.Format("{0} が見つかりません", path));
                return false;
            }
        }

        public static string GetMessageBoxTitle()
        {
            return "プランデータのアップロード";
        }

        /// <summary>
        /// フォルダ内にあるすべてのファイルとフォルダを削除する
        /// </summary>
        /// <param name="targetDirectoryPath">削除するフォルダのパス</param>
        /// <param name="delete_oneself">処理の一番最後で指定したフォルダも削除する</param>
        public static void CleanDirectory(string targetDirectoryPath, bool delete_oneself)
        {
            // A folder that does not exist is not an error; the method simply does nothing for it.
            if (Directory.Exists(targetDirectoryPath) == true)
            {
                //ファイルの削除
                foreach (string filePath in Directory.GetFiles(targetDirectoryPath))
                {
                    // Attributes are reset first because File.Delete refuses read-only files.
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                }

                //フォルダの削除
                foreach (string directoryPath in Directory.GetDirectories(targetDirectoryPath))
                {
                    // Subfolders are emptied and removed depth-first, so the non-recursive
                    // Directory.Delete below always finds an empty folder.
                    CleanDirectory(directoryPath, true);
                }
            }

            if (delete_oneself && Directory.Exists(targetDirectoryPath) == true)
            {
                // The non-recursive delete throws if anything is still in the folder, for example
                // a file that could not be deleted above.
                Directory.Delete(targetDirectoryPath, false);
            }
        }

        /// <summary>
        /// フォルダを複写する
        /// </summary>
        /// <param name="sourceDirName">複写元フォルダのパス</param>
        /// <param name="destDirName">複写先のパス</param>
        public static void CopyDirectory(string sourceDirName, string destDirName)
        {
            // The destination takes its attributes from the source only when it is newly created.
            // An existing destination keeps its own attributes.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
                File.SetAttributes(destDirName, File.GetAttributes(sourceDirName));
            }

            // フォルダの末尾にPathSeparatorを付加する
            if (destDirName[destDirName.Length - 1] != Path.DirectorySeparatorChar)
            {
                // The separator is appended so that file and folder names can be joined to the
                // destination by plain concatenation below.
                destDirName = destDirName + Path.DirectorySeparatorChar;
            }

            // ファイルのコピー
            foreach (string file in Directory.GetFiles(sourceDirName))
            {
                // Existing files in the destination are overwritten.
                File.Copy(file, destDirName + Path.GetFileName(file), true);
            }

            // ディレクトリのコピー（再帰を使用）
            foreach (string dir in Directory.GetDirectories(sourceDirName))
            {
                // Recursion copies the whole tree and creates each destination subfolder on the
                // way.
                CopyDirectory(dir, destDirName + Path.GetFileName(dir));
            }
        }

        /// <summary>
        /// フォルダを複写する
        /// </summary>
        /// <param name="sourceDirName">複写元フォルダのパス</param>
        /// <param name="destDirName">複写先のパス</param>
        public static void CopyDirectory(string sourceDirName, string destDirName, CheckTargetDelegate method = null, RenameFileDelegate renameMethod = null)
        {
            if (!Directory.Exists(destDirName))
            {
                // The folder attributes are copied only on creation, as in the two-argument
                // overload.
                Directory.CreateDirectory(destDirName);
                File.SetAttributes(destDirName, File.GetAttributes(sourceDirName));
            }

            // フォルダの末尾にPathSeparatorを付加する
            if (destDirName[destDirName.Length - 1] != Path.DirectorySeparatorChar)
            {
                destDirName = destDirName + Path.DirectorySeparatorChar;
            }

            // ファイルのコピー
            foreach (string file in Directory.GetFiles(sourceDirName))
            {
                // A null filter copies every file. A filter that returns false skips only that
                // file, and subfolders are still walked and created even when none of their files
                // pass.
                if (method != null ? method(file) : true)
                {
                    // The rename delegate receives the bare file name and must return a bare name.
                    // For example, mapping "a.txt" to "a.bak" copies the file to "<dest>\a.bak".
                    string dstFile = renameMethod != null ? renameMethod(Path.GetFileName(file)) : Path.GetFileName(file);

                    File.Copy(file, destDirName + dstFile, true);
                }
            }

            // ディレクトリのコピー（再帰を使用）
            foreach (string dir in Directory.GetDirectories(sourceDirName))
            {
                // The same filter and rename delegates are passed down, so they apply at every
                // depth.
                CopyDirectory(dir, destDirName + Path.GetFileName(dir), method, renameMethod);
            }
        }

        /// <summary>
        /// CGBK物件管理システムから移されてきた7-zip32.dllでファイルの圧縮を行います。
        /// </summary>
        /// <param name="output_path">出力ファイルへのパス</param>
        /// <param name="source_path">圧縮するフォルダのパス</param>
        /// <returns>0　：OK, -1　：不正な呼び出し</returns>
        public static int Compress(string output_path, string source_path, bool includeBaseDirectory)
        {
            // The DLL is loaded for this call only, and the using block releases the link when
            // compression ends, whether it succeeds or fails.
            using (UnmanagedLink unmanaged_link = new UnmanagedLink(Get7zipDllPath()))
            {
                GetLogger().Trace("7-zip32.dllによる圧縮を開始します");
                GetLogger().Trace(source_path + " → " + output_path);

                //10Kbyteまで受け付ける
                StringBuilder sb = new StringBuilder(1024 * 10);

                // The SevenZip entry point runs a 7-Zip style command line and writes its text
                // output into sb.
                CommandA command = (CommandA)unmanaged_link.MethodGen(typeof(CommandA), "SevenZip");

                // With includeBaseDirectory the source folder itself is added, so archive entries
                // start with its name. Without it, the "\*" wildcard adds only the folder's
                // contents. Trailing backslashes are trimmed first, so "C:\src\" becomes "C:\src"
                // before it is quoted.
                string parameter = includeBaseDirectory
                    ? string.Format(@"a -tzip -mx=5 -hide -mmt=on -mcu=on ""{0}"" -r ""{1}""", output_path, source_path.TrimEnd('\\'))
                    : string.Format(@"a -tzip -mx=5 -hide -mmt=on -mcu=on ""{0}"" -r ""{1}\*""", output_path, source_path.TrimEnd('\\'));
                // Passing capacity minus one leaves room for the terminating null. A return value
                // of 0 means success; any other value is handed back to the caller unchanged.
                int result = command(IntPtr.Zero, parameter, sb, sb.Capacity - 1);
                if (result == 0)
                {
                    GetLogger().Trace("7-zip32.dllによる圧縮に成功しました");
                }
                else
                {
                    GetLogger().Error("7-zip32.dllによる圧縮に失敗しました");
                    GetLogger().Error(sb.ToString());
                    // On failure a modal message box shows the DLL's output text, so this method
                    // must run where UI can be shown. The error code is still returned afterwards.
                    MessageBox.Show(sb.ToString(), GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                return result;
            }
        }

        public delegate bool CheckTargetDelegate(string filename);
        public delegate string RenameFileDelegate(string filename);

        /// <summary>
        /// CGBK物件管理システムから移されてきた7-zip32.dllでファイルの解凍を行います。
        /// </summary>
        /// <param name="output_path">解凍したファイルを出力するフォルダへのパス</param>
        /// <param name="source_path">解凍するファイルへのパス</param>
        /// <returns>true　：OK, false　：ファイルまたはフォルダが見つからない</returns>
        public static bool Decompress(string output_path, string source_path, CheckTargetDelegate method = null)
        {
            // This overload discards the list of extracted file paths and returns only the overall
            // result.
            List<string> extract_files = new List<string>();
            return Decompress(ref extract_files, output_path, source_path, method);
        }

        public static bool Decompress(ref List<string> extract_files, string output_path, string source_path, CheckTargetDelegate method = null)
        {
            using (UnmanagedLink unmanaged_link = new UnmanagedLink(Get7zipDllPath()))
            {

                GetLogger().Trace("7-zip32.dllによる解凍を開始します");
                GetLogger().Trace(source_path + " → " + output_path);

                // The four entry points are resolved from the same loaded DLL. The handle returned
                // by open_archive must be released with close_archive.
                OpenArchiveA open_archive = (OpenArchiveA)unmanaged_link.MethodGen(typeof(OpenArchiveA), "SevenZipOpenArchive");
                FindFirstA find_first = (FindFirstA)unmanaged_link.MethodGen(typeof(FindFirstA), "SevenZipFindFirst");
                FindNextA find_next = (FindNextA)unmanaged_link.MethodGen(typeof(FindNextA), "SevenZipFindNext");
                CloseArchive close_archive = (CloseArchive)unmanaged_link.MethodGen(typeof(CloseArchive), "SevenZipCloseArchive");

                // ファイルリストを対象の圧縮ファイルから取得する
                IntPtr hArch = open_archive(IntPtr.Zero, source_path, 0);
                // A zero handle means the archive could not be opened. False is returned before
                // any listing starts, and no message box is shown.
                if (hArch == IntPtr.Zero)
                {
                    GetLogger().Trace(string.Format("{0}からファイル一覧の取得に失敗しました", source_path));
                    return false;
                }

                // Stays true unless an individual extraction command fails; a failure does not
                // stop the loop.
                bool return_value = true;

                INDIVIDUALINFOA store;
                // FindFirst with "*" starts a listing of every entry. A return of 0 means an entry
                // was filled in, and the loop runs as long as FindNext keeps returning 0.
                int result = find_first(hArch, "*", out store);
                while (result == 0)
                {
                    // The filter receives the entry name as stored in the archive, including any
                    // folder part.
                    if (method != null ? method(store.szFileName) : true)
                    {
                        string output_file = Path.Combine(output_path, store.szFileName);
                        // An entry whose combined path resolves outside output_path, such as
                        // "..\x.txt", is skipped with a warning and nothing is written for it.
                        if (!IsPathInsideFolder(output_path, output_file))
                        {
                            GetLogger().Warn(string.Format("{0} は出力先フォルダの外を指しているため解凍しません", store.szFileName));
                        }
                        else if (output_file.Substring(output_file.Length - 1) == @"\")//ディレクトリーかどうか
                        {
                            // A name ending in a backslash is a folder entry, so only the folder
                            // is created and no command is run.
                            Directory.CreateDirectory(output_file);
                        }
                        else
                        {

                            //10Kbyteまで受け付ける
                            StringBuilder sb = new StringBuilder(1024 * 10);

                            // The SevenZip entry point is resolved again for each file, from the
                            // same loaded DLL.
                            CommandA command = (CommandA)unmanaged_link.MethodGen(typeof(CommandA), "SevenZip");

                            // The "e" command extracts without stored paths into the entry's own
                            // target folder, so nested entries still land where Path.Combine
                            // placed them; for example "sub\a.txt" with output "C:\out" goes into
                            // "C:\out\sub". -aoa overwrites existing files and -i! selects only
                            // this entry.
                            string parameter = string.Format(@"e -aoa -hide -mmt=on -y ""{0}"" -o""{1}"" -i!""{2}""", source_path, Path.GetDirectoryName(output_file), store.szFileName);

                            int result_command = command(IntPtr.Zero, parameter, sb, sb.Capacity - 1);

                            // The recorded path is plain concatenation, so output_path must end
                            // with a separator for it to match the real file. The path is recorded
                            // even when the extraction fails.
                            extract_files.Add(output_path + store.szFileName);

                            if (result_command != 0)
                            {
                                // Failing one entry marks the whole result false, but the loop
                                // goes on and extracts the remaining entries.
                                return_value = false; // 解凍途中でのエラーの場合
                                GetLogger().Error("7-zip32.dllによる解凍に失敗しました");
                                GetLogger().Error(sb.ToString());
                                MessageBox.Show(sb.ToString(), GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }

                        }
                    }

                    result = find_next(hArch, out store);
                }

                // The handle is released on every path that got past a successful open.
                close_archive(hArch);

                if (return_value)
                {
                    GetLogger().Trace("7-zip32.dllによる解凍に成功しました");
                }

                return return_value;

            }
        }

        private static bool IsPathInsideFolder(string folder, string path)
        {
            // The base folder is made a full path ending in a separator, so "C:\out" does not
            // accept "C:\output\x" as inside it. An empty folder means the current directory. Case
            // is ignored, as in Windows paths.
            string baseFull = PathAddBackslash(Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder));
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Mirrors the native INDIVIDUALINFO record filled in by FindFirst and FindNext. The field
        /// order, field types and fixed string sizes must stay as they are, or the marshalled data
        /// will be misread.
        /// </summary>
        public struct INDIVIDUALINFOA
        {
            public uint dwOriginalSize;			        //元のファイスサイズ
            public uint dwCompressedSize;		        //圧縮時ファイスサイズ
            public uint dwCRC;					        //CRC-32チェックサム値
            public uint uFlag;					        //マーク用フラグ
            public uint uOSType;				        //圧縮時OSタイプ
            public ushort wRatio;				        //圧縮率(%)
            public ushort wDate;				        //ファイル日時(DOS形式)
            public ushort wTime;				        //ファイル日時(DOS形式)
            /// <summary>
            /// szFileName is marshalled from a fixed inline buffer of 512 + 4 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512 + 4)]
            public string szFileName;	//ファイル名
            /// <summary>
            /// szAttribute and szMode are fixed 8-character inline buffers.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string szAttribute;	//属性（ディレクトリーだったらここにDをセット）
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string szMode;				//圧縮メソッド
        };

        /// <summary>
        /// All the DLL delegates use StdCall, and their strings are marshalled as ANSI, the default
        /// for delegates; this matches the A-suffixed entry points.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        delegate IntPtr OpenArchiveA(IntPtr hWnd, string szFileName, uint uMode);

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        delegate int FindFirstA(IntPtr hArc, string szFileName, out INDIVIDUALINFOA IInfo);

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        delegate int FindNextA(IntPtr hArc, out INDIVIDUALINFOA IInfo);

        /// <summary>
        /// szOutput receives the command's text output. dwSize must not exceed the StringBuilder's
        /// capacity.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        delegate int CommandA(IntPtr hWnd, string szCmdLine, StringBuilder szOutput, int dwSize);

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        delegate int CloseArchive(IntPtr hArc);

        /// <summary>
        /// CGBK物件管理システムから移されてきた7-zip32.dllでファイルの一覧を取得を行います。
        /// </summary>
        /// <param name="source_path">対象ファイルへのパス</param>
        /// <returns>ファイルの一覧</returns>
        public static bool GetZipStoreList(ref List<INDIVIDUALINFOA> stores, string source_path)
        {

            // The list is appended to, not cleared. False is returned only when the archive cannot
            // be opened.
            using (UnmanagedLink unmanaged_link = new UnmanagedLink(Get7zipDllPath()))
            {

                GetLogger().Trace("7-zip32.dllによるファイル一覧取得を開始します");

                OpenArchiveA open_archive = (OpenArchiveA)unmanaged_link.MethodGen(typeof(OpenArchiveA), "SevenZipOpenArchive");
                FindFirstA find_first = (FindFirstA)unmanaged_link.MethodGen(typeof(FindFirstA), "SevenZipFindFirst");
                FindNextA find_next = (FindNextA)unmanaged_link.MethodGen(typeof(FindNextA), "SevenZipFindNext");
                CloseArchive close_archive = (CloseArchive)unmanaged_link.MethodGen(typeof(CloseArchive), "SevenZipCloseArchive");

                // ファイルリストを対象の圧縮ファイルから取得する
                IntPtr hArch = open_archive(IntPtr.Zero, source_path, 0);
                if (hArch == IntPtr.Zero)
                {
                    GetLogger().Trace(string.Format("{0}からファイル一覧の取得に失敗しました", source_path));
                    return false;
                }

                INDIVIDUALINFOA store;
                int result = find_first(hArch, "*", out store);
                while (result == 0)
                {
                    // Every entry, including folder entries, is added in the order the DLL lists
                    // them.
                    stores.Add(store);
                    result = find_next(hArch, out store);
                }

                close_archive(hArch);

                GetLogger().Trace("7-zip32.dllによるファイル一覧取得は終了しました");
                
                return true;
            }
        }

        /// <summary>
        /// Microsoft.Deployment.Compression.Cab.dllでファイルの解凍を行います。
        /// </summary>
        /// <param name="output_path">解凍したファイルを出力するフォルダへのパス</param>
        /// <param name="source_path">解凍するファイルへのパス</param>
        /// <returns>true　：OK, false　：ファイルまたはフォルダが見つからない</returns>
        public static bool UnzipCab(string output_path, string source_path)
        {
            // Stays false unless Unpack completes without throwing.
            bool return_value = false;

            try
            {
                GetLogger().Trace("Microsoft.Deployment.Compression.Cab.dllによる解凍を開始します");
                GetLogger().Trace(source_path + " → " + output_path);
                // CabInfo refers to the cabinet at source_path, and Unpack extracts all of its
                // files into output_path.
                CabInfo item = new CabInfo(source_path);
                item.Unpack(output_path);
                GetLogger().Trace("Microsoft.Deployment.Compression.Cab.dllによる解凍に成功しました");
                return_value = true;

            }
            catch (Exception e)
            {
                // Any exception is logged in full and then swallowed, so callers see only the
                // false return value.
                GetLogger().Error("エラー: {0}", e.ToString());
            }

            return return_value;
        }
        #endregion


        /// <summary>
        /// CTRLキーが押されているかどうか調べます
        /// </summary>
        /// <returns></returns>
        public static bool IsCtrlKey()
        {
            // Ｃｔｒｌキーが押されているかどうか調べる
            return (Control.ModifierKeys & Keys.Control) == Keys.Control;
        }

        /// <summary>
        /// The form is built even in hide mode and then disposed at once. Hidden modes report OK,
        /// so callers go on as if authentication had succeeded.
        /// </summary>
        public static DialogResult Login(ref DataManagement dataManagement, ProgramMode mode)
        {

            // 認証画面を表示する
            InputAuthForm inputAuthForm = new InputAuthForm(ref dataManagement);
            if (IsAuthFormHideMode(mode))
            {
                // 認証画面を表示しないプログラムモードは、認証画面の表示を中止する
                // （認証画面は表示しないが認証完了扱い）
                inputAuthForm.Dispose();
                return DialogResult.OK;
            }

            // OK means authenticated, Ignore means login was skipped, and anything else counts as
            // failure. The dialog's own result is returned in every case; only the log text
            // differs.
            DialogResult result = inputAuthForm.ShowDialog();
            inputAuthForm.Dispose();
            if (result == DialogResult.OK)
            {
                Common.GetLogger().Trace("認証されました");
                return result;
            }
            else if (result == DialogResult.Ignore)
            {
                Common.GetLogger().Trace("ログインスキップされました");
                return result;
            }
            else
            {

                Common.GetLogger().Trace("認証に失敗しました");
                return result;
          
            }
        }

        private static bool IsAuthFormHideMode(ProgramMode mode)
        {
            // Only Download3DD hides the authentication form. UploadPlan and any other mode show
            // it.
            switch (mode)
            {
                // アプリケーション起動ボタンから起動した場合
                case ProgramMode.UploadPlan:

                    return false; // 通常処理（ダイアログを表示。）
                // DBコネクタ管理システムからのダウンロードの場合
                case ProgramMode.Download3DD:
                    return true;

            }
            return false;
        }

        /// <summary>
        /// XElement のnullチェックを行い、 .value を返します
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static string GetXElementValue(XElement element)
        {
            // A null element and a self-closing element such as <a/> both give an empty string.
            if (element == null)
            {
                return "";
            }
            else
            {
                return element.IsEmpty ? "" : element.Value;
            }
        }

        /// <summary>
        /// 数値をKb,Mbなどの単位を付けて返す。デフォルトで1024
        /// </summary>
        /// <param name="size">単位なしのファイルサイズ数値</param>
        /// <param name="scale">単位を決める。初期値:0からB~を循回。0:B 1:Kb 2:Mb 3:Gb</param>
        /// <param name="standard">単位換算値。初期値:1024</param>
        /// <returns></returns>
        public static string ToReadableSize(double size, int scale = 0, int standard = 1024)
        {
            // Divides recursively by standard until the value is at most standard or the GB unit
            // is reached. Example: 5,000,000 becomes 4882.81 KB, which is still over 1024, so the
            // result is "4.77 MB". A value of exactly 1024 stays "1024 B".
            string[] units = new string[] { "B", "KB", "MB", "GB" };
            return (scale == units.Length - 1 || size <= standard)
                    ? size.ToString("0.##") + " " + units[scale]
                    : ToReadableSize(size / standard, ++scale, standard);
        }

        /// <summary>
        /// 起動画面中央にフォームの位置をセットします。
        /// </summary>
        /// <param name="form"></param>
        public static void SetCenterForm(Form form)
        {
            // The bounds of the screen under the mouse cursor are used, not the primary screen,
            // and they include the taskbar area.
            Rectangle scope = System.Windows.Forms.Screen.GetBounds(Cursor.Position);
            // Example: on a screen spanning 0 to 1920, a form 800 wide gets Left = 960 - 400 =
            // 560.
            form.Left = (scope.Left + scope.Right) / 2 - form.Width / 2;
            form.Top = (scope.Top + scope.Bottom) / 2 - form.Height / 2;
        }

        /// <summary>
        ///  画像ファイルを指定されたサイズにリサイズして保存する
        /// </summary>
        /// <param name="sourceFile">元画像ﾌｧｲﾙのﾊﾟｽ</param>
        /// <param name="destinationFile">リサイズした画像ファイルのパス画像</param>
        /// <param name="imageFormat">リサイズ後の画像のフォーマット</param>
        /// <param name="width">リサイズ後の Width (px)</param>
        /// <param name="height">リサイズ後の Height (px)</param>
        public static void ResizeImageWhileMaintainingAspectRatio(string sourceFile, string destinationFile, System.Drawing.Imaging.ImageFormat imageFormat, int width, int height)
        {
            // The source file stays open while the image exists, and the using block releases it
            // after the resized copy has been saved.
            using (Image sourceImage = Image.FromFile(sourceFile))
            {
                Common.ResizeImageWhileMaintainingAspectRatio(sourceImage, destinationFile, imageFormat, width, height);
            }
        }

        /// <summary>
        /// 画像を指定されたサイズにリサイズして保存する
        /// </summary>
        /// <param name="image">元画像</param>
        /// <param name="destinationFile">リサイズした画像ファイルのパス画像</param>
        /// <param name="imageFormat">リサイズ後の画像のフォーマット</param>
        /// <param name="width">リサイズ後の Width (px)</param>
        /// <param name="height">リサイズ後の Height (px)</param>
        public static void ResizeImageWhileMaintainingAspectRatio(Image image, string destinationFile, System.Drawing.Imaging.ImageFormat imageFormat, int width, int height)
        {
            // Math.Max picks the larger scale, so the image covers the whole target box and any
            // excess on one axis is cropped evenly from both sides. Example: a 400x200 image into
            // 100x100 gives ratios 0.25 and 0.5, so it uses 0.5 and is drawn 200x100 at x = -50.
            float ratio = Math.Max((float)width / image.Width, (float)height / image.Height);

            using (Bitmap bitmap = new Bitmap(width, height))
            {

                using (Graphics graphics = Graphics.FromImage(bitmap))
                {

                    // Truncating to int can leave a one-pixel strip uncovered, and the white fill
                    // shows through there.
                    var w = (int)(image.Width * ratio);
                    var h = (int)(image.Height * ratio);

                    // 白で塗りつぶす
                    SolidBrush brush = new SolidBrush(Color.White);
                    // The background is filled white first, so anything the drawn image does not
                    // cover stays white, not transparent.
                    graphics.FillRectangle(brush, new RectangleF(0, 0, width, height));

                    graphics.DrawImage(image, (width - w) / 2, (height - h) / 2, w, h);

                    // The bitmap is always exactly width by height, whatever the source image's
                    // aspect ratio.
                    bitmap.Save(destinationFile, imageFormat);
                }
            }
        }

        /// <summary>
        /// 既定のスレッドカルチャを日本語（ローカライズされたグレゴリオ暦）に設定します。
        /// </summary>
        public static void InitDateTimeFormat() {
            // The true argument lets the user's regional overrides take effect. The Gregorian
            // calendar with localized names replaces the default calendar of the ja-JP culture.
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("ja-JP", true);
            culture.DateTimeFormat.Calendar = new System.Globalization.GregorianCalendar(System.Globalization.GregorianCalendarTypes.Localized);
            // DefaultThreadCurrentCulture applies to threads that have not set a culture of their
            // own, and it affects how DateTime.Parse reads dates elsewhere.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
        }

        /// <summary>
        /// ファイルからMD5チェックサムを作成する
        /// </summary>
        /// <returns>作成されたMD5チェックサム値（文字列）</returns>
        public static string ComputeMD5(string filePath)
        {
            //MD5CryptoServiceProviderオブジェクトを作成
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
             
            //ファイルを開く
            System.IO.FileStream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            //ハッシュ値を計算する
            byte[] bs = md5.ComputeHash(fileStream);
            
            //リソースを開放する
            md5.Clear();
            fileStream.Close();
             
            //byte型配列を16進数の文字列に変換
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            string onebyte;
            foreach (byte b in bs){
                // Convert.ToString(b, 16) drops leading zeros, so one-digit values are padded:
                // 0x0A gives "A" and then "0A". The result is always 32 uppercase hex characters.
                onebyte = System.Convert.ToString(b, 16).ToUpper();
                if (onebyte.Length == 1) { onebyte = "0" + onebyte; }
                result.Append(onebyte);
            }
             
            return result.ToString();

        }

        public static bool IsBukkenSentakuMode()
        {
            // The mode is decided from the process command line at each call.
            return Program.IsUploadPlanBsMode(Environment.GetCommandLineArgs());
        }

        private static bool IsExportPlanMode()
        {
            // Only IsCGBKServerMode uses this flag, to skip server mode while exporting.
            return Program.IsExportPlanMode(Environment.GetCommandLineArgs());
        }


        /// <summary>
        /// DBコネクタ管理システムがインストールされているｻｰﾊﾞｰ上で物件一覧を取得します。
        /// </summary>
        /// <param name="bukkenInfos">取得した物件一覧</param>
        /// <returns>マスタの内容を取得し成功した場合 true. 物件情報がなく失敗した場合、false.</returns>
        public static bool GetBukkenList(ref List<BukkenInfo> bukkenInfos, string mdb_path, string checkBukkenID, List<string> checkPlanIDs, Action<string,int> loadStart, Action<int> loadProcessing, Action loadFinish)
        {

            //データベースの種類
            string DB_Type = "Microsoft.Jet.OLEDB.4.0;";

            // The Jet 4.0 OLE DB provider opens the .mdb file at mdb_path, and the using block
            // closes the connection after both lists have been read.
            using (OleDbConnection cn = new OleDbConnection("Provider = " + DB_Type + @";Data Source = " + mdb_path + ";"))
            {

                cn.Open();

                // 物件情報の取得
                GetLogger().Trace("物件リストの取得開始");
                // Newest edits come first, and bukkenInfos keeps that order.
                string strSql = "SELECT BUKKEN_ID, KOKYAKU_MEI, REC_EDIT_DATE, USER_CODE_EIGYO, USER_CODE_SEKKEI, USER_CODE_SEKISAN, USER_CODE_KOUJI, PARTICULAR_NODE FROM BUKKEN_LIST ORDER BY REC_EDIT_DATE DESC";

                //データを取得するSELECT文を作成する
                using (OleDbDataAdapter da = new OleDbDataAdapter(new OleDbCommand(strSql, cn)))
                {

                    //データセットの作成
                    DataTable table = new DataTable("BUKKEN_LIST");

                    //データセットに結果を取得する
                    da.Fill(table);
                    // loadStart receives a label and the total row count. loadProcessing then
                    // receives the 1-based running count after each row.
                    loadStart("物件一覧の読込中です", table.Rows.Count);

                    int i_bukken = 0;

                    foreach (DataRow row in table.Rows)
                    {
                        BukkenInfo info = new BukkenInfo();
                        info.id = row["BUKKEN_ID"].ToString();
                        info.name = row["KOKYAKU_MEI"].ToString();

                        // A null REC_EDIT_DATE converts to an empty string, so update_at keeps its
                        // default. Otherwise the text is parsed with the current culture.
                        if (!row["REC_EDIT_DATE"].ToString().Equals(""))
                        {
                            info.update_at = DateTime.Parse(row["REC_EDIT_DATE"].ToString());
                        }

                        info.eigyoStaffCode = row["USER_CODE_EIGYO"].ToString();
                        info.sekkeiStaffCode = row["USER_CODE_SEKKEI"].ToString();
                        info.sekisanStaffCode = row["USER_CODE_SEKISAN"].ToString();
                        info.koujiStaffCode = row["USER_CODE_KOUJI"].ToString();
                        info.particularNode = row["PARTICULAR_NODE"].ToString();
                        // Results are appended to the caller's list without clearing it, so
                        // existing entries stay and count toward the return value.
                        bukkenInfos.Add(info);
                        loadProcessing(++i_bukken);
                    }
                }

                GetLogger().Trace("物件リストの取得終了");

                GetLogger().Trace("プランリストの取得開始");
                // プラン情報の取得
                strSql = "SELECT BUKKEN_ID, PLAN_ID, PLAN_NAME, REC_EDIT_DATE, MEMO1, MEMO2, GROUND_FLOOR, UNDERGROUND_FLOOR FROM PLAN_LIST";

                using (OleDbDataAdapter plan_adapter = new OleDbDataAdapter(strSql, cn))
                {

                    //データセットの作成
                    DataTable plan_table = new DataTable("PLAN_LIST");

                    //データセットに結果を取得する
                    plan_adapter.Fill(plan_table);
                    // The total includes plans that are skipped later, so the running count may
                    // end below it.
                    loadStart("プラン一覧の読込中です", plan_table.Rows.Count);

                    int i_plan = 0;
                    foreach (DataRow row in plan_table.Rows)
                    {


                        // A plan is kept only if its data folder exists. The first such check
                        // builds the folder cache that every later plan is compared against.
                        string plan_id = row["PLAN_ID"].ToString();

                        // プランデータが見つかるかリストから除外する
                        if (PlanDataExists(plan_id))
                        {
                            PlanInfo plan_info = new PlanInfo();
                            plan_info.bukken_id = row["BUKKEN_ID"].ToString();
                            plan_info.id = plan_id;
                            plan_info.name = row["PLAN_NAME"].ToString();

                            if (!row["REC_EDIT_DATE"].ToString().Equals(""))
                            {
                                plan_info.update_at = DateTime.Parse(row["REC_EDIT_DATE"].ToString());
                            }

                            plan_info.memo01 = row["MEMO1"].ToString();
                            plan_info.memo02 = row["MEMO2"].ToString();
                            plan_info.ground_floor = row["GROUND_FLOOR"].ToString();
                            plan_info.basement_floor = row["UNDERGROUND_FLOOR"].ToString();

                            // If any plan ids are given, only those plans are checked; otherwise
                            // every plan of property checkBukkenID is checked. Example: with an
                            // empty plan list and checkBukkenID "B1", all plans of B1 get
                            // is_upload true.
                            plan_info.is_upload = IsCheckBukken(plan_info.bukken_id, checkBukkenID, checkPlanIDs) || IsCheckPlan(plan_id, checkPlanIDs);
                            // The export flag is true when the plan folder holds the
                            // WebBkAccess.json marker file.
                            plan_info.is_export = IsExportPlan(plan_id);

                            // プラン情報の属する物件情報を探し、プラン情報を追加
                            BukkenInfo bukkenInfo = bukkenInfos.Find(x => x.id == plan_info.bukken_id);
                            if (bukkenInfo != null)
                            {
                                bukkenInfo.infos.Add(plan_info);
                            }
                            else
                            {
                                GetLogger().Warn("プランID：" + plan_id + "が属する物件が見つかりませんでした");
                            }

                            loadProcessing(++i_plan);

                        }

                    }

                    GetLogger().Trace("プランリストの取得終了");
                }

                // Called once, after both lists are loaded. It is not called if an exception
                // leaves the method early.
                loadFinish();

            }

            // True only when at least one property was loaded. Plans do not affect the result.
            return 0 < bukkenInfos.Count;
        }




        public static string GetFloorTypeString(PlanInfo info)
        {

            // Selection mode builds the text from the database columns only and never reads
            // gaiyou.dat.
            if (Common.IsBukkenSentakuMode())
            {
                return Common.MakeFloorTypeString(info.ground_floor, info.basement_floor);
            }

            // 物件概要ファイルが使用できることを確認
            string gaiyou_inipath = Path.Combine(GetPlanDataPath(info.id), Common.IsDBTypeNetworkMDB() ? "gaiyou.dat" : @"GAIYOU\gaiyou.dat");
            if (File.Exists(gaiyou_inipath))
            {
                return Common.MakeFloorTypeString(new IniFile(gaiyou_inipath));

            }

            return Common.MakeFloorTypeString(info.ground_floor, info.basement_floor);
        }

        /// <summary>
        /// 物件情報ページの☆階数型を作成する
        /// </summary>
        /// <returns></returns>
        private static string MakeFloorTypeString(string ground_floor, string basement_floor)
        {
            string floorType = "地上 " + ground_floor + "階";
            int b_floor = 0;
            // An empty or non-numeric basement value parses as 0 and is left out. The ground floor
            // text is inserted as it is, without parsing.
            int.TryParse(basement_floor, out b_floor);
            if (0 < b_floor)
            {
                floorType += string.Format("　地下 {0}階", b_floor);
            }
            return floorType;

        }

        /// <summary>
        /// 物件情報ページの☆階数型を作成する
        /// </summary>
        /// <param name="floor_data">情報を参照するIniﾌｧｲﾙ（gaiyou.dat）</param>
        /// <returns></returns>
        private static string MakeFloorTypeString(IniFile floor_data)
        {

            // 物件概要ファイル「gaiyou.dat」を使用する
            string section = "物件概要定義";

            int ground_floor = 0;
            int basement_floor = 0;
            int plus_middle_floor = 0;

            // 階数 holds several tokens: index 0 is the above-ground floors, 1 the basement floors
            // and 2 the extra middle floors. A token that cannot be read leaves its value at 0.
            floor_data.GetIniTargetTokenInt(section, "階数", 0, ref ground_floor);
            floor_data.GetIniTargetTokenInt(section, "階数", 1, ref basement_floor);
            floor_data.GetIniTargetTokenInt(section, "階数", 2, ref plus_middle_floor);

            int middle_section_form_flag = 0;
            floor_data.GetIniInt(section, "通常階中間階同一階層", out middle_section_form_flag);

            int special_floor = 0;
            floor_data.GetIniInt(section, "特殊階フラグ", out special_floor);

            string specialString = "";

            
            switch (special_floor)
            {
                case 0:

                    if (0 < middle_section_form_flag && 0 < plus_middle_floor)
                    {
                        ground_floor -= 1;
                    }

                    break;

                case 1:

                    specialString += "　小屋裏：有";
                    ground_floor -= 1;

                    break;

                case 2:

                    specialString += "　ペントハウス：有";
                    ground_floor -= 1;

                    break;
            }


            string str = String.Format("地上 {0}階", ground_floor);

            if (0 < basement_floor)
            {
                str += String.Format("　地下 {0}階", basement_floor);
            }

            if (0 < plus_middle_floor)
            {
                str += "　中間階：有";
            }

            str += specialString;

            return str;
        }

        /// <summary>
        /// 指定したプランがエクスポ対象のプランかどうかを返します
        /// </summary>
        /// <param name="plan_id"></param>
        /// <returns></returns>
        private static bool IsExportPlan(string plan_id)
        {
            // The plan folder comes from GetPlanDataPath, so the mode decides whether the id is a
            // path or a CGBK plan id.
            return CheckExportPlan(GetPlanDataPath(plan_id));
        }

        /// <summary>
        /// Marker file whose presence in a plan folder marks that plan for export.
        /// </summary>
        public static readonly string MD_LINKED_FILE_NAME = "WebBkAccess.json";


        public static bool CheckExportPlan(string planPath)
        {

            // Only the file's presence is checked; its contents are never read here.
            if (!File.Exists(Path.Combine(planPath, MD_LINKED_FILE_NAME)))
            {
                return false;
            }

            return true;

        }

        private static bool IsCheckPlan(string plan_id, List<string> checkPlanIDs)
        {
            return checkPlanIDs.Contains(plan_id);
        }

        private static bool IsCheckBukken(string bukken_id, string checkBukkenID, List<string> checkPlanIDs)
        {
            // A non-empty plan id list overrides selection by property, so no whole property is
            // checked then.
            if (1 <= checkPlanIDs.Count)
            {
                return false;
            }
            else
            {
                return checkBukkenID == bukken_id;
            }
        }

        /// <summary>
        /// 指定したフォルダがルートを含む継承関係で隠しフォルダが存在していないかを確認する
        /// </summary>
        /// <param name="d">DirectoryInfo</param>
        /// <returns></returns>
        public static bool IsHiddenDirectory(DirectoryInfo d)
        {

            // nullチェック
            if (d == null)
            {
                // A null folder counts as not hidden.
                return false;
            }

            // ルートチェック
            if (d.Parent == null)
            {
                // The recursion stops at the root, so the drive root itself is never tested for
                // the hidden attribute.
                return false;
            }

            // 隠しフォルダチェック
            if (d.Attributes.HasFlag(FileAttributes.Hidden))
            {
                // The first hidden folder found on the way up, starting with d itself, ends the
                // walk with true.
                return true;
            }

            // 再帰実行
            return IsHiddenDirectory(d.Parent);

        }

        /// <summary>
        /// Directory.EnumerateDirectoriesのアクセス権エラーを回避するためのメソッド
        /// </summary>
        /// <param name="path"></param>
        /// <param name="searchPattern"></param>
        /// <param name="searchOption"></param>
        /// <returns></returns>
        public static IEnumerable<string> EnumerateDirectories(string path
                                                           , string searchPattern
                                                           , SearchOption searchOption)
        {
            try
            {

                // Starts empty so that non-recursive mode returns only the direct matches.
                var dirs = Enumerable.Empty<string>();

                if (searchOption == SearchOption.AllDirectories)
                {
                    // In recursive mode every child is walked whether or not it matches the
                    // pattern, and the nested results come before the direct matches in the
                    // output.
                    dirs =
                        Directory
                        .EnumerateDirectories(path)
                        .SelectMany(x => EnumerateDirectories(x, searchPattern, searchOption));
                }

                return dirs.Concat(Directory.EnumerateDirectories(path, searchPattern));

            }
            catch (UnauthorizedAccessException)
            {
                // A folder that cannot be read gives no entries, and the rest of the walk goes on.
                return Enumerable.Empty<string>();
            }

        }

        /// <summary>
        /// 指定したプランのルートフォルダ以下の全フォルダにアクセス許可を付与する。
        /// Desktopで物件を作成したものは、Webでは使用できない権限が付与されており、修正する必要がある。
        /// 修正されるのは、Desktopで新規作成したプランを書き出した時と、Webで新規作成した物件にプランを作成した時の２通りがある。
        /// </summary>
        /// <param name="folderPath"></param>
        public static void SetPermissionsRecursively(string folderPath)
        {
            // Windows以外にはACLがないので付与しない
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
            // The current user is granted full control on the folder, then on each of its files,
            // and then on each subfolder recursively.
            SetFolderPermissions(folderPath);

            foreach (string filePath in Directory.GetFiles(folderPath))
            {
                SetFilePermissions(filePath);
            }

            foreach (string subFolderPath in Directory.GetDirectories(folderPath))
            {
                SetPermissionsRecursively(subFolderPath);
            }
        }
        private static void SetFolderPermissions(string folderPath)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
            System.Security.AccessControl.DirectorySecurity dirSecurity = dirInfo.GetAccessControl();
            // AddAccessRule merges with the existing rules. A rule built this way has no
            // inheritance flags and applies to this folder only, which is why files and subfolders
            // are handled one by one.
            dirSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                System.Security.Principal.WindowsIdentity.GetCurrent().User,
                System.Security.AccessControl.FileSystemRights.FullControl,
                System.Security.AccessControl.AccessControlType.Allow));
            dirInfo.SetAccessControl(dirSecurity);
        }
        private static void SetFilePermissions(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            System.Security.AccessControl.FileSecurity fileSecurity = fileInfo.GetAccessControl();
            // Same rule as for folders, added to the file's existing ACL; nothing is removed.
            fileSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                System.Security.Principal.WindowsIdentity.GetCurrent().User,
                System.Security.AccessControl.FileSystemRights.FullControl,
                System.Security.AccessControl.AccessControlType.Allow));
            fileInfo.SetAccessControl(fileSecurity);
        }
    }
}
