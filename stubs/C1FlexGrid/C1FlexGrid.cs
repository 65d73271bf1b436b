/*
 * Stand-in for ComponentOne's C1FlexGrid (no registry here serves it), over Windows Forms'
 * DataGridView, with the members the add-in's two grids use: it shows the bound table, bool
 * columns as check boxes, and is editable unless AllowEditing is false.
 */
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
	public class C1FlexGrid : DataGridView
	{
		private RowCollection m_Rows;

		public C1FlexGrid()
		{
			m_Rows = new RowCollection(this);
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
			RowHeadersVisible = false;
			// a check box's new state reaches the bound table at once
			CurrentCellDirtyStateChanged += delegate
			{
				if (IsCurrentCellDirty)
					CommitEdit(DataGridViewDataErrorContexts.Commit);
			};
		}

		public bool AllowEditing
		{
			get { return !ReadOnly; }
			set { ReadOnly = !value; }
		}

		/// <summary>
		/// The designer's column layout; the columns themselves come from the bound table.
		/// </summary>
		public string ColumnInfo { get; set; }

		/// <summary>
		/// The designer's cell styles; the grid keeps Windows Forms' own.
		/// </summary>
		public string StyleInfo { get; set; }

		/// <summary>
		/// Stretches the last column to the grid's right edge.
		/// </summary>
		public bool ExtendLastCol
		{
			get { return AutoSizeColumnsMode == DataGridViewAutoSizeColumnsMode.Fill; }
			set { AutoSizeColumnsMode = value ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None; }
		}

		public new RowCollection Rows
		{
			get { return m_Rows; }
		}

		public void AutoSizeCols()
		{
			AutoResizeColumns();
		}

		public class RowCollection
		{
			private C1FlexGrid m_Grid;

			internal RowCollection(C1FlexGrid grid)
			{
				m_Grid = grid;
			}

			/// <summary>
			/// The header row and the data rows. The bound table decides the data rows, so the
			/// designer's count (the header row alone) changes nothing.
			/// </summary>
			public int Count
			{
				get { return 1 + ((DataGridView)m_Grid).Rows.Count; }
				set { }
			}

			/// <summary>
			/// The height of a row, in pixels; never lower than its text needs, since the
			/// DataGridView draws no text in a row too low for it.
			/// </summary>
			public int DefaultSize
			{
				get { return m_Grid.RowTemplate.Height; }
				set { m_Grid.RowTemplate.Height = System.Math.Max(value, m_Grid.Font.Height + 5); }
			}
		}
	}
}
