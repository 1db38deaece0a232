namespace WebBkAccess
{
    /// <summary>
    /// 起動モード。Program.GetProgramMode が起動引数から一つ選ぶ。
    /// </summary>
    internal enum ProgramMode
    {
        UploadPlan,                 // 引数なし: 物件管理からプランデータのアップロード
        UploadPlanBs,               // /bs : 物件選択からプランデータのアップロード
        ExportPlan,                 // /ep : プランエクスポート
        DownloadPlanWebBk,          // /wd : プランデータのダウンロード（IxnerenDrive起動）
        UploadPlanWebBk,            // /wu : プランデータのアップロード（IxnerenDrive終了）
        Download3DD,                // /3DD: 他物件配置
        BackupPlan,                 // /bk : プランデータのバックアップ
        CheckNetwork,               // /ck : ネットワーク接続チェック
        DownloadDeliverable,        // /dd : 成果物ダウンロード
        UploadDeliverable,          // /ud : 成果物アップロード
        FileOverwriteDeliverable,   // /ow : 成果物上書き保存
        UpdateEditId,               // /ue : 成果物編集者変更
        OpenPrb,                    // /op : WEBテンプレート表示
    }
}
