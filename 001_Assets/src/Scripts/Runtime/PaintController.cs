/*
 * Queues paint requests per InkCanvas and draws them once per frame in batches. Paint moves this
 * object to each point and casts a ray along direction. The first hit on the configured layer sets
 * HitPoint, and a sphere cast of the brush radius there adds a job for every canvas it reports.
 * Update then drains each canvas's queue through the shared PaintJobBatch, flushing whenever the
 * batch refuses a job and once more at the end. Init must run before painting, because it resolves
 * the layer name into the index used for the mask and clears all queued data.
 */
using Es.InkPainter;
using DALRITRO.Basic.Config;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Statistic;
using System.Collections.Generic;
using UnityEngine;

namespace CyneTra
{
    /// <summary>
    /// 功能：
    /// 1、对墨迹层（InkCanvas）进行绘制
    /// </summary>
    public class PaintController : MonoBehaviour
    {
        #region 快捷操作
        private const bool SHOW_DEBUG_LINE = true;
        private const int HIT_BUFFER_SIZE = 128;

        /// <summary>
        /// Filled by Singleton, either from an existing scene object or a newly created one.
        /// </summary>
        private static PaintController m_singleton;
        /// <summary>
        /// Initial capacity of each canvas's queue; a queue still grows beyond it.
        /// </summary>
        private static readonly int DEFAULT_PAINT_JOB_QUEUE_CAPACITY             = 1024;
        /// <summary>
        /// Evaluates to 64 jobs per batched draw call.
        /// </summary>
        private static readonly int DEFAULT_PAINT_JOB_BATCH_RENDERING_CAPACITY   = Mathf.Min(64, 64);
        #endregion

        #region 文档属性
        #region 终端属性
        /// <summary>
        /// 配置的时候尝试看一下这个选项
        /// </summary>
        [SerializeField()]
        [SetProperty("LayerMask")]
        string m_layerMask;
        public Vector3     direction;
        public float          distance;
        public bool           multipleGround;
        [SerializeField()]
        [SetProperty("EndPoint")]
        Vector3 m_endPoint;
        [SerializeField()]
        [SetProperty("HitPoint")]
        Vector3 m_hitPoint;
        [SerializeField()]
        [SetProperty("Radius")]
        float   m_radius = 1.0f;
        #endregion


        [Space]
        public Color colliderColor = new Color(Color.green.r, Color.green.g, Color.green.b, 0.5f);
        public Color rayDefaultColor = Color.green;
        public Color rayHitColor = Color.red;
        #endregion

        #region 缓存属性
        /// <summary>
        /// Stays -1 until LayerMask is set by Init. CreateRayPaint builds its mask as 1 &lt;&lt;
        /// this index, so layer 8 gives 256.
        /// </summary>
        private int m_layerMaskIndex = -1;
        /// <summary>
        /// Two fixed 128-entry buffers are reused across calls so the casts allocate nothing. Hits
        /// beyond 128 are not stored by the NonAlloc calls.
        /// </summary>
        private RaycastHit[] m_rayHitBuffer = new RaycastHit[HIT_BUFFER_SIZE];
        private RaycastHit[] m_sphereHitArray = new RaycastHit[HIT_BUFFER_SIZE];

        #region 合成数据
        /// <summary>
        /// 墨水层集合
        /// </summary>
        private HashSet<InkCanvas> mActiviedInkCanvasMap = new HashSet<InkCanvas>();
        /// <summary>
        /// 绘制任务集合,用于替换
        /// </summary>
        private Dictionary<uint, Queue<PaintJob>> mPaintQueueMap = new Dictionary<uint, Queue<PaintJob>>();
        /// <summary>
        /// 绘制任务集合,用于替换
        /// </summary>
        private PaintJobBatch mPaintBatch = new PaintJobBatch(DEFAULT_PAINT_JOB_BATCH_RENDERING_CAPACITY);
        #endregion
        #endregion

        #region 调试属性
        public Dictionary<InkCanvas, PaintCounter> PaintStatistic = new Dictionary<InkCanvas, PaintCounter>();
        #endregion
        #region 类属性
        public class PaintCounter {
            public PaintCounter() {
                Paint = new FloatCounter();
                Batch = new FloatCounter();
            }
            public FloatCounter Paint {get; protected set;}
            public FloatCounter Batch {get; protected set;}
        }
        #endregion

        #region 方法
        #region 调试
        protected void Log(string format, params object[] para)
        {
            if (Assets.Target.Common.Tools.DebugToggles.PaintLogEnabled)
            {
                // for color
                SCLogger.Log("<color=#00FFFF>{0}:{1}</color>", this.GetType().Name, string.Format(format, para));
            }
        }
        #endregion

        #region 单例
        /// <summary>
        /// 获取单例实例
        /// </summary>
        public static PaintController Singleton
        {
            get
            {
                // Looks for an existing component first and creates a new GameObject only when
                // none is found. Only a created one is marked to survive scene loads.
                if (m_singleton == null )
                {
                    m_singleton = FindObjectOfType<PaintController>();

                    if( m_singleton == null )
                    {
                        GameObject     gameObject  = new GameObject("PaintController");
                        m_singleton = gameObject.AddComponent<PaintController>();
                        GameObject.DontDestroyOnLoad(m_singleton);
                    }
                }

                return m_singleton;
            }
        }

        #endregion

        #region 终端属性
        /// <summary>
        /// layername, please access it by fps player
        /// </summary>
        public string LayerMask
        {
            get { return m_layerMask; }
            private set
            {
                m_layerMask = value;
                // NameToLayer returns -1 for a name that is not a defined layer, which leaves the
                // index at -1.
                m_layerMaskIndex = UnityEngine.LayerMask.NameToLayer(m_layerMask);
            }
        }
        public float Radius
        {
            get { return m_radius; }
            private set { m_radius = value; }
        }
        public Vector3 EndPoint
        {
            get { return m_endPoint; }
            private set { m_endPoint = value; }
        }
        public Vector3 HitPoint
        {
            get { return m_hitPoint; }
            private set { m_hitPoint = value; }
        }

        #endregion

        #region 运行支撑
        private void OnDrawGizmos()
        {
            if (!Assets.Target.Common.Tools.DebugToggles.PaintDebugEnabled) {
                return;
            }
            // The sphere is drawn only with the paint debug toggle on and multipleGround set. It
            // uses the last hit point and the last brush radius.
            if (multipleGround) {
                var color_back = Gizmos.color;
                Gizmos.color = colliderColor;
                Gizmos.DrawSphere(HitPoint, Radius);
                Gizmos.color = color_back;
            }
        }

        private void Update()
        {
            // Runs every frame for each canvas that has received a job since the last clear, even
            // when its queue is empty.
            foreach (var inkCanvas in mActiviedInkCanvasMap)
            {
                DrawInkCanvas(inkCanvas);
            }
        }

        #endregion

        #region 方法
        private void ClearPaintData()
        {
            mActiviedInkCanvasMap.Clear();
            PaintStatistic.Clear();
            mPaintQueueMap.Clear();
            mPaintBatch.Clear();
        }

        /// <summary>
        /// Creating a queue also registers the canvas for Update and gives it a statistics counter.
        /// </summary>
        private Queue<PaintJob> EnsureGetPaintQueue(InkCanvas inkCanvas)
        {
            Queue<PaintJob> drawJobQueue = null;
            // If there is no queue for inkCamvas, it will create one 
            if (!mPaintQueueMap.TryGetValue(inkCanvas.UUID, out drawJobQueue))
            {
                drawJobQueue = new Queue<PaintJob>(DEFAULT_PAINT_JOB_QUEUE_CAPACITY);
                mActiviedInkCanvasMap.Add(inkCanvas);
                PaintStatistic.Add(inkCanvas, new PaintCounter());
                mPaintQueueMap[inkCanvas.UUID] = drawJobQueue;
            }
            return drawJobQueue;
        }

        private void FillDrawDict(Brush brush, Transform traget, Vector3 pos)
        {
            if( brush == null )
            {
                return;
            }

            if (traget == null)
            {
                return;
            }

            // Targets without an InkCanvas component are skipped silently, as are null brushes and
            // transforms.
            InkCanvas inkCanvas = traget.GetComponent<InkCanvas>();
            if (inkCanvas == null)
            {
                return;
            }

            var queue = EnsureGetPaintQueue(inkCanvas);
            PaintJob job = new PaintJob();
            job.Brush = brush;
            job.Pos = pos;
            queue.Enqueue(job);
        }
        private void AddDrawTask(Brush brush, Transform target, Vector3 point)
        {
            FillDrawDict(brush, target, point);
        }

        private void CreateRayPaint(Brush brush)
        {
            Log("CreateRayPaint.begin");

            // EndPoint is used only for the debug line; the raycast itself uses distance as its
            // length.
            EndPoint = transform.position + direction * distance;
            Debug.DrawLine(transform.position, EndPoint, rayDefaultColor);
            var layerMask = 1 << m_layerMaskIndex;
            var ray = new Ray(transform.position, direction);
            var hitCount = Physics.RaycastNonAlloc(
                ray, m_rayHitBuffer, distance, layerMask
            );
            RaycastHit? raycastHit = null;
            for( int i = 0; i<hitCount; ++i )
            {
                // Takes the first buffered hit whose object is on the mask layer. Any other hit is
                // logged as an error and passed over.
                if( m_rayHitBuffer[i].transform.gameObject.layer == m_layerMaskIndex) {
                    raycastHit = m_rayHitBuffer[i];
                    break;
                } else {
                    SCLogger.LogError("Raycast.ray layer not with mask:{0}", m_rayHitBuffer[i].transform.name);
                }
            }

            Log("CreateRayPaint.RayHitCount={0}", hitCount);
            
            if(raycastHit.HasValue)
            {
                HitPoint = raycastHit.Value.point;
                Debug.DrawLine(transform.position, HitPoint, rayHitColor);
                if( brush != null )
                { 
                    Log("CreateRayPaint.rayhit=[{0}, {1}, {2}]",HitPoint.x, HitPoint.y, HitPoint.z);
                    Radius = brush.Radius;
                    var rayBack = new Ray(HitPoint, direction);
                    // The sphere cast starts at HitPoint with a cast distance of 0. Every canvas
                    // on the layer that it reports gets a job at HitPoint itself, not at its own
                    // hit point, so overlapping canvases are painted at the same world position.
                    hitCount = Physics.SphereCastNonAlloc(
                        rayBack, Radius, m_sphereHitArray, 0, layerMask
                    );
                    Log("CreateRayPaint.SphereHitCount={0}", hitCount);
                    for( int i = 0; i<hitCount; ++i )
                    {
                        var sphereHit = m_sphereHitArray[i];
                        if( sphereHit.transform.gameObject.layer == m_layerMaskIndex) {
                            Log("CreateRayPaint.SphereHit=[{0}, {1}, {2}]",HitPoint.x, HitPoint.y, HitPoint.z);
                            AddDrawTask(brush, sphereHit.transform, HitPoint);
                        } else {
                            SCLogger.LogError("Raycast.sphere layer not with mask:{0}", sphereHit.transform.name);
                        }
                    }
                }


            }
        }

        private int DrawInkCanvas(InkCanvas inkCanvas)
        {
            // Indexing assumes the canvas already has a queue, which holds for canvases taken from
            // the active set.
            Queue<PaintJob> drawList = mPaintQueueMap[inkCanvas.UUID];

            int  drawDrawcall          = 0;
            var backupTotalJobCapacity = drawList.Count;
            while (drawList.Count > 0)
            {
                var job = drawList.Dequeue();
                bool success = false;
                success = mPaintBatch.TryAddPaintJob(job);
                // A refused job means the batch is full or the brush texture changed. The batch is
                // drawn and cleared, the job is added again to the now-empty batch, and the draw
                // is counted. For example, 150 jobs with one texture draw 64, then 64, then 22 at
                // the end, returning 3.
                if (!success)
                {
                    Log("PaintBatch[{0}]", mPaintBatch.Count);
                    mPaintBatch.Paint(inkCanvas);            
                    // Try again
                    mPaintBatch.TryAddPaintJob(job);
                    ++drawDrawcall;
                }
            }
            if (mPaintBatch.Count > 0)
            {
                Log("PaintBatch[{0}]", mPaintBatch.Count);
                mPaintBatch.Paint(inkCanvas);
                ++drawDrawcall;
            }
            PaintCounter paintCounter = null;
            if (PaintStatistic.TryGetValue(inkCanvas, out paintCounter))
            {
                // Both counters receive the number of jobs drained in this call.
                paintCounter.Paint.Input(backupTotalJobCapacity);
                paintCounter.Batch.Input(backupTotalJobCapacity);
            }
            return drawDrawcall;
        }
        #endregion
        #endregion

        #region 方法
        public void Init(string layerMask, Vector3 direction, float distance, bool multipleGround = false)
        {
            this.LayerMask = layerMask;
            this.direction = direction;
            this.distance = distance;
            this.multipleGround = multipleGround;
            // Clearing here drops queues and statistics from any earlier setup, so canvases
            // register again on their next job.
            ClearPaintData();            
        }
        public void Clear()
        {
            // Releases the paint on every InkCanvas found in the scene, not only the ones this
            // controller has queued.
            InkCanvas[] inkCanvases = GameObject.FindObjectsOfType<InkCanvas>();
            foreach (var inkCanvas in inkCanvases)
            {
                inkCanvas.ReleasePaint();
            }
            ClearPaintData();
        }

        public void Paint(Brush brush, params Vector3[] pointArray)
        {
            if(brush == null || pointArray == null)
            {
                Debug.LogError("不能进行绘制，笔刷或点为空");
                return;
            }

            for(int i = 0; i < pointArray.Length; ++i)
            {
                // Each point moves this object's transform, so the object is left at the last
                // point after the call.
                transform.position = pointArray[i];
                CreateRayPaint(brush);
            }
        }
        #endregion
    }


}
