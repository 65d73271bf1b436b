/*
 * Builds a palette at a given screen position from one button per colour, laid out in rows of
 * ColumnCount, with an optional full-width button above them. Each button's Tag carries its
 * colour, and one shared click handler copies that Tag into m_Color and ends the dialog with OK.
 * Esc ends the dialog with Cancel and leaves the colour that was passed in. The caller reads Color
 * after ShowDialog returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalteren.ZalbeRo
{
	/// <summary>
	/// A small borderless palette shown below a ColorButton: a grid of colours and, when asked
	/// for, a top button that chooses no colour (Color.Empty). Color holds the choice; the dialog
	/// ends with OK on a choice and Cancel on Esc.
	/// </summary>
	internal class ColorPaletteDialog : Form
	{
		/// <summary>
		/// Keep the count a multiple of ColumnCount, because the client height divides by it with
		/// integer division; 40 colours give five full rows.
		/// </summary>
		private static readonly Color[] m_Colors = new Color[]
		{
			Color.Black, Color.Brown, Color.Olive, Color.DarkGreen, Color.Teal, Color.Navy, Color.Indigo, Color.DimGray,
			Color.DarkRed, Color.OrangeRed, Color.Gold, Color.Green, Color.DarkCyan, Color.Blue, Color.SlateBlue, Color.Gray,
			Color.Red, Color.Orange, Color.YellowGreen, Color.SeaGreen, Color.Turquoise, Color.RoyalBlue, Color.Purple, Color.DarkGray,
			Color.Magenta, Color.Goldenrod, Color.Yellow, Color.Lime, Color.Cyan, Color.DeepSkyBlue, Color.Plum, Color.Silver,
			Color.Pink, Color.Tan, Color.LightYellow, Color.LightGreen, Color.LightCyan, Color.LightSkyBlue, Color.Lavender, Color.White
		};
		private const int ColumnCount = 8;
		private const int CellSize = 18;

		private Color m_Color;

		public ColorPaletteDialog(int x, int y, Color color, bool showTopButton, string topButtonText)
		{
			m_Color = color;

			this.FormBorderStyle = FormBorderStyle.None;
			this.StartPosition = FormStartPosition.Manual;
			this.Location = new System.Drawing.Point(x, y);
			this.ShowInTaskbar = false;
			// KeyPreview lets the form see Esc before the focused button does.
			this.KeyPreview = true;
			this.KeyDown += new KeyEventHandler(ColorPaletteDialog_KeyDown);

			int top = 2;
			if (showTopButton)
			{
				Button btnTop = new Button();
				btnTop.Text = topButtonText;
				btnTop.Location = new System.Drawing.Point(2, top);
				btnTop.Size = new System.Drawing.Size(ColumnCount * CellSize, 22);
				btnTop.Tag = Color.Empty;
				btnTop.Click += new EventHandler(ColorChosen);
				this.Controls.Add(btnTop);
				// The offset of 24 is the 22-pixel button plus a 2-pixel gap, so the grid starts
				// below the button.
				top += 24;
			}

			for (int i = 0; i < m_Colors.Length; i++)
			{
				Button btnColor = new Button();
				btnColor.FlatStyle = FlatStyle.Flat;
				btnColor.BackColor = m_Colors[i];
				// For example, i = 13 gives column 5 and row 1, so x = 2 + 90 = 92 and y = top +
				// 18.
				btnColor.Location = new System.Drawing.Point(2 + (i % ColumnCount) * CellSize, top + (i / ColumnCount) * CellSize);
				btnColor.Size = new System.Drawing.Size(CellSize, CellSize);
				btnColor.Tag = m_Colors[i];
				btnColor.Click += new EventHandler(ColorChosen);
				this.Controls.Add(btnColor);
			}

			// With the top button the size is 8 × 18 + 4 = 148 wide and 26 + 5 × 18 + 2 = 118
			// high; without it, the height is 94.
			this.ClientSize = new System.Drawing.Size(ColumnCount * CellSize + 4, top + (m_Colors.Length / ColumnCount) * CellSize + 2);
		}

		public Color Color
		{
			get { return m_Color; }
		}

		private void ColorChosen(object sender, EventArgs e)
		{
			// Both kinds of button created in the constructor store a Color in Tag, so this cast
			// holds for every sender.
			m_Color = (Color)((Control)sender).Tag;
			this.DialogResult = DialogResult.OK;
		}

		private void ColorPaletteDialog_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				this.DialogResult = DialogResult.Cancel;
		}
	}
}
