/*
 * Stores a fixed grid of doubles whose reads and writes never throw. Negative indices are clamped
 * to zero, and indices past the end are ignored.
 */
using System;
using System.Collections.Generic;

namespace ZendaTia
{
    public class List2D
    {
        private List<List<double>> DataList;
        private int MaxRow;
        private int MaxCol;
        public List2D(int RowCnt, int ColCnt)
        {
            this.DataList = new List<List<double>>();
            // The bounds are inclusive, so List2D(2, 3) builds 3 rows of 4 zeros with valid
            // indices 0..2 and 0..3. A negative RowCnt leaves the grid empty, so every read
            // returns 0.0.
            for (int index = 0; index <= RowCnt; index++)
            {
                List<double> row = new List<double>();
                this.DataList.Add(row);
            }
            foreach (var row in this.DataList)
            {
                for (int index2 = 0; index2 <= ColCnt; index2++)
                {
                    row.Add(0.0);
                }
            }
            // These hold the highest valid index, not the row or column count.
            this.MaxRow = RowCnt;
            this.MaxCol = ColCnt;
        }
        public void SetCell(int RowSel, int ColSel, double DataValue)
        {
            if (RowSel < 0)
            {
                RowSel = 0;
            }
            if (ColSel < 0)
            {
                ColSel = 0;
            }
            // A write past the grid is dropped without notice.
            if (RowSel < this.DataList.Count && ColSel < this.DataList[RowSel].Count)
            {
                this.DataList[RowSel][ColSel] = DataValue;
            }
        }
        public double GetCell(int RowSel, int ColSel)
        {
            double DataValue = 0.0;
            if (RowSel < 0)
            {
                RowSel = 0;
            }
            if (ColSel < 0)
            {
                ColSel = 0;
            }
            // A read past the grid returns 0.0, the same value as an unset cell.
            if (RowSel < this.DataList.Count && ColSel < this.DataList[RowSel].Count)
            {
                DataValue = this.DataList[RowSel][ColSel];
            }
            return DataValue;
        }
        public int GetMaxRow()
        {
            return this.MaxRow;
        }
        public int GetMaxCol()
        {
            return this.MaxCol;
        }
    }
}
