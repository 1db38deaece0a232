/*
 * Holds the article and plan identifiers that together mark one plan as a file export target.
 */
namespace WebBkAccess
{
    /// <summary>
    /// ファイルエクスポート対象
    /// </summary>
    class ExportTargetInfo
    {

        public ExportTargetInfo(string article_id, string plan_id)
        {
            this.article_id = article_id;
            this.plan_id = plan_id;
        }

        public string article_id { get; set; }
        public string plan_id { get; set; }
    }
}
