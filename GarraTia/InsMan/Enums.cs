/*
 * Declares the integer-backed enums that the installer shares; none of it runs. Every member has
 * an explicit value, so reordering or removing members leaves the other numbers unchanged. Any int
 * casts to these types without error, even one that matches no member. UpdateWindow reads
 * ProductShape to choose what it does: it kills CmnMenu processes for Reform and MyHomePalette,
 * and it shows two version lines for AsCloud. It also passes InstallMode.Update to the free-space
 * check.
 */
namespace InsMan
{
    /// <summary>
    /// There is no Non member, so default(AD1SettingDir) and any unset field of this type read as
    /// PATTERN (0).
    /// </summary>
    public enum AD1SettingDir
    {
        PATTERN = 0,
        SIAGE = 1,
        BACKGND = 2,
        DATA_3D = 3,
        SETTING = 4,
        TEMPLATE = 5,
        凡例 = 6,
        作成図面 = 7,
        EXES = 8,
        PARTS = 9,
        PARTSBMP = 10,
    }

    /// <summary>
    /// Member names are the text that ToString and Enum.Parse use, so renaming a member such as
    /// path or id changes its string form even though its number stays the same.
    /// </summary>
    public enum CommandKey
    {
        UpdateProductId = 0,
        UpdatePath = 1,
        UpdateProcessId = 2,
        UninstallProductId = 3,
        OwnUpdateProcessId = 4,
        TmpInstaller = 5,
        d = 6,
        id = 7,
        path = 8,
        AutoUpdateId = 9,
        RenewalProductId = 10,
        RenewalProcessId = 11,
        NotifyPath = 12,
        localVer = 13,
    }

    /// <summary>
    /// Values run without gaps from 0 to 108. The _unused members still hold their numbers, so a
    /// new member takes 109 rather than reusing one of them, which keeps each number meaning one
    /// name.
    /// </summary>
    public enum DataShape
    {
        Non = 0,
        As_Program = 1,
        As_Data = 2,
        Nenpinavi_Program = 3,
        As_SupportContent = 4,
        Flesty_Program = 5,
        Designer_Program = 6,
        Reform_Program = 7,
        As_Tx_Origin = 8,
        As_Tx_Tategu_All = 9,
        As_Tx_Tategu_Asahitostem_unused = 10,
        As_Tx_Tategu_Noda_unused = 11,
        As_Tx_Tategu_Sankyo_unused = 12,
        As_Tx_Nichiha = 13,
        As_Tx_Ykkap_unused = 14,
        As_Tx_Karimoku_unused = 15,
        As_Tx_Matusita_unused = 16,
        As_Tx_Shikoku_unused = 17,
        As_Tx_Sankyo_unused = 18,
        As_Tx_Lixil = 19,
        As_Tx_Noda = 20,
        As_Tx_Asahitostem = 21,
        As_Tx_Asahikasei = 22,
        As_Tx_Kmew = 23,
        As_Tx_Toray = 24,
        As_Tx_Ig = 25,
        As_Tx_Konoshima = 26,
        As_Tx_Sincol = 27,
        As_Tx_Owens = 28,
        As_Tx_Nisshin = 29,
        As_Tx_Tsuruya = 30,
        As_Tx_Sangetsu = 31,
        As_Pt_Origin = 32,
        As_Pt_Speed = 33,
        As_Pt_Web = 34,
        As_Pt_Lixil = 35,
        As_Pt_Panasonic = 36,
        As_Pt_Toto = 37,
        As_Pt_Ykkap_unused = 38,
        As_Pt_Nichiha_unused = 39,
        As_Pt_Shikoku_unused = 40,
        As_Pt_Mutenka_unused = 41,
        As_Tx_Tategu_Mutenka = 42,
        As_Tx_Mutenka_unused = 43,
        As_Trial = 44,
        Nenpinavi_Trial = 45,
        MyHomePalette_Program = 46,
        Rf_Tx_Tategu_All = 47,
        Rf_Tx_Nichiha = 48,
        Rf_Tx_Lixil = 49,
        Rf_Tx_Noda = 50,
        Rf_Tx_Asahitostem = 51,
        Rf_Tx_Asahikasei = 52,
        Rf_Tx_Kmew = 53,
        Rf_Tx_Toray = 54,
        Rf_Tx_Ig = 55,
        Rf_Tx_Konoshima = 56,
        Rf_Tx_Sincol = 57,
        Rf_Tx_Nisshin = 58,
        Rf_Tx_Tsuruya = 59,
        Rf_Tx_Sangetsu = 60,
        Mhp_Tx_Tategu_All = 61,
        Mhp_Tx_Nichiha = 62,
        Mhp_Tx_Lixil = 63,
        Mhp_Tx_Noda = 64,
        Mhp_Tx_Asahitostem = 65,
        Mhp_Tx_Asahikasei = 66,
        Mhp_Tx_Kmew = 67,
        Mhp_Tx_Toray = 68,
        Mhp_Tx_Ig = 69,
        Mhp_Tx_Konoshima = 70,
        Mhp_Tx_Sincol = 71,
        Mhp_Tx_Nisshin = 72,
        Mhp_Tx_Tsuruya = 73,
        Mhp_Tx_Sangetsu = 74,
        AsVr_Program = 75,
        As_Tx_WoodOne = 76,
        Rf_Tx_WoodOne = 77,
        Mhp_Tx_WoodOne = 78,
        As_Pt_Cleanup = 79,
        As_Tx_WillBe = 80,
        Rf_Tx_WillBe = 81,
        Mhp_Tx_WillBe = 82,
        As_Pt_Takarastandard = 83,
        Vray_Server_Program = 84,
        AsCloud_Program = 85,
        As_Tx_Daiken = 86,
        Rf_Tx_Daiken = 87,
        Mhp_Tx_Daiken = 88,
        As_Tx_Sankyo = 89,
        Rf_Tx_Sankyo = 90,
        Mhp_Tx_Sankyo = 91,
        As_Pt_Kmew = 92,
        As_Tx_Panasonic = 93,
        madric_success_Program = 94,
        As_Tx_IKUTA = 95,
        As_Tx_Tokiwa = 96,
        As_Tx_EIDAI = 97,
        As_Tx_AICA = 98,
        As_Tx_Tategu_YKKAP = 99,
        As_Tx_Tategu_LIXIL = 100,
        As_Tx_Tategu_Panasonic = 101,
        As_Tx_Tategu_WOODONE = 102,
        As_Tx_Tategu_SANKYO = 103,
        As_Tx_Tategu_NODA = 104,
        As_Tx_Tategu_DAIKEN = 105,
        As_Tx_Tategu_EIDAI = 106,
        As_Pt_FUJIF = 107,
        AsSmartViewer_Program = 108,
    }

    /// <summary>
    /// There is no Non member, so the default of this type is CPU (0).
    /// </summary>
    public enum EnterpriseShape
    {
        CPU = 0,
        SHN = 1,
    }

    /// <summary>
    /// Non is 0, the default of the type, so an ExitCode that was never assigned reads as Non
    /// rather than Start, Skip or Error.
    /// </summary>
    public enum ExitCode
    {
        Non = 0,
        Start = 1,
        Skip = 2,
        Error = 3,
    }

    /// <summary>
    /// New to LicenseUpdate use 1 to 4, while LogType uses 1 to 7. Casting between the two maps New
    /// (1) to Install and keeps Update (2) and Repair (3), but InstallMode.LicenseUpdate (4)
    /// becomes LogType.ConfigChange.
    /// </summary>
    public enum InstallMode
    {
        Non = 0,
        New = 1,
        Update = 2,
        Repair = 3,
        LicenseUpdate = 4,
    }

    /// <summary>
    /// Each _ST member is odd and its _EN partner is the next number, for example DL_ST 1 with
    /// DL_EN 2, and AD_BUKENSKIP_ST 11 with AD_BUKENSKIP_EN 12. STEP (13) has no pair.
    /// </summary>
    public enum LogEvent
    {
        Non = 0,
        DL_ST = 1,
        DL_EN = 2,
        EX_ST = 3,
        EX_EN = 4,
        ALL_ST = 5,
        ALL_EN = 6,
        AD_SETTING_ST = 7,
        AD_SETTING_EN = 8,
        AD_BUKEN_ST = 9,
        AD_BUKEN_EN = 10,
        AD_BUKENSKIP_ST = 11,
        AD_BUKENSKIP_EN = 12,
        STEP = 13,
    }

    public enum LogType
    {
        Non = 0,
        Install = 1,
        Update = 2,
        Repair = 3,
        ConfigChange = 4,
        Uninstall = 5,
        AutoUpdate = 6,
        LicenseUpdate = 7,
    }

    /// <summary>
    /// Online is 0, so the default of this type is Online.
    /// </summary>
    public enum NetConnectionType
    {
        Online = 0,
        Offline = 1,
    }

    public enum OptionInstall
    {
        Non = 0,
        AsOption = 1,
        Alone = 2,
    }

    /// <summary>
    /// Forty-seven members are numbered 0 to 46 in the listed order. The default is 北海道 (0), and an
    /// int outside 0 to 46 casts without error but matches no name.
    /// </summary>
    public enum Prefecture
    {
        北海道 = 0,
        青森県 = 1,
        岩手県 = 2,
        宮城県 = 3,
        秋田県 = 4,
        山形県 = 5,
        福島県 = 6,
        茨城県 = 7,
        栃木県 = 8,
        群馬県 = 9,
        埼玉県 = 10,
        千葉県 = 11,
        東京都 = 12,
        神奈川県 = 13,
        新潟県 = 14,
        富山県 = 15,
        石川県 = 16,
        福井県 = 17,
        山梨県 = 18,
        長野県 = 19,
        岐阜県 = 20,
        静岡県 = 21,
        愛知県 = 22,
        三重県 = 23,
        滋賀県 = 24,
        京都府 = 25,
        大阪府 = 26,
        兵庫県 = 27,
        奈良県 = 28,
        和歌山県 = 29,
        鳥取県 = 30,
        島根県 = 31,
        岡山県 = 32,
        広島県 = 33,
        山口県 = 34,
        徳島県 = 35,
        香川県 = 36,
        愛媛県 = 37,
        高知県 = 38,
        福岡県 = 39,
        佐賀県 = 40,
        長崎県 = 41,
        熊本県 = 42,
        大分県 = 43,
        宮崎県 = 44,
        鹿児島県 = 45,
        沖縄県 = 46,
    }

    /// <summary>
    /// Values 0 to 12 are contiguous and CpuInfo jumps to 100, so a loop or range check over 0 to
    /// 12 leaves CpuInfo out.
    /// </summary>
    public enum ProductShape
    {
        Non = 0,
        As = 1,
        Nenpinavi = 2,
        Flesty = 3,
        Designer = 4,
        Reform = 5,
        MyHomePalette = 6,
        AsVR = 7,
        VRayServer = 8,
        AsCloud = 9,
        MadricDrive = 10,
        madricsuccess = 11,
        smartviewer = 12,
        CpuInfo = 100,
    }

    /// <summary>
    /// Program is 0, so the default of this type is Program, not All.
    /// </summary>
    public enum RepairMode
    {
        Program = 0,
        All = 1,
    }

    /// <summary>
    /// Members are numbered in list order from Start (1) to End (9), so numeric comparison follows
    /// that order, for example Extract (2) &lt; SaveInstallData (8).
    /// </summary>
    public enum StepShape
    {
        Non = 0,
        Start = 1,
        Extract = 2,
        AsUserData = 3,
        AsBackUp = 4,
        PremagiUserData = 5,
        FlestyUserData = 6,
        MyhomePaletteUserData = 7,
        SaveInstallData = 8,
        End = 9,
    }

    public enum WebAPI
    {
        App = 0,
        Installation = 1,
        Module = 2,
        TreeInfo = 3,
        Update = 4,
        Log = 5,
        License = 6,
        Maintenance = 7,
        ReleaseNotes = 8,
        PRInfo = 9,
        NewFeatureNotes = 10,
        AsCloudRegistCompanyInfo = 11,
        AsCloudUpdate = 12,
        AsCloudSupportedInfo = 13,
    }

    /// <summary>
    /// Values run from 0 to 15 and then jump to 100 to 111, leaving 16 to 99 with no name, so
    /// Enum.IsDefined returns false for any of them.
    /// </summary>
    public enum WebLiProductShape
    {
        Non = 0,
        GOLDENRIVER土木 = 1,
        MADRICAD1 = 2,
        MADRICAD1体験版 = 3,
        MadricEcoNavi = 4,
        MadricEcoNavi体験版 = 5,
        PRESENMAGIC = 6,
        生活産業研究所太陽光パネル配置 = 7,
        生活産業研究所製品 = 8,
        Revo = 9,
        DiffX = 10,
        非住宅モデル建物法申請支援ツール = 11,
        ACSYS = 12,
        ACSYSマルチパース = 13,
        ACSYSLCC = 14,
        非住宅モデル建物法申請支援ツール体験版 = 15,
        MADRICAs = 100,
        みつもりフレスティ = 101,
        建もの燃費ナビ = 102,
        ReformSimulation = 103,
        Asデザイナー = 104,
        マイホームパレット = 105,
        MADRICAs体験版 = 106,
        建もの燃費ナビ体験版 = 107,
        As3DPlayer = 108,
        AsVR = 109,
        物件管理クラウド = 110,
        madricsuccess = 111,
    }
}
