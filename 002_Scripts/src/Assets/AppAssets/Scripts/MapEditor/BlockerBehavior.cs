/*
 * Holds a walkability grid for a map editor and draws it in the scene with GL lines. Cells are
 * stored row by row in blocks, where 1 means blocked. Grid coordinates become world positions by
 * scaling with mapGridSize. changeWorkingMode chooses what OnRenderObject draws; for Edit it also
 * sets up a top-down orthographic camera and registers the mouse handler that paints a square
 * brush of cells through Brush. Fixed-point helpers convert between world and grid coordinates for
 * the brush and for A* path cells.
 */
using System.Collections.Generic;
using UnityEngine;
using DALRITRO.Basic.FixNum;
using System;

public class BlockerBehavior : MonoBehaviour {

    public enum CameraType
    {
        Perspective,
        Ortho,
    }
    public enum WorkingMode
    {
        DataOnly,
        Edit,
        View,
        AstarPath,
    }
    public enum BrushState
    {
        Set,
        Clean,
    }

    /// <summary>
    /// blocks is expected to hold mapWidth * mapHeight bytes, addressed through GetIndex.
    /// </summary>
    public int mapWidth = 0;
    public int mapHeight = 0;
    public float mapGridSize;

    /// <summary>
    /// isBlock treats only the value 1 as blocked. Brush writes 1 or 0, while setBlock stores
    /// whatever byte it is given.
    /// </summary>
    public byte[] blocks;

    // 场景名
    public string mSceneName;
    public string mScenePath;

    //直线渲染材质
    [System.NonSerialized]
    public Material LineMaterial;

    #region stat
    //刷数据的格子数，这是作者人为定义的格子数
    [System.NonSerialized]
    private int mBrushSize=3;


    [System.NonSerialized]
    private float currentScreenX;

    [System.NonSerialized]
    private float currentScreenZ;
    #endregion

    ///事件
    [System.NonSerialized]
    private Action WindowEvent;

    #region state

    [System.NonSerialized]
    private BrushState mCurrentBrushState;

    [System.NonSerialized]
    public WorkingMode mCurrentWorkingMode;

    [System.NonSerialized]
    public CameraType mCameraType = CameraType.Ortho;
    #endregion

    /////show astar
    [System.NonSerialized]
    public List<FixVec2> mCurrentAstarPath = new List<FixVec2>();

    void Start () 
    {
      
    }

    #region interface
    /// <summary>
    /// Only the flat index is range-checked, so an x past the end of a row lands in the next row.
    /// With mapWidth 10, (12, 0) reads index 12, which is cell (2, 1). Indices outside the array
    /// read as open.
    /// </summary>
    public bool isBlock(int x,int z)
    {
        int index = GetIndex(x, z);
        if (index < 0 || index >= blocks.Length)
            return false;
        return blocks[index] == 1;
    }

    /// <summary>
    /// Converts each fixed-point component with an int cast, then reuses the index check above.
    /// </summary>
    public bool isBlock(FixVec2 grid)
    {
        int x = (int)grid.x;
        int z = (int)grid.y;

        return isBlock(x, z);
    }

    public void setBlock(int x, int z,byte blocked)
    {
        int index = GetIndex(x, z);
        if (index < 0 || index >= blocks.Length)
            return;
        blocks[index] = blocked;
    }

    /// <summary>
    /// Row-major layout: z selects a row of mapWidth cells, so with mapWidth 10, cell (3, 2) is
    /// index 23.
    /// </summary>
    public int GetIndex(int x,int z)
    {
        return z * mapWidth + x;
    }

    /// <summary>
    /// The y of 0.1 lifts editor lines slightly above y = 0. With mapGridSize 0.5, grid (4, 6) maps
    /// to (2, 0.1, 3).
    /// </summary>
    public Vector3 grid2Screen(float x, float z) {
        float y = 0.1f;
        return new Vector3 { x = x * mapGridSize, y = y, z = z * mapGridSize };
    }

    public FixVec2 grid2GlobalFix(FixVec2 grid) {
        FixVec2 ret = new FixVec2();
        // The grid size is scaled by 100 and cast to int before reaching Fix.Ratio, so digits
        // beyond hundredths are dropped. global2GridFix builds the same step.
        Fix step = Fix.Ratio((int)(mapGridSize * 100), 100);
        ret.x = grid.x * step;
        ret.y = grid.y * step;
        return ret;
    }

    public FixVec2 global2GridFix(FixVec2 global) {
        FixVec2 ret = new FixVec2();
        Fix step = Fix.Ratio((int)(mapGridSize * 100), 100);
        // Callers cast the result to int to get the cell that contains a world position.
        ret.x = global.x / step;
        ret.y = global.y / step;
        return ret;
    }

    #endregion

    #region monobehavor
    /// <summary>
    /// Edit, View and AstarPath need LineMaterial, which changeWorkingMode loads from the
    /// EditorLine resource. SetPass(0) makes the GL calls that follow draw with it.
    /// </summary>
    void OnRenderObject()
    {
        switch (mCurrentWorkingMode)
        {
            case WorkingMode.DataOnly:
                break;
            case WorkingMode.Edit:
                LineMaterial.SetPass(0);
                RenderGrid();
                RenderBrush();
                break;
            case WorkingMode.View:
                LineMaterial.SetPass(0);
                RenderGrid();
                break;
            case WorkingMode.AstarPath:
                LineMaterial.SetPass(0);
                RenderGrid();
                RenderCurrentAstarPath();
                break;
        }
    }

	// Update is called once per frame
	void Update () 
    {
        switch (mCurrentWorkingMode)
        {
            case WorkingMode.DataOnly:
                break;
            case WorkingMode.Edit:
                break;
        }
    }

    void LateUpdate()
    {
        switch (mCurrentWorkingMode)
        {
            case WorkingMode.DataOnly:
                break;
            case WorkingMode.Edit:
                break;
        }
    }

    /// <summary>
    /// Only drops the reference; the material asset loaded through Resources is not destroyed here.
    /// </summary>
    private void OnDestroy()
    {

        if (LineMaterial != null)
        {
            this.LineMaterial = null;
        }
    }
    #endregion


    /// <summary>
    /// GetMouseButton stays true while the button is held, so each invocation during a drag paints
    /// again, not just the first one after the click.
    /// </summary>
    private void LButtonDown()
    {
        if (Input.GetMouseButton(0))
            OnLButtonDown();
    }
    /// <summary>
    /// Treats currentScreenX and currentScreenZ as world x and z and converts them to a grid cell.
    /// It then sets or clears the brush square there, depending on mCurrentBrushState.
    /// </summary>
    protected  void OnLButtonDown() 
    {
        FixVec2 globalPos = new FixVec2(FixHelper.Float2Fix(currentScreenX), FixHelper.Float2Fix(currentScreenZ));
        FixVec2 gridPos = global2GridFix(globalPos);
        int x = (int)gridPos.x;
        int z = (int)gridPos.y;

        if (mCurrentBrushState == BrushState.Set)
            Brush(x, z, true);
        else
            Brush(x, z, false);
    }

    #region interface

    /// <summary>
    /// Returns early on the same mode so the camera is not reset. Leaving Edit removes every
    /// WindowEvent handler and entering Edit adds LButtonDown again, so repeated switches do not
    /// stack the handler.
    /// </summary>
    public void changeWorkingMode(WorkingMode mode)
    {
        if (this.mCurrentWorkingMode == mode)
            return;

        switch (mCurrentWorkingMode)
        {
            case WorkingMode.DataOnly:
                break;
            case WorkingMode.Edit:
                WindowEvent = null;
                break;
            case WorkingMode.View:
                break;
        }
        this.mCurrentWorkingMode = mode;
        switch (mCurrentWorkingMode)
        {
            case WorkingMode.DataOnly:
                break;
            // Edit forces a top-down orthographic view: the camera sits 30 units above the origin,
            // pitched 90 degrees to look straight down. mCameraType is set directly so that a
            // later changeCameraType call compares against Ortho.
            case WorkingMode.Edit:
                //设置为正交视角
                mCameraType = CameraType.Ortho;
                //视角中心
                Vector3 position = new Vector3(0f, 30f, 0f);
                Camera.main.transform.position = position;
                //视角方向
                Vector3 euler = new Vector3(90f, 0f, 0f);
                Camera.main.transform.eulerAngles = euler;
                Camera.main.orthographic = true;

                // The light is found by the name Directional Light; if no such object exists,
                // lighting is left as it is.
                GameObject lightObject = GameObject.Find("Directional Light");
                if (lightObject != null)
                {
                    Light light = lightObject.GetComponent<Light>();
                    light.intensity = 3f;
                    light.shadows = LightShadows.None;
                }

                //register window event
                WindowEvent += this.LButtonDown;

                // The material is loaded once and the same instance serves every drawing mode.
                if (LineMaterial == null)
                    LineMaterial = Resources.Load<Material>("EditorLine");

                break;
            case WorkingMode.View:
                if (LineMaterial == null)
                    LineMaterial = Resources.Load<Material>("EditorLine");
                break;
            case WorkingMode.AstarPath:
                if (LineMaterial == null)
                    LineMaterial = Resources.Load<Material>("EditorLine");
                break;
        }
    }

    /// <summary>
    /// Switching keeps the camera's x, z and rotation and changes only the projection and the
    /// height: 8 units for perspective, 30 for orthographic.
    /// </summary>
    public void changeCameraType(CameraType type)
    {
        if (this.mCameraType == type)
            return;
        this.mCameraType = type;
        switch (type)
        {
            case CameraType.Perspective:
                Camera.main.orthographic = false;
                Vector3 position = Camera.main.transform.position;
                position.y = 8f;
                Camera.main.transform.position = position;
                break;
            case CameraType.Ortho:
                Camera.main.orthographic = true;
                Vector3 position1 = Camera.main.transform.position;
                position1.y = 30f;
                Camera.main.transform.position = position1;
                break;
        }
    }
    #endregion

    #region util
    /// <summary>
    /// Intersects the ray from point along forward with the plane through origin that has the given
    /// normal, using t = dot(n, origin - point) / dot(n, forward). For point (0, 30, 0), forward
    /// (0, -1, 0), origin zero and normal up, t is 30 and the result is (0, 0, 0). A forward
    /// parallel to the plane makes the divisor zero and the result non-finite.
    /// </summary>
    public static Vector3 Intersection(Vector3 point, Vector3 forward, Vector3 origin, Vector3 normal)
    {
        return point + forward * (Vector3.Dot(normal, origin) - Vector3.Dot(normal, point)) / Vector3.Dot(normal, forward);
    }

    /// <summary>
    /// Writes 1 or 0 into every cell of the clamped square around (x, z). Clamping to mapWidth - 1
    /// and mapHeight - 1 keeps indices inside the map, so a centre far outside collapses onto the
    /// nearest edge cells: with mapWidth 20, x = 50 paints only column 19.
    /// </summary>
    private void Brush(int x, int z,bool isBrush)
    {
        int minX, maxX, minZ, maxZ;
        GetBoundary(x, z, mBrushSize, mBrushSize, mapWidth - 1, mapHeight - 1, out minX, out maxX, out minZ, out maxZ);
        for (int ix = minX; ix <= maxX; ix++)
        {
            for (int iz = minZ; iz <= maxZ; iz++)
            {
                int index = GetIndex(ix, iz);
                blocks[index] = (byte)(isBrush ? 1 : 0);
            }
        }
    }
    /// <summary>
    /// Draws a blue cross on each cell in mCurrentAstarPath, whose entries are cast to int as grid
    /// coordinates. GL.LINES pairs vertices, so the four vertices per node make two diagonals,
    /// inset 0.2 cells from each side.
    /// </summary>
    public void RenderCurrentAstarPath()
    {
        GL.Begin(GL.LINES);

        for (int i = 0; i < mCurrentAstarPath.Count; i++)
        {
            GL.Color(Color.blue);
            FixVec2 nodeGrid = mCurrentAstarPath[i];
            int x = (int)nodeGrid.x;
            int z = (int)nodeGrid.y;
            Vector3 v1 = grid2Screen(x + 0.2f, z + 0.2f);
            GL.Vertex3(v1.x, v1.y, v1.z);
            Vector3 v2 = grid2Screen(x + 0.8f, z + 0.8f);
            GL.Vertex3(v2.x, v2.y, v2.z);
            Vector3 v3 = grid2Screen(x + 0.8f, z + 0.2f);
            GL.Vertex3(v3.x, v3.y, v3.z);
            Vector3 v4 = grid2Screen(x + 0.2f, z + 0.8f);
            GL.Vertex3(v4.x, v4.y, v4.z);
        }
        GL.End();
    }

    /// <summary>
    /// Draws mapWidth + 1 vertical and mapHeight + 1 horizontal lines so that both outer borders
    /// appear, then a red cross on each blocked cell. The red color is set once before that loop
    /// and applies to all later vertices.
    /// </summary>
    private void RenderGrid()
    {
        GL.Begin (GL.LINES);
        //draw v lines
        for (int x = 0; x <= mapWidth; x++) 
        {
            GL.Color(Color.green);
            Vector3 v1 = grid2Screen(x, 0);
			GL.Vertex3(v1.x, v1.y, v1.z);
            Vector3 v2 = grid2Screen(x, mapHeight);
            GL.Vertex3(v2.x, v2.y, v2.z);
        }
        //draw h lines
        for (int z = 0; z <= mapHeight; z++) 
        {
            GL.Color(Color.green);
            Vector3 v1 = grid2Screen(0, z);
            GL.Vertex3(v1.x, v1.y, v1.z);
            Vector3 v2 = grid2Screen(mapWidth, z);
            GL.Vertex3(v2.x, v2.y, v2.z);
        }

        //draw danger red cell
        GL.Color(Color.red);
        for (int x = 0; x < mapWidth; x++) 
        {
            for (int z = 0; z < mapHeight; z++) 
            {
                bool isBlock = this.isBlock(x, z);
                if (isBlock) 
                {
                    Vector3 v1 = grid2Screen(x + 0.2f, z + 0.2f);
                    GL.Vertex3(v1.x, v1.y, v1.z);
                    Vector3 v2 = grid2Screen(x + 0.8f,z + 0.8f);
                    GL.Vertex3(v2.x, v2.y, v2.z);
                    Vector3 v3 = grid2Screen(x + 0.8f, z + 0.2f);
                    GL.Vertex3(v3.x, v3.y, v3.z);
                    Vector3 v4 = grid2Screen(x + 0.2f,z + 0.8f);
                    GL.Vertex3(v4.x, v4.y, v4.z);
                }
            }
        }
        GL.End();
    }

    /// <summary>
    /// Highlights the same clamped square that Brush would paint, one quad per cell, red when
    /// setting and green when cleaning.
    /// </summary>
    private void RenderBrush()
    {
        FixVec2 globalPos = new FixVec2(FixHelper.Float2Fix(currentScreenX), FixHelper.Float2Fix(currentScreenZ));
        FixVec2 gridPos = global2GridFix(globalPos);

        int x = (int)gridPos.x;
        int z = (int)gridPos.y;
        int minX, maxX, minZ, maxZ;
        GetBoundary(x, z, mBrushSize, mBrushSize, mapWidth - 1, mapHeight - 1, out minX, out maxX, out minZ, out maxZ);

        GL.Begin(GL.QUADS);
        var color = (int)mCurrentBrushState == (int)BrushState.Set ? Color.red : Color.green;
        GL.Color(color);
        for (int ix = minX; ix <= maxX; ix++)
        {
            for (int iz = minZ; iz <= maxZ; iz++)
            {
                Vector3 v1 = grid2Screen(ix, iz);
                DrawPane(v1.x, v1.y, v1.z, mapGridSize, mapGridSize);
            }
        }

        GL.End();
    }

    /// <summary>
    /// 根据数据 x, z 和刷的范围 width, height 获取绘制的区域大小,在地图矩阵的区域minX, minZ, maxX, maxZ. 
    /// 这个主要是为了绘制正确不超出选定的范围.
    /// 注意: x, z 参数表示的是数组的下标.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="z"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="maxWidth">地图的宽度</param>
    protected void GetBoundary(int x, int z, int width, int height, int maxWidth, int maxHeight, out int minX, out int maxX, out int minZ, out int maxZ)
    {
        // Half sizes round down, so an odd size gives a centred square and an even size spans one
        // cell more: size 3 covers x-1..x+1, while size 4 covers x-2..x+2, five cells. Near an
        // edge the span is cut short, so x = 0 with size 3 gives 0..1.
        int halfW = width >> 1;
        int halfH = height >> 1;
        minX = Mathf.Clamp(x - halfW, 0, maxWidth);
        maxX = Mathf.Clamp(x + halfW, 0, maxWidth);
        minZ = Mathf.Clamp(z - halfH, 0, maxHeight);
        maxZ = Mathf.Clamp(z + halfH, 0, maxHeight);
    }

    /// <summary>
    /// hleft and vup are zero, so the quad runs from (x, z) to (x + width, z + height) on plane y,
    /// and the corner of a cell sits at grid2Screen(ix, iz).
    /// </summary>
    protected void DrawPane(float x, float y, float z, float width, float height)
    {
        float hleft = 0f * width;
        float hright = 1f * width;
        float vup = 0f * height;
        float vdown = 1f * height;

        GL.Vertex3(x + hleft, y, z + vup);		// top-left vertex of the quad
        GL.Vertex3(x + hleft, y, z + vdown);	// bottom-left vertex of the quad
        GL.Vertex3(x + hright, y, z + vdown);// bottom-right vertex of the quad
        GL.Vertex3(x + hright, y, z + vup);	// top-right vertex of the quad
    }
    #endregion
}
