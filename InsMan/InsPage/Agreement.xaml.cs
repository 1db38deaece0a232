/*
 * Licence agreement page; moving on goes through InsPageBase's Next and Close handlers.
 */
namespace InsMan.InsPage
{
    /// <summary>
    /// 使用許諾契約。同意にチェックするまで先へ進めない
    /// </summary>
    public partial class Agreement : InsPageBase
    {
        public Agreement()
        {
            InitializeComponent();
        }
    }
}
