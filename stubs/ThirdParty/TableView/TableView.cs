// Stand-in for Tacticsoft's TableView: a vertical list that asks its data source for rows, heights and cells, shows the rows in view and reuses cells by reuseIdentifier.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Tacticsoft
{
	public interface ITableViewDataSource
	{
		int GetNumberOfRowsForTableView(TableView tableView);
		float GetHeightForRowInTableView(TableView tableView, int row);
		TableViewCell GetCellForRowInTableView(TableView tableView, int row);
	}

	/// <summary>A run of rows: from, and how many.</summary>
	public struct Range
	{
		public int from;
		public int count;

		public Range(int from, int count)
		{
			this.from = from;
			this.count = count;
		}

		public bool Contains(int num) { return num >= from && num < from + count; }
	}

	public class TableView : MonoBehaviour
	{
		private ITableViewDataSource m_dataSource;
		private bool m_requiresReload;
		private float m_scrollY;
		private bool m_settingScroll;
		private ScrollRect m_scrollRect;
		private RectTransform m_content;
		private VerticalLayoutGroup m_layout;
		private Transform m_reusableCellContainer;
		private float[] m_rowTops = new float[0];
		private float[] m_rowHeights = new float[0];
		private float m_contentHeight;
		private Range m_visibleRowRange;
		private readonly Dictionary<int, TableViewCell> m_visibleCells = new Dictionary<int, TableViewCell>();
		private readonly Dictionary<string, LinkedList<TableViewCell>> m_reusableCells = new Dictionary<string, LinkedList<TableViewCell>>();

		/// <summary>Setting a data source reloads the table on the next frame unless ReloadData is called first.</summary>
		public ITableViewDataSource dataSource
		{
			get { return m_dataSource; }
			set { m_dataSource = value; m_requiresReload = true; }
		}

		/// <summary>The layout group of the content the cells sit in (its padding frames the rows).</summary>
		public VerticalLayoutGroup contentLayoutGroup
		{
			get { EnsureContent(); return m_layout; }
		}

		public Range visibleRowRange { get { return m_visibleRowRange; } }

		private float scrollableHeight { get { return Mathf.Max(0f, m_contentHeight - ViewportHeight); } }

		/// <summary>How far the list is scrolled down from its top, in the same units as the row heights.</summary>
		public float scrollY
		{
			get { return m_scrollY; }
			set
			{
				m_scrollY = Mathf.Clamp(value, 0f, scrollableHeight);
				if (m_scrollRect != null && !m_settingScroll)
				{
					m_settingScroll = true;
					m_scrollRect.verticalNormalizedPosition = scrollableHeight <= 0f ? 1f : 1f - m_scrollY / scrollableHeight;
					m_settingScroll = false;
				}
				RefreshVisibleRows();
			}
		}

		/// <summary>Asks the data source again for the row count and heights, and shows the rows in view.</summary>
		public void ReloadData()
		{
			EnsureContent();
			m_requiresReload = false;
			foreach (TableViewCell cell in m_visibleCells.Values) StoreCellForReuse(cell);
			m_visibleCells.Clear();
			m_visibleRowRange = new Range(0, 0);

			int rows = m_dataSource == null ? 0 : m_dataSource.GetNumberOfRowsForTableView(this);
			m_rowTops = new float[rows];
			m_rowHeights = new float[rows];
			RectOffset padding = m_layout.padding;
			float y = padding.top;
			for (int row = 0; row < rows; row++)
			{
				if (row > 0) y += m_layout.spacing;
				m_rowTops[row] = y;
				m_rowHeights[row] = m_dataSource.GetHeightForRowInTableView(this, row);
				y += m_rowHeights[row];
			}
			m_contentHeight = y + padding.bottom;
			m_content.sizeDelta = new Vector2(m_content.sizeDelta.x, m_contentHeight);
			m_scrollY = Mathf.Clamp(m_scrollY, 0f, scrollableHeight);
			RefreshVisibleRows();
		}

		/// <summary>A cell put aside earlier with this reuseIdentifier, or null; the data source fills and returns it.</summary>
		public TableViewCell GetReusableCell(string reuseIdentifier)
		{
			LinkedList<TableViewCell> cells;
			if (!m_reusableCells.TryGetValue(reuseIdentifier, out cells)) return null;
			while (cells.Count > 0)
			{
				TableViewCell cell = cells.First.Value;
				cells.RemoveFirst();
				if (cell != null) return cell;
			}
			return null;
		}

		/// <summary>A reusable cell with this reuseIdentifier, or else a new copy of prefab under parent; controller is the same cell as T.</summary>
		public TableViewCell GetOrCreateCell<T>(T prefab, Transform parent, string reuseIdentifier, out T controller) where T : TableViewCell
		{
			TableViewCell cell = GetReusableCell(reuseIdentifier);
			if (cell == null) cell = Instantiate(prefab, parent);
			controller = cell as T;
			return cell;
		}

		/// <summary>The cell showing the row, or null when the row is out of view.</summary>
		public TableViewCell GetCellAtRow(int row)
		{
			TableViewCell cell;
			return m_visibleCells.TryGetValue(row, out cell) ? cell : null;
		}

		/// <summary>The scrollY that brings the row's top (or bottom) to the edge of the view.</summary>
		public float GetScrollYForRow(int row, bool above = true)
		{
			if (row < 0 || row >= m_rowTops.Length) return 0f;
			float y = above ? m_rowTops[row] : m_rowTops[row] + m_rowHeights[row] - ViewportHeight;
			return Mathf.Clamp(y, 0f, scrollableHeight);
		}

		private void Awake()
		{
			EnsureContent();
			if (m_scrollRect != null) m_scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
		}

		private void Update()
		{
			if (m_requiresReload) ReloadData();
		}

		/// <summary>
		/// Nothing is laid out by the stand-in, so a table view is taken to be at least as tall as the
		/// screen: the rows a full-screen list would show are the rows in view.
		/// </summary>
		private float ViewportHeight
		{
			get
			{
				RectTransform rt = transform as RectTransform;
				float height = rt == null ? 0f : rt.rect.height;
				return Mathf.Max(height, Screen.height);
			}
		}

		private void EnsureContent()
		{
			if (m_content != null) return;
			m_scrollRect = GetComponent<ScrollRect>();
			if (m_scrollRect != null) m_content = m_scrollRect.content;
			if (m_content == null)
			{
				var contentObject = new GameObject("Content", typeof(RectTransform));
				m_content = (RectTransform)contentObject.transform;
				m_content.SetParent(transform, false);
				if (m_scrollRect != null) m_scrollRect.content = m_content;
			}
			m_layout = m_content.GetComponent<VerticalLayoutGroup>();
			if (m_layout == null) m_layout = m_content.gameObject.AddComponent<VerticalLayoutGroup>();

			var reusable = new GameObject("ReusableCells");
			reusable.SetActive(false);
			m_reusableCellContainer = reusable.transform;
			m_reusableCellContainer.SetParent(transform, false);
		}

		private void OnScrollValueChanged(Vector2 position)
		{
			if (m_settingScroll) return;
			m_settingScroll = true;
			scrollY = (1f - position.y) * scrollableHeight;
			m_settingScroll = false;
		}

		private void RefreshVisibleRows()
		{
			if (m_content == null) return;
			Range range = VisibleRange();
			foreach (int row in new List<int>(m_visibleCells.Keys))
			{
				if (range.Contains(row)) continue;
				StoreCellForReuse(m_visibleCells[row]);
				m_visibleCells.Remove(row);
			}
			m_visibleRowRange = range;
			for (int row = range.from; row < range.from + range.count; row++)
			{
				if (m_visibleCells.ContainsKey(row)) continue;
				TableViewCell cell = m_dataSource.GetCellForRowInTableView(this, row);
				if (cell == null) continue;
				m_visibleCells[row] = cell;
				PlaceCell(cell, row);
			}
			int index = 0;
			for (int row = range.from; row < range.from + range.count; row++)
			{
				TableViewCell cell;
				if (m_visibleCells.TryGetValue(row, out cell)) cell.transform.SetSiblingIndex(index++);
			}
		}

		private Range VisibleRange()
		{
			int rows = m_rowTops.Length;
			if (m_dataSource == null || rows == 0) return new Range(0, 0);
			float top = m_scrollY;
			float bottom = m_scrollY + ViewportHeight;
			int first = 0;
			while (first < rows - 1 && m_rowTops[first] + m_rowHeights[first] <= top) first++;
			int last = first;
			while (last < rows - 1 && m_rowTops[last + 1] < bottom) last++;
			return new Range(first, last - first + 1);
		}

		private void PlaceCell(TableViewCell cell, int row)
		{
			cell.transform.SetParent(m_content, false);
			RectTransform rt = cell.transform as RectTransform;
			if (rt != null)
			{
				rt.sizeDelta = new Vector2(rt.sizeDelta.x, m_rowHeights[row]);
				rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -m_rowTops[row]);
			}
			if (!cell.gameObject.activeSelf) cell.gameObject.SetActive(true);
		}

		private void StoreCellForReuse(TableViewCell cell)
		{
			if (cell == null) return;
			string id = cell.reuseIdentifier ?? string.Empty;
			LinkedList<TableViewCell> cells;
			if (!m_reusableCells.TryGetValue(id, out cells))
			{
				cells = new LinkedList<TableViewCell>();
				m_reusableCells[id] = cells;
			}
			cell.transform.SetParent(m_reusableCellContainer, false);
			cells.AddLast(cell);
			cell.StoreForReuse();
		}
	}
}
