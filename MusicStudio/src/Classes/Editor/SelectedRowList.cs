/*
 * Keeps the set of selected row indexes between 0 and the maximum given at construction, together
 * with an anchor row for range selection. Add extends the selection one row at a time and sets the
 * anchor only when the selection was empty; ChangeRange replaces the selection with every row
 * between the anchor and the given row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging.Interfaces;
using Common.Logging.Classes;


namespace MusicStudio.Classes.Editor
{
    public class SelectedRowList
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private int m_nMaxRowId;
        List<int> m_SelectedRows = new List<int>();
        int m_FirstRow = -1;

        public SelectedRowList(int nMaxRowId)
        {
            m_nMaxRowId = nMaxRowId;
        }

        public void Clear()
        {
            m_SelectedRows = new List<int>();
            m_FirstRow = -1;
        }

        public void Add(int row)
        {
            // Duplicates and rows outside 0..m_nMaxRowId are ignored.
            if (m_SelectedRows.Contains(row) || row < 0 || row > m_nMaxRowId)
            {
                return;
            }
            if (m_SelectedRows.Count == 0)
            {
                m_FirstRow = row;
            }
            m_SelectedRows.Add(row);
        }


        public void ChangeRange(int row)
        {
            if (row < 0 || row > m_nMaxRowId)
            {
               return;
            }

            // Without an anchor the row starts a new one-row selection. Example: anchor 5 and row
            // 2 select 2, 3, 4 and 5, and the anchor stays 5.
            if ((m_SelectedRows.Count == 0) || (m_FirstRow < 0) )
            {
                m_SelectedRows.Clear();
                m_FirstRow = row;
                m_SelectedRows.Add(row);
                return;
            }

            m_SelectedRows = new List<int>();

            int nMin = Math.Max(0, Math.Min(row, m_FirstRow));
            int nMax = Math.Min(m_nMaxRowId, Math.Max(row, m_FirstRow));

            for (int i=nMin; i<=nMax; i++)
            {
                m_SelectedRows.Add(i);
            }
        }


        public bool Contains(int row)
        {
            return m_SelectedRows.Contains(row);
        }


        public List<int> SelectedRows
        {
            get
            {
                return m_SelectedRows;
            }
        }
    }
}
