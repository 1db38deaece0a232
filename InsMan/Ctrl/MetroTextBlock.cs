namespace InsMan.Ctrl
{
    /// <summary>
    /// 更新画面の文字表示(TextBlock)
    /// </summary>
    public class MetroTextBlock : System.Windows.Controls.TextBlock
    {
    }
}
