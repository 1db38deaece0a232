/*
 * Sorts ListView rows by the text of one column, read as a string, a number or a date-time, and
 * reverses the result for descending order. The Column setter also works as a click handler:
 * assigning the column that is already selected flips Ascending and Descending, so a caller can
 * set Column on each header click and then re-sort. A per-column mode array, when it is set and
 * long enough, overrides Mode at every comparison.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace WebBkAccess
{
    /// <summary>
    /// ListViewItemComparer の概要の説明です。
    /// </summary>
    public class ListViewItemComparer : IComparer
    {
        public enum ComparerMode
        {
            String,		//文字列として比較
            Numeric,	//数値として比較
            DateTime	//日付・時刻として比較
        }

        /// <summary>
        /// Index into each item's SubItems, so every compared item needs at least this many
        /// sub-items plus one.
        /// </summary>
        private int _column;
        private SortOrder _order;
        private ComparerMode _mode;

        //列ごとのタイプ
        private ComparerMode[] _columnModes;

        /// <summary>
        /// 比較する列番号を返す
        /// </summary>
        public int Column
        {
            set
            {
                // Example: with column 2 and Ascending, setting 2 again gives Descending, while
                // setting 3 keeps the order and moves to column 3. SortOrder.None stays None.
                if (_column == value)
                {
                    //同じ列が再クリックされた時はソート順序を反転する
                    if (_order == SortOrder.Ascending)
                    {
                        _order = SortOrder.Descending;
                    }
                    else if (_order == SortOrder.Descending)
                    {
                        _order = SortOrder.Ascending;
                    }
                }
                _column = value;
            }
            get { return _column; }
        }

        //ソート順序の取得/設定
        public SortOrder Order
        {
            get { return _order; }
            set { _order = value; }
        }

        //列の比較タイプの取得/設定
        public ComparerMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        //個々の列のComparerModeの設定
        public ComparerMode[] ColumnModes
        {
            set { _columnModes = value; }
        }

        public ListViewItemComparer(int col, SortOrder ord, ComparerMode cmod)
        {
            _column = col;
            _order = ord;
            _mode = cmod;
        }

        public ListViewItemComparer()
        {
            _column = 0;
            _order = SortOrder.Ascending;
            _mode = ComparerMode.String;
        }

        //xがyより小さいときは-1、大きいときは1、同じときは0を返す
        public int Compare(object x, object y)
        {
            //ソートしない時
            if (_order == SortOrder.None)
            {
                // Returning 0 for every pair makes all items compare equal, so the sort leaves no
                // defined order.
                return 0;
            }

            int result = 0;
            ListViewItem itemx = (ListViewItem)x;
            ListViewItem itemy = (ListViewItem)y;

            //列ごとのComparerModeを設定
            if (_columnModes != null && _columnModes.Length > _column)
            {
                // This writes into _mode, so Mode afterwards reads the mode of the last column
                // compared. When the array is shorter, columns past its end use whatever Mode
                // currently holds.
                _mode = _columnModes[_column];
            }

            //比較
            switch (_mode)
            {
                case ComparerMode.String:
                    //文字列として比較
                    result = String.Compare(itemx.SubItems[_column].Text, itemy.SubItems[_column].Text);
                    break;
                case ComparerMode.Numeric:
                    //数値として比較
                    double dbx = 0.0;
                    double dby = 0.0;
                    // A failed parse leaves 0, so non-numeric text sorts as if it were "0": for
                    // example, "abc" ties with "0" and sorts below "5".
                    double.TryParse(itemx.SubItems[_column].Text, out dbx);
                    double.TryParse(itemy.SubItems[_column].Text, out dby);
                    result = dbx.CompareTo(dby);
                    break;
                case ComparerMode.DateTime:
                    //日付・時刻として比較
                    DateTime dtx;
                    // A failed parse yields DateTime.MinValue, so unparseable text sorts before
                    // any real date in ascending order. Parsing follows the current culture.
                    DateTime.TryParse(itemx.SubItems[_column].Text, out dtx);
                    DateTime dty;
                    DateTime.TryParse(itemy.SubItems[_column].Text, out dty);
                    result = DateTime.Compare(dtx, dty);
                    break;
                default:
                    break;
            }
            //比較結果を反転する
            if (_order == SortOrder.Descending)
            {
                // Negating after the mode switch makes descending order the exact reverse of
                // ascending for every mode.
                result = -result;
            }

            return result;
        }
    }
}
