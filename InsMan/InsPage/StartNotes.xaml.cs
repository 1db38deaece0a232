/*
 * Notice page shown before installing; its text is fixed, so it is set in the constructor rather
 * than on Loaded.
 */
namespace InsMan.InsPage
{
    /// <summary>
    /// インストールを始める前の注意
    /// </summary>
    public partial class StartNotes : InsPageBase
    {
        public StartNotes()
        {
            InitializeComponent();
            NotesText.Text = $"{Cmn.Config.GetProductName(ProductShape.IxnerenDrive)}をインストールします。\n\n"
                + "インストールの前に、起動中のアプリケーションを終了してください。\n"
                + "続けるには「次へ」を押してください。";
        }
    }
}
