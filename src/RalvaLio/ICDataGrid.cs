/*
 * DataGrid that remembers the current cell. After a sort, or any change made while it lacked
 * keyboard focus, it puts the current cell back where it was unless the mouse made the change. The
 * row and column indexes and a focus flag are shared by the three event handlers. The sort and
 * cell-change handlers defer their work through Dispatcher.BeginInvoke so it runs after the grid
 * has finished updating.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Smart.RalvaLio
{
    /// <summary>
    /// 検索系の画面で使われているデータグリッドを定義します。
    /// </summary>
    public class ICDataGrid : DataGrid
    {
        private int _columnIndex;
        private int _rowIndex;
        /// <summary>
        /// Records whether keyboard focus was inside the grid at the previous current-cell change;
        /// false makes the next change a candidate for restoring.
        /// </summary>
        private bool _hasFocus = true;

        /// <summary>
        /// ICDataGrid クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ICDataGrid()
        {
            CurrentCellChanged += ICDataGrid_CurrentCellChanged;
            DataContextChanged += ICDataGrid_DataContextChanged;
            Sorting += ICDataGrid_Sorting;
        }

        private void ICDataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // New data makes the old position meaningless, so tracking restarts at the first cell
            // with the grid treated as focused.
            _hasFocus = true;
            _columnIndex = 0;
            _rowIndex = 0;
        }

        /// <summary>
        /// ソート前に項目のインデックスを保持する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ICDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // ユーザ操作時のCurrentCellChanged処理内でやるといろいろうまくはたらかないので遅延させている。
            // 遅延させている処理内であれば取れないので、どちらにも入れている。
            Dispatcher.BeginInvoke(new ChangeCurrent(() =>
            {
                UpdateFlagsNowCurrentPosition();
            }));

            // Cleared so the cell changes caused by the sort itself count as not user-driven and
            // get restored.
            _hasFocus = false;
        }

        /// <summary>
        /// 現在選択しているインデックス位置を更新する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ICDataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            if (_hasFocus == false)
            {
                // クロージャを使って状態を保持
                int columnIndex = _columnIndex;
                // Copied into locals so the deferred code uses the position as it is now, even if
                // the fields change before it runs.
                int rowIndex = _rowIndex;

                Dispatcher.BeginInvoke(new ChangeCurrent(() =>
                {
                    // マウスで選択要素が変わった場合
                    // IsMouseOverだとグリッドのサイズを抜けてマウスが移動すると実際のアイテムと別の要素を選んでしまうため
                    // マウスキャプチャで判定している
                    if (IsMouseCaptureWithin)
                    {
                        UpdateFlagsNowCurrentPosition();
                        return;
                    }

                    // マウス以外の操作で選択要素が変わった場合は前に選択してた要素位置へ戻す
                    rowIndex = Math.Min(Items.Count - 1, rowIndex);
                    columnIndex = Math.Min(Columns.Count - 1, columnIndex);
                    
                    // Clamping keeps the old position inside the current data: a remembered row 5
                    // with 3 items becomes row 2, and an empty grid gives -1, so nothing is set.
                    if (rowIndex > -1 && columnIndex > -1)
                    {
                        DataGridCellInfo c = new DataGridCellInfo(Items[rowIndex], Columns[columnIndex]);
                        CurrentCell = c;
                    }
                }));
            }

            // Outside the restore path, a change made with keyboard focus inside the grid is
            // recorded as the new position.
            if (_hasFocus && this.IsKeyboardFocusWithin)
            {
                // 行が追加して現在位置が変わった可能性があるので更新する
                UpdateFlagsNowCurrentPosition();
            }

            // フォーカスがあるかどうかの状態を保持
            _hasFocus = IsKeyboardFocusWithin;

        }

        /// <summary>
        /// 現在の要素位置をフィールドに保持する
        /// </summary>
        private void UpdateFlagsNowCurrentPosition()
        {
            _columnIndex = 0;

            if (null != CurrentColumn)
            {
                // 現在の列位置
                _columnIndex = CurrentColumn.DisplayIndex;
            }

            _rowIndex = 0;
            if (null != Items)
            {
                DataGridCellInfo cell = CurrentCell;
                // IndexOf returns -1 for an item not in Items; that value then fails the -1 check
                // in the restore code, so no cell is set.
                if (cell.Item != null)
                {
                    // 現在の行位置
                    _rowIndex = Items.IndexOf(CurrentCell.Item);
                }
            }
        }

        /// <summary>
        /// グリッドセル位置を変える処理の委譲デリゲートの定義
        /// </summary>
        private delegate void ChangeCurrent();

        #region プロパティ

        /// <summary>
        /// フォーカス先のコントロール名を取得、設定する。
        /// </summary>
        public string ICNextControlName { get; set; }
        #endregion
    }
}
