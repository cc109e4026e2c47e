/*
 * Draws each cell's value as plain text that cannot be edited. The text follows the column's
 * alignment and uses the grid's selection colours when the row is the current row.
 */
using System.Drawing;
using System.Windows.Forms;

namespace HISClinic.UIProcess.ColumnStyles
{
	//扩展DataGridTextBoxColumn 类
	//只读显示文本列
	public class DataGridTextBoxColumnEx:DataGridTextBoxColumn
	{
		public DataGridTextBoxColumnEx()
		{
		}
		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
		{
			//不做任何处理 使列不可编辑
		}
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
		{
			object Value = this.GetColumnValueAtRow(source,rowNum);
	
			// A DBNull cell gives an empty string here, so missing database values show as blank
			// text.
			string  Str = Value.ToString();
	
			#region 格式化内容

			StringFormat ColumnTextFormat = new StringFormat();

			// An alignment that matches no case keeps the StringFormat default, Near, which draws
			// the text left-aligned.
			switch (this.Alignment)
			{
				case HorizontalAlignment.Left:   
					ColumnTextFormat.Alignment = StringAlignment.Near;
					break;
				case HorizontalAlignment.Right:
					ColumnTextFormat.Alignment = StringAlignment.Far;
					break;
				case HorizontalAlignment.Center:
					ColumnTextFormat.Alignment = StringAlignment.Center;
					break;
				default:
					break;
			}

			#endregion

			#region 绘制格式后的内容

			// Inset by 2 pixels from the top-left, ending at the cell's right and bottom edges, so
			// the text does not touch the grid lines.
			Rectangle ColumnContentRect = new Rectangle(bounds.Left + 2,bounds.Top + 2,bounds.Width -2 ,bounds.Height -2 );

			// If the grid's current row is 3, only row 3 is filled with SelectionBackColor. Every
			// other row uses the brushes the grid passed in.
			if (rowNum == this.DataGridTableStyle.DataGrid.CurrentRowIndex)
			{
				// These brushes are made for this call and released by the using block. The passed
				// backBrush and foreBrush are left for the caller to dispose.
				using (SolidBrush selectionBack = new SolidBrush(this.DataGridTableStyle.DataGrid.SelectionBackColor),
					selectionFore = new SolidBrush(this.DataGridTableStyle.DataGrid.SelectionForeColor))
				{
					g.FillRectangle(selectionBack,bounds);
					g.DrawString(Str,this.DataGridTableStyle.DataGrid.Font,
						selectionFore,ColumnContentRect,ColumnTextFormat);
				}
			}
			else
			{
				g.FillRectangle(backBrush,bounds);
				g.DrawString(Str,this.DataGridTableStyle.DataGrid.Font,
					foreBrush,ColumnContentRect,ColumnTextFormat);
			}
			ColumnTextFormat.Dispose();
			#endregion
		}
	}
}
