using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace HISClinic.UIProcess.ColumnStyles
{
	//扩展DataGridBoolColumn 类
	//按照Translation表显示Bool列的值
	public class DataGridBoolColumnEx:DataGridBoolColumn
	{
		/// <summary>
		/// Maps a cell value to the text shown for it; while empty the base check box painting is
		/// used.
		/// </summary>
		private Hashtable _Translation;

		public Hashtable Translation
		{
			get{return this._Translation;}
		}
		public DataGridBoolColumnEx()
		{
			this._Translation = new Hashtable();
		}

		/// <summary>
		/// Left empty so the column never opens an editor.
		/// </summary>
		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
		{
			//不做任何处理 使列不可编辑
		}
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
		{
			// Only an empty table falls back to the base check box; once filled, a value with no
			// entry, or a null cell, shows as blank text.
			if(this._Translation.Count>0)
			{
			object Value = GetColumnValueAtRow(source,rowNum);
			string  Str = Value == null ? "" : System.Convert.ToString(this._Translation[Value]);

			#region 格式化内容

			StringFormat ColumnTextFormat = new StringFormat();

			// Maps the column alignment onto the string format; other values keep the default near
			// alignment.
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

			// The current row is painted by hand in the grid's selection colours, since this
			// override replaces the base painting.
			if (rowNum == this.DataGridTableStyle.DataGrid.CurrentRowIndex)
			{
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
			else
			{
				base.Paint(g,bounds,source,rowNum,backBrush,foreBrush,alignToRight);
			}
			
		}
	}
}
