/*
 * Shared enums for installer flow, products, data, logging and settings, plus the page-navigation
 * delegate types. Most enums take implicit values from declaration order, so inserting or removing
 * a member shifts the numeric value of every member after it; ProductShape and WebLiProductShape
 * set explicit starting values for later groups. Installer and Uninstaller use ProductShape,
 * InstallMode, LogType and WebAPI directly.
 */
namespace InsMan
{
    /// <summary>
    /// 書き込むコマンドのキー
    /// </summary>
    public enum CommandKey
    {
        /// <summary>
        /// Members take values 0 to 15 in declaration order.
        /// </summary>
        UpdateProductId,
        UpdatePath,
        UpdateProcessId,
        UninstallProductId,
        OwnUpdateProcessId,
        TmpInstaller,
        d,
        id,
        path,
        AutoUpdateId,
        RenewalProductId,
        RenewalProcessId,
        NotifyPath,
        localVer,
        ProductId,
        OldVer_WithUpdateMode,
    }

    /// <summary>
    /// インストーラーのフェイスID
    /// </summary>
    public enum ProductShape
    {
        /// <summary>
        /// Values run 0 to 12 in order, then CpuInfo is fixed at 100; Uninstaller.AllUninstall
        /// loops over every value, so a new member also gets a DeleteProductInfo call.
        /// </summary>
        Non,
        As,
        Nenpinavi,
        Flesty,
        Designer,
        Reform,
        MyHomePalette,
        AsVR,
        VRayServer,
        AsCloud,
        IxnerenDrive,
        madricsuccess,
        smartviewer,
        CpuInfo = 100,
    }

    public enum WebAPI
    {
        /// <summary>
        /// Passed to Config.ServerApi to get an endpoint URI; Installer uses
        /// AsCloudRegistCompanyInfo for the company-name PUT.
        /// </summary>
        App, Installation, Module, TreeInfo, Update, Log, License, Maintenance, ReleaseNotes, PRInfo, NewFeatureNotes, AsCloudRegistCompanyInfo, AsCloudUpdate, AsCloudSupportedInfo,
    }

    public enum WebLiProductShape
    {
        /// <summary>
        /// Non is 0 and the first group continues from 1 in order.
        /// </summary>
        Non,
        GOLDENRIVER土木, MADRICAD1, MADRICAD1体験版, IxnerenEcoNavi, IxnerenEcoNavi体験版,
        PRESENMAGIC, calrinor太陽光パネル配置, calrinor製品, Revo, DiffX, 非住宅モデル建物法申請支援ツール, ACSYS, ACSYSマルチパース,
        ACSYSLCC, 非住宅モデル建物法申請支援ツール体験版,
        /// <summary>
        /// Values from IXNERENAs on start at 100, apart from the lower group; new items must go at
        /// the end of their group to keep earlier values.
        /// </summary>
        IXNERENAs = 100, みつもりフレスティ, 建もの燃費ナビ, ReformSimulation, Asデザイナー, マイホームパレット, IXNERENAs体験版, 建もの燃費ナビ体験版, As3DPlayer, AsVR, 物件管理クラウド, madricsuccess,
    }

    /// <summary>
    /// エンタープライズモード
    /// </summary>
    public enum EnterpriseShape { CPU, SHN }

    public enum RepairMode
    {
        /// <summary>
        /// Program is 0 and All is 1.
        /// </summary>
        Program,
        All
    }

    public enum OptionInstall
    {
        /// <summary>
        /// Non is 0, AsOption 1, Alone 2.
        /// </summary>
        Non,
        AsOption,
        Alone,
    }

    public enum DataShape
    {
        /// <summary>
        /// Values come only from order, so removing any entry, including those named _unused, would
        /// change the value of every later entry.
        /// </summary>
        Non,
        As_Program,
        As_Data,
        Nenpinavi_Program,
        As_SupportContent,
        Flesty_Program,
        Designer_Program,
        Reform_Program,
        As_Tx_Origin,
        As_Tx_Tategu_All,
        As_Tx_Tategu_Asahitostem_unused,
        As_Tx_Tategu_Noda_unused,
        As_Tx_Tategu_Sankyo_unused,
        As_Tx_Nichiha,
        As_Tx_Ykkap_unused,
        As_Tx_Karimoku_unused,
        As_Tx_Matusita_unused,
        As_Tx_Shikoku_unused,
        As_Tx_Sankyo_unused,
        As_Tx_Lixil,
        As_Tx_Noda,
        As_Tx_Asahitostem,
        As_Tx_Asahikasei,
        As_Tx_Kmew,
        As_Tx_Toray,
        As_Tx_Ig,
        As_Tx_Konoshima,
        As_Tx_Sincol,
        As_Tx_Owens,
        As_Tx_Nisshin,
        As_Tx_Tsuruya,
        As_Tx_Sangetsu,
        As_Pt_Origin,
        As_Pt_Speed,
        As_Pt_Web,
        As_Pt_Lixil,
        As_Pt_Panasonic,
        As_Pt_Toto,
        As_Pt_Ykkap_unused,
        As_Pt_Nichiha_unused,
        As_Pt_Shikoku_unused,
        As_Pt_Mutenka_unused,
        As_Tx_Tategu_Mutenka,
        As_Tx_Mutenka_unused,
        As_Trial,
        Nenpinavi_Trial,
        MyHomePalette_Program,
        Rf_Tx_Tategu_All,
        Rf_Tx_Nichiha,
        Rf_Tx_Lixil,
        Rf_Tx_Noda,
        Rf_Tx_Asahitostem,
        Rf_Tx_Asahikasei,
        Rf_Tx_Kmew,
        Rf_Tx_Toray,
        Rf_Tx_Ig,
        Rf_Tx_Konoshima,
        Rf_Tx_Sincol,
        Rf_Tx_Nisshin,
        Rf_Tx_Tsuruya,
        Rf_Tx_Sangetsu,
        Mhp_Tx_Tategu_All,
        Mhp_Tx_Nichiha,
        Mhp_Tx_Lixil,
        Mhp_Tx_Noda,
        Mhp_Tx_Asahitostem,
        Mhp_Tx_Asahikasei,
        Mhp_Tx_Kmew,
        Mhp_Tx_Toray,
        Mhp_Tx_Ig,
        Mhp_Tx_Konoshima,
        Mhp_Tx_Sincol,
        Mhp_Tx_Nisshin,
        Mhp_Tx_Tsuruya,
        Mhp_Tx_Sangetsu,
        AsVr_Program,
        As_Tx_WoodOne,
        Rf_Tx_WoodOne,
        Mhp_Tx_WoodOne,
        As_Pt_Cleanup,
        As_Tx_WillBe,
        Rf_Tx_WillBe,
        Mhp_Tx_WillBe,
        As_Pt_Takarastandard,
        Vray_Server_Program,
        AsCloud_Program,
        As_Tx_Daiken,
        Rf_Tx_Daiken,
        Mhp_Tx_Daiken,
        As_Tx_Sankyo,
        Rf_Tx_Sankyo,
        Mhp_Tx_Sankyo,
        As_Pt_Kmew,
        As_Tx_Panasonic,
        ixneren_success_Program,
        As_Tx_IKUTA,
        As_Tx_Tokiwa,
        As_Tx_EIDAI,
        As_Tx_AICA,
        As_Tx_Tategu_YKKAP,
        As_Tx_Tategu_LIXIL,
        As_Tx_Tategu_Panasonic,
        As_Tx_Tategu_WOODONE,
        As_Tx_Tategu_SANKYO,
        As_Tx_Tategu_NODA,
        As_Tx_Tategu_DAIKEN,
        As_Tx_Tategu_EIDAI,
        As_Pt_FUJIF,
        AsSmartViewer_Program,
    }

    /// <summary>
    /// 都道府県
    /// </summary>
    public enum Prefecture
    {
        /// <summary>
        /// 47 members with values 0 to 46 in declaration order.
        /// </summary>
        北海道,//Hokkaido
        青森県,
        岩手県,
        宮城県,
        秋田県,//Akita
        山形県,
        福島県,
        茨城県,
        栃木県,
        群馬県,
        埼玉県,//Saitama
        千葉県,//Chiba
        東京都,
        神奈川県, //Kanagawa
        新潟県,
        富山県,
        石川県,
        福井県,
        山梨県,
        長野県,
        岐阜県,
        静岡県,
        愛知県,//Aichi
        三重県,
        滋賀県, //Shiga
        京都府,
        大阪府,
        兵庫県,//Hyogo
        奈良県,
        和歌山県,
        鳥取県,
        島根県,
        岡山県,//Okayama
        広島県,
        山口県, //Yamaguchi
        徳島県,
        香川県,
        愛媛県,
        高知県,
        福岡県,
        佐賀県,
        長崎県,
        熊本県,
        大分県,
        宮崎県,
        鹿児島県,
        沖縄県,//Okinawa
    }

    /// <summary>
    /// インストールモード
    /// </summary>
    public enum InstallMode { Non, New, Update, Repair, LicenseUpdate }

    /// <summary>
    /// Online is 0 and Offline is 1.
    /// </summary>
    public enum NetConnectionType { Online, Offline }

    /// <summary>
    /// Uninstaller passes Uninstall to Log.InitUserInfo.
    /// </summary>
    public enum LogType { Non, Install, Update, Repair, ConfigChange, Uninstall, AutoUpdate, LicenseUpdate, }

    /// <summary>
    /// Members ending in _ST and _EN come in pairs, each _ST directly before its _EN.
    /// </summary>
    public enum LogEvent { Non, DL_ST, DL_EN, EX_ST, EX_EN, ALL_ST, ALL_EN, AD_SETTING_ST, AD_SETTING_EN, AD_BUKEN_ST, AD_BUKEN_EN, AD_BUKENSKIP_ST, AD_BUKENSKIP_EN, STEP, }

    public enum StepShape
    {
        /// <summary>
        /// Non is 0, and End is 9.
        /// </summary>
        Non,
        Start,
        Extract,
        AsUserData,
        AsBackUp,
        PremagiUserData,
        FlestyUserData,
        MyhomePaletteUserData,
        SaveInstallData,
        End,
    }

    public enum ExitCode
    {
        /// <summary>
        /// Values 0 to 5 in order.
        /// </summary>
        Non,
        Start,
        Skip,
        Error,
        Fail,
        Update,
    }

    /// <summary>
    /// 端末アカウント ファイル一覧
    /// </summary>
    public enum AD1SettingDir
    {
        /// <summary>
        /// Member names are the folder names shown in the trailing comments; 凡例 and TEMPLATE both
        /// hold drawing legends, in the old and current layout.
        /// </summary>
        PATTERN,　                           //パターン   
        SIAGE,                               //壁種別画像   
        BACKGND,                             //背景画像   
        DATA_3D,                             //３Ｄデータ   
        SETTING,                             //設定   
        TEMPLATE,                            //図面凡例   
        凡例,                                //図面凡例(旧配置)
        作成図面,                            //作成図面   
        EXES,　                              //EXE   
        PARTS,　                             //用具データ
        PARTSBMP,                            //用具画像
    }
}

namespace InsMan.InsPage
{
    /// <summary>
    /// Delegate types for page navigation: PageChangeDelegate takes a page number, the others take
    /// nothing and return nothing.
    /// </summary>
    public delegate void PageChangeDelegate(int pageNo);
    public delegate void NextPageDelegate();
    public delegate void PrevPageDelegate();
    public delegate void ClosePageDelegate();
    public delegate void HiddenPageDelegate();

    public delegate void HomeDelegate();
    public delegate void ShutdownDelegate();
}
