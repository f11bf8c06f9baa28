/*
 * Groups queued paint jobs into batches, so that many points on an InkCanvas are drawn with one
 * Paint_MultipleUV call. PaintJob pairs a brush with a world position. PaintJobBatch accepts jobs
 * until it is full or a job's brush texture differs. Paint then sends the gathered positions,
 * scales and colors with the first job's brush and empties the batch.
 */
using Es.InkPainter;
using System.Collections.Generic;
using UnityEngine;

namespace CyneTra
{
    class PaintJob
    {
        public PaintJob() { }
        public Brush Brush { get; set; }
        public Vector3 Pos { get; set; }
    }
    class PaintJobBatch
    {
        #region 构造函数
        public PaintJobBatch(int capcity)
        {
            Capacity = capcity;
            PositionList = new List<Vector3>(Capacity);
            ScaleList = new List<float>(Capacity);
            ColorList = new List<Color>(Capacity);
        }
        #endregion
        #region 属性
        /// <summary>
        /// 批处理容量
        /// </summary>
        public int Capacity { get; private set; }
        /// <summary>
        /// 笔画
        /// </summary>
        public Brush Brush { get; private set; }
        /// <summary>
        /// 位置列表
        /// </summary>
        public List<Vector3> PositionList { get; private set; }
        /// <summary>
        /// 缩放列表
        /// </summary>
        public List<float> ScaleList { get; private set; }
        /// <summary>
        /// 颜色列表
        /// </summary>
        public List<Color> ColorList { get; private set; }
        #endregion
        #region 方法
        /// <summary>
        /// 批处理绘制
        /// </summary>
        /// <param name="inkCanvas"></param>
        public void Paint(InkCanvas inkCanvas)
        {
            inkCanvas.Paint_MultipleUV(
                Brush, PositionList.ToArray(), ScaleList.ToArray(), ColorList.ToArray(), null
            );
            // Clearing after the draw resets Brush to null, so the next accepted job sets the
            // brush again.
            Clear();
        }

        /// <summary>
        /// 加入绘制项
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public bool TryAddPaintJob(PaintJob job)
        {
            // A full batch rejects the job, and the caller is expected to paint and then retry.
            if (PositionList.Count >= Capacity)
            {
                return false;
            }
            // 第一次填入，设置笔画
            if (Brush != null)
            {
                // Textures are compared by reference. Only the first job's Brush object is kept,
                // so later jobs add just their position, scale and color.
                if (Brush.BrushTexture != job.Brush.BrushTexture)
                {
                    return false;
                }
            }
            else
            {
                Brush = job.Brush;
            }
            PositionList.Add(job.Pos);
            ScaleList.Add(job.Brush.Scale);
            ColorList.Add(job.Brush.Color);
            return true;
        }
        public int Count {get{return PositionList.Count;}}
        public void Clear()
        {
            Brush = null;
            PositionList.Clear();
            ScaleList.Clear();
            ColorList.Clear();
        }
        #endregion
    }

}
