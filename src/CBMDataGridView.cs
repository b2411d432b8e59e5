/*
 * A DataGridView subclass with fixed default styling that can hide its selection highlight while
 * selection itself still takes place. The Selectable flag is read by two paint-time overrides. Row
 * pre-paint drops the selection background, and cell formatting swaps the selection colors of
 * selected cells. Both checks must stay in step when either one is changed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PrinterCalibration
{
    /// <summary>
    /// カスタムデータグリッドビュー
    /// </summary>
    /// <remarks>
    /// [change point]
    /// 1. 行選択機能の抑止
    /// </remarks>
    public class CBMDataGridView : DataGridView
    {
        #region デザイナで生成されるコード

        private System.ComponentModel.IContainer components = null;
        private DataGridView dataGridView1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(240, 150);
            this.dataGridView1.TabIndex = 0;
            // 
            // CBMDataGridView
            // 
            this.RowTemplate.Height = 21;
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        public CBMDataGridView()
        {
            // Runs first. AutoSizeRowsMode set below then sizes each row to its cells' content, so
            // the 21-pixel template height from the designer is not kept as a fixed height.
            InitializeComponent();

            // パフォーマンスの向上
            this.DoubleBuffered = true;

            // グリッド生成時のデフォルトプロパティの設定
            this.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            this.BackgroundColor = Color.White;
            this.BorderStyle = BorderStyle.Fixed3D;
            this.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.GridColor = SystemColors.Control;
            // Only one cell or row can be selected at a time.
            this.MultiSelect = false;
        }

        # region フラグ管理

        /// <summary> 選択操作を許可するかの是非を表すフラグ</summary>
        bool m_Selectable = true;
        public bool Selectable
        {
            get
            {
                return m_Selectable;
            }
            set
            {
                // Only stores the value and invalidates nothing, so rows already on screen keep
                // their old look until the grid next repaints them.
                m_Selectable = value;
            }
        }
        #endregion

        /// <summary>
        /// 行の描画前に選択背景の描画有無を切り替える
        /// </summary>
        /// <param name="e"></param>
        protected override void OnRowPrePaint(DataGridViewRowPrePaintEventArgs e)
        {
            // Selectableプロパティに従い、行選択を行う/行わないの制御を行う
            if (!this.Selectable)
            {
                // Clears the selection-background bit and keeps every other paint part. The base
                // call that follows raises RowPrePaint with this reduced set.
                e.PaintParts =
                    e.PaintParts & ~DataGridViewPaintParts.SelectionBackground;
            }
            base.OnRowPrePaint(e);
        }

        /// <summary>
        /// Cellの外観をレイアウトする
        /// </summary>
        /// <param name="e"></param>
        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            if (!this.Selectable)
            {
                // Selected cells take the grid's BackgroundColor, not the cell's BackColor, and
                // the grid's ForeColor. This hides the selection colors. Header cells (index -1)
                // are left as they are.
                if (e.ColumnIndex >= 0 && e.RowIndex >= 0 && this[e.ColumnIndex, e.RowIndex].Selected)
                {
                    e.CellStyle.SelectionBackColor = this.BackgroundColor;
                    e.CellStyle.SelectionForeColor = ForeColor;
                }
            }
            base.OnCellFormatting(e);
        }

    }
}
