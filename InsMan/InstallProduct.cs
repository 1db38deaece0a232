/*
 * Data types read and written with Newtonsoft.Json by the installer: products to install with
 * their versioned archives, the embedded issuing account, server maintenance and license info, the
 * per-product update-check file and new-feature PDFs. Lowercase property names are the JSON keys
 * as they stand. List and string properties start as empty values, so a key missing from the JSON
 * does not leave them null.
 */
namespace InsMan
{
    /// <summary>
    /// インストールする(した)製品のデータ一式
    /// </summary>
    public class InstallProduct
    {
        public ProductShape ProductIdShape { get; set; }

        /// <summary>
        /// DataShape の番号(サーバーの一覧、インストール記録の1番目の項目)
        /// </summary>
        public int dataId { get; set; }

        /// <summary>
        /// Excluded from JSON so that only dataId is stored; this property just casts it both ways,
        /// e.g. dataId 2 reads as (DataShape)2.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DataShape DataIdShape
        {
            get { return (DataShape)dataId; }
            set { dataId = (int)value; }
        }

        /// <summary>
        /// Starts as an empty list so new instances, and JSON without this key, can be iterated at
        /// once.
        /// </summary>
        public System.Collections.Generic.List<Data> dataList { get; set; } = new System.Collections.Generic.List<Data>();
        public string installTargetDir { get; set; } = string.Empty;
        public string licenseId { get; set; } = string.Empty;

        /// <summary>
        /// 一覧に表示する名前
        /// </summary>
        public string prItemText { get; set; } = string.Empty;
    }

    /// <summary>
    /// データの版
    /// </summary>
    public class Data
    {
        public System.Collections.Generic.List<DataPath> dataPath { get; set; } = new System.Collections.Generic.List<DataPath>();
        public string installVer { get; set; } = string.Empty;
        public bool majorVerUpdate { get; set; }
    }

    /// <summary>
    /// 展開するアーカイブ: 埋め込みリソース名、なければサーバーの Module にあるファイル名
    /// </summary>
    public class DataPath
    {
        public string localPath { get; set; } = string.Empty;

        /// <summary>
        /// 管理者権限でのインストールが要る
        /// </summary>
        public bool IsAdmini { get; set; }
    }

    /// <summary>
    /// インストーラーに埋め込まれた、発行先のアカウント(InsMan.Data.EmbeddedData.json)
    /// </summary>
    public class EmbeddedData
    {
        public string mail { get; set; } = string.Empty;

        public static EmbeddedData Load()
        {
            // Reads JSON compiled into the assembly as a manifest resource; a missing resource
            // gives a null stream, which the StreamReader constructor rejects with an exception.
            using (var stream = typeof(EmbeddedData).Assembly.GetManifestResourceStream("InsMan.Data.EmbeddedData.json"))
            using (var reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
            {
                // Properties absent from the JSON keep their defaults, so mail is empty rather
                // than null.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<EmbeddedData>(reader.ReadToEnd());
            }
        }
    }

    /// <summary>
    /// サーバーメンテナンス情報
    /// </summary>
    public class MaintenanceInfo
    {
        public bool installStop { get; set; }
        public string stopMsg { get; set; } = string.Empty;
    }

    /// <summary>
    /// ライセンスサーバーが返すライセンス情報
    /// </summary>
    public class LiInfo
    {
        public string LicenseId { get; set; } = string.Empty;
        public EnterpriseShape Enterprise { get; set; }
        public string CompanyName { get; set; } = string.Empty;

        /// <summary>
        /// サポート用のライセンス
        /// </summary>
        public bool Support { get; set; }

        /// <summary>
        /// ライセンスで使えるデータ
        /// </summary>
        public System.Collections.Generic.List<DataShape> DataShapes { get; set; } = new System.Collections.Generic.List<DataShape>();
    }

    /// <summary>
    /// 製品のフォルダの日付管理ファイル: オフラインで使う製品か、次にアップデートを確かめる日(なければすぐ)
    /// </summary>
    public class UpdateInfo
    {
        public NetConnectionType netType { get; set; }
        public System.DateTime? nextCheckDay { get; set; }
    }

    /// <summary>
    /// 製品の新機能説明書(版ごとの PDF)
    /// </summary>
    public class NewFeatureNoteData
    {
        public ProductShape productShape { get; set; }
        public System.Collections.Generic.List<PdfData> pdfDataList { get; set; } = new System.Collections.Generic.List<PdfData>();
    }

    public class PdfData
    {
        public string pdfVer { get; set; } = string.Empty;
        public string pdfUrl { get; set; } = string.Empty;
    }

    /// <summary>
    /// インストールで上書きする端末アカウントのフォルダ
    /// </summary>
    public class OverwriteADPaths : System.Collections.Generic.List<AD1SettingDir>
    {
    }
}
