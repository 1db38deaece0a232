/*
 * Shows one checkbox per offered product, all checked at first, and on close collects the checked
 * products into needInstallContentsList. The constructor builds the checkboxes from the list it
 * receives and keeps that same list, so checkbox i stays paired with product i. The button only
 * closes the window; the selection is read in OnClosed, so any way of closing produces it.
 */
namespace InsMan.InsPage
{
    /// <summary>
    /// PRContentsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PRContentsWindow : System.Windows.Window
    {
        public PRContentsWindow(System.Collections.Generic.List<InstallProduct> PRList)
        {
            InitializeComponent();
            InitPRContentsList(PRList);
            prProductList = PRList;
        }

        private void InitPRContentsList(System.Collections.Generic.List<InstallProduct> PRList)
        {
            foreach (var pr in PRList)
            {
                var newCheck = new System.Windows.Controls.CheckBox();
                // Every item starts selected, so closing without changes returns the whole list.
                newCheck.IsChecked = true;
                newCheck.Content = pr.prItemText;
                PRContentsList.Items.Add(newCheck);
            }
        }

        private void GetPRInstallContentsList(out System.Collections.Generic.List<InstallProduct> installContentsList)
        {
            installContentsList = new System.Collections.Generic.List<InstallProduct>();

            var max = prProductList.Count;

            // If the checkbox count differs from the product count, the pairing by index cannot
            // hold and an empty list is returned.
            if (prProductList.Count != PRContentsList.Items.Count)
            {
                return;
            }

            for (int i = 0; i < max; i++)
            {
                // Checkbox i matches prProductList[i] because InitPRContentsList adds them in list
                // order.
                if ((PRContentsList.Items[i] as System.Windows.Controls.CheckBox).IsChecked.Value)
                {
                    installContentsList.Add(prProductList[i]);
                }
            }

        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closing triggers OnClosed, which fills needInstallContentsList.
            this.Close();
        }

        /// <summary>
        /// Empty until the window closes; callers read it after that.
        /// </summary>
        public System.Collections.Generic.List<InstallProduct> needInstallContentsList { get; set; } = new System.Collections.Generic.List<InstallProduct>();
        private System.Collections.Generic.List<InstallProduct> prProductList { get; set; } = new System.Collections.Generic.List<InstallProduct>();


        protected override void OnClosed(System.EventArgs e)
        {
            System.Collections.Generic.List<InstallProduct> installContentsList;

            GetPRInstallContentsList(out installContentsList);

            // Replaces the list on each close, e.g. with three products and the second unchecked,
            // it holds the first and third.
            needInstallContentsList = installContentsList;
        }

    }
}
