/*
 * Warning page shown before an update, reminding the user that the cloud edition must be updated
 * as well.
 */
namespace InsMan.InsPage
{
    /// <summary>
    /// 物件管理（クラウド版）を使っているとき、製品の更新に合わせてクラウド版も更新するよう知らせる
    /// </summary>
    public partial class AsCloudVersionWarning : InsPageBase
    {
        public ProductShape ProductShape { get; set; }
        public string UpdateVer { get; set; }

        public AsCloudVersionWarning()
        {
            InitializeComponent();
            // The text is built on Loaded rather than in the constructor because ProductShape and
            // UpdateVer are assigned after construction.
            Loaded += (sender, e) => WarningText.Text =
                $"{Cmn.Config.GetProductName(ProductShape)}をVer{UpdateVer}に更新します。\n\n"
                + $"{Cmn.Config.GetProductName(ProductShape.AsCloud)}をお使いの場合は、更新の後に{Cmn.Config.GetProductName(ProductShape.AsCloud)}も最新のバージョンに更新してください。";
        }
    }
}
