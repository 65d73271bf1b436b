/*
 * Draws a colour swatch, a small down arrow and an etched divider over the standard button face,
 * and picks the swatch colour from a palette popup. Clicking opens a ColorPaletteDialog just below
 * the button on screen and passes ShowTopButton and TopButtonText to it. Only an OK result changes
 * CenterColor. Mouse enter, leave and up each invalidate the control, so the custom drawing is
 * repeated whenever the button's look changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalteren.ZalbeRo
{
	internal class ColorButton : System.Windows.Forms.Button
	{
		#region properties
		private bool m_ShowTopButton;
		private Color m_CenterColor;

		private string m_TopButtonText = string.Empty;

		#endregion

		public ColorButton()
		{
			Click += new EventHandler(OnClick);
			MouseEnter += new EventHandler(OnMouseEnter);
			MouseLeave += new EventHandler(OnMouseLeave);
			MouseUp += new MouseEventHandler(OnMouseUp);
			Paint += new System.Windows.Forms.PaintEventHandler(ButtonPaint);
		}

		public bool ShowTopButton
		{
			get {return this.m_ShowTopButton;}
			set {this.m_ShowTopButton = value;}
		}

		public string TopButtonText
		{
			get {return this.m_TopButtonText;}
			set {this.m_TopButtonText = value;}
		}
		
		public Color CenterColor
		{
			get {return this.m_CenterColor;}
			set {this.m_CenterColor = value;}
		}

		private void OnMouseEnter(object sender, EventArgs e)
		{
			this.Invalidate();
		}
		private void OnMouseLeave(object sender, EventArgs e)
		{
			this.Invalidate();
		}
		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			this.Invalidate();
		}

		private void ButtonPaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle r = this.ClientRectangle;

			int offset = 4;
			int width = 15;
			// The swatch bar is 15 pixels wide and 4 high, 4 pixels from the left and 8 up from
			// the bottom; on a 23-pixel-high button its outline spans x 4 to 19 and y 15 to 19.
			Rectangle cr = new Rectangle(offset, r.Height - (offset * 2), width, offset);

			SolidBrush b = new SolidBrush(m_CenterColor);
			g.FillRectangle(b, cr);
			b.Dispose();
			Pen p = new Pen(Color.Black);
			g.DrawRectangle(p, cr);

			// Lines of 5, 3 and then 2 pixels, stacked downward around mid-height, form a small
			// down arrow 5 to 9 pixels from the right edge.
			System.Drawing.Point startPoint = new System.Drawing.Point(r.Width - 9, r.Height / 2 - 1);
			System.Drawing.Point endPoint = new System.Drawing.Point(r.Width - 5, r.Height / 2 - 1);
			g.DrawLine(p, startPoint, endPoint);
			
			startPoint = new System.Drawing.Point(r.Width - 8, r.Height / 2);
			endPoint = new System.Drawing.Point(r.Width - 6, r.Height / 2);
			g.DrawLine(p, startPoint, endPoint);

			startPoint = new System.Drawing.Point(r.Width - 7, r.Height / 2);
			endPoint = new System.Drawing.Point(r.Width - 7, r.Height / 2 + 1);
			g.DrawLine(p, startPoint, endPoint);
			p.Dispose();
				
			// A dark line at Width - 12 next to a light line at Width - 11 gives an etched divider
			// between the face and the arrow.
			p = new Pen(SystemColors.ControlDark);
			startPoint = new System.Drawing.Point(r.Width - 12, 4);
			endPoint = new System.Drawing.Point(r.Width - 12, r.Height - 5);
			g.DrawLine(p, startPoint, endPoint);
			p.Dispose();

			p = new Pen(SystemColors.ControlLightLight);
			startPoint = new System.Drawing.Point(r.Width - 11, 4);
			endPoint = new System.Drawing.Point(r.Width - 11, r.Height - 5);
			g.DrawLine(p, startPoint, endPoint);
			p.Dispose();
		}

		private void OnClick(object sender, EventArgs e)
		{
			ColorButton cb = (ColorButton) sender;
			// Client point (0, Height) is the bottom-left corner, so after PointToScreen the
			// palette opens directly under the button.
			System.Drawing.Point pt = new System.Drawing.Point(0, cb.Height);
			pt = PointToScreen(pt);
			Color c = Color.Empty;

			using (ColorPaletteDialog palette = new ColorPaletteDialog(pt.X, pt.Y, c, m_ShowTopButton, m_TopButtonText))
			{
				palette.ShowDialog(this);
				if (palette.DialogResult == DialogResult.OK)
				{
					cb.CenterColor = palette.Color;
					Invalidate();
				}
			}
		}
	}
}
