/*
 * Fixed-size grid with one value per cell, stored row-major in a flat array. Reads and writes
 * outside 0..Width-1 by 0..Height-1 are ignored and return false.
 */
using System;
using System.Collections.Generic;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.Basic.Collections
{
    /// <summary>
    /// 按格子坐标存放标记的二维网格, 范围内每格都有值(初始为default)
    /// </summary>
    public class MarkMap<T>
    {
        protected T[] mMapData;

        public int Width { get; protected set; }
        public int Height { get; protected set; }

        public int Count
        {
            get { return mMapData.Length; }
        }

        public MarkMap(int width, int height)
        {
            Width = width;
            Height = height;
            mMapData = new T[width * height];
        }

        /// <summary>
        /// 超出范围返回-1
        /// </summary>
        protected int getIndexByPos(int x, int y)
        {
            if (x < 0 || x >= Width || y < 0 || y >= Height)
            {
                return -1;
            }
            // Row-major order: with Width 4, cell (1, 2) is index 9.
            return y * Width + x;
        }

        public bool TryGetMark(int x, int y, ref T mark)
        {
            var index = getIndexByPos(x, y);
            if (index < 0)
            {
                // mark is left unchanged when the cell is out of range.
                return false;
            }
            mark = mMapData[index];
            return true;
        }

        public bool TryGetMark(FixVec2 pos, ref T mark)
        {
            // Coordinates are truncated toward zero, so x = -0.5 maps to column 0 and is read
            // rather than rejected.
            return TryGetMark((int)pos.X, (int)pos.Y, ref mark);
        }

        public virtual bool TrySetMark(int x, int y, ref T mark)
        {
            var index = getIndexByPos(x, y);
            if (index < 0)
            {
                return false;
            }
            mMapData[index] = mark;
            return true;
        }

        /// <summary>
        /// 以(x, y)为中心, 按偏移逐格设置
        /// </summary>
        public void BatchSetMarks(int x, int y, List<TVector2<Fix>> offsets, ref T mark)
        {
            foreach (var o in offsets)
            {
                // Offsets are truncated to whole cells, and cells outside the grid are skipped.
                // The call goes through the virtual TrySetMark, so overrides apply.
                TrySetMark(x + (int)o.x, y + (int)o.y, ref mark);
            }
        }

        public void Clear()
        {
            // Resets every cell to default(T) without changing the size.
            Array.Clear(mMapData, 0, mMapData.Length);
        }
    }
}
