namespace WebBkAccess
{
    /// <summary>
    /// 呼び出し元へ標準出力で返す処理結果（success / faild / cancel）
    /// </summary>
    internal enum Result
    {
        Success,
        Failed,
        Cancel,
    }
}
