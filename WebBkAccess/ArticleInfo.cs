namespace WebBkAccess
{
    /// <summary>
    /// アップロード先の施主（Web物件）。施主名コンボボックスは name を表示し id を値とする。
    /// </summary>
    internal class ArticleInfo
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
