using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;


namespace WebBkAccess
{
    /// <summary>
    /// 罫線付きのTreeView
    /// </summary>
    public class TreeViewEx : TreeView
    {
        /// <summary>
        /// Sentinel ImageIndex marking a node that has no image; OnDrawNode and OnAfterCollapse
        /// draw or redraw the dotted line only for nodes carrying this value.
        /// </summary>
        public static readonly int NOIMAGE = -1;

        /// <summary>
        /// TreeViewExクラスのコンストラクタ
        /// </summary>
        public TreeViewEx()
        {
            this.LineColor = SystemColors.GrayText;
        }

        /// <summary>
        /// ダブルクリックで展開・折りたたみを行うのを防止する
        /// </summary>
        /// <param name="message"></param>
        protected override void WndProc(ref Message message)
        {
            if (message.Msg == 0x203) //WM_LBUTTONDBLCLK
            {
                // Swallowing the double-click with a zero result keeps the base TreeView from
                // toggling expand or collapse.
                message.Result = IntPtr.Zero;
                return;
            }
            base.WndProc(ref message);
        }

        /// <summary>
        /// 罫線を描画する
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            // Default drawing must run first so the dotted line is painted over the finished node
            // rather than erased by it.
            e.DrawDefault = true;

            base.OnDrawNode(e);

            if (this.ShowLines && this.ImageList != null && e.Node.ImageIndex == NOIMAGE )
            {
                // The empty image square is sized from the ImageList, so with no ImageList there
                // is nothing to measure and no line is drawn.
                int w = this.ImageList.ImageSize.Width;
                int h = this.ImageList.ImageSize.Height;
                int x = e.Node.Bounds.Left - 3 - (w / 2);   //horizontal screen position of center of empty image square
                int y = (e.Node.Bounds.Top + e.Node.Bounds.Bottom) / 2; //vertical screen position of center of empty image square
                Rectangle rectI = new Rectangle(x, y, 0, 0);
                // Inflating a zero-size rectangle at the centre gives a w by h square; for a 16x16
                // list that is 8 pixels out on each side.
                rectI.Inflate(w / 2, h / 2);

                using (Pen p = new Pen(this.LineColor, 1))
                {
                    p.DashStyle = DashStyle.Dot;
                    // The dot phase is 0 or 1 depending on whether Indent is even, so dots line up
                    // with those drawn for real images.
                    p.DashOffset = this.Indent % 2;  //match indentation of real images, not empty image squares
                    int yDash = y + (this.ItemHeight - rectI.Height) / 2 % 2;  //appears to match horizontal alignment of real images even with odd ItemHeight
                    e.Graphics.DrawLine(p, this.ShowRootLines || e.Node.Level > 0  //OFF: terminate at empty image square; ON: continue to right side of TreeView
                        ? rectI.Left : x - (int)p.DashOffset, yDash, rectI.Right, yDash);
                    // When the node is expanded, a vertical segment runs down to the bottom of its
                    // bounds so child connectors join up.
                    if (!this.CheckBoxes && e.Node.IsExpanded)  //doesn't work well with checkboxes
                    {
                        int yNext = yDash + (int)p.DashOffset;  //match indentation of real images, not empty image squares
                        e.Graphics.DrawLine(p, x, yNext, x, e.Node.Bounds.Bottom);  //continue to bottom of empty image square to prepare for child node(s)
                    }
                }
            }
        }

        /// <summary>
        /// ノードを折りたたんだ時に子ノードの罫線が消えないようにしている
        /// </summary>
        /// <remarks>
        /// OnAfterCollapse(OnAfterExpandも含む)で行われているものと思われる
        /// (OnAfterExpandでは再描画はされていない)
        /// ※CheckBoxes == trueの時に機能しない
        /// </remarks>
        /// <param name="e"></param>
        protected override void OnAfterCollapse(TreeViewEventArgs e)
        {
            base.OnAfterCollapse(e);
            if (!this.CheckBoxes && this.ImageList != null && e.Node.ImageIndex == NOIMAGE )
            {
                // Only the collapsed node's own bounds are repainted, which is enough to restore
                // its dotted line.
                Invalidate(e.Node.Bounds);
            }
        }
    }
}
