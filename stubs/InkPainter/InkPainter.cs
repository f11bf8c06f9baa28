// Stand-in for Es.InkPainter (the paint-on-mesh plugin, in the fork the game uses): Brush and InkCanvas.
// Nothing is drawn: a canvas keeps the paints it was given until it is reset or released.
using System.Collections.Generic;
using UnityEngine;

namespace Es.InkPainter
{
    public class Brush
    {
        public enum ColorBlendType
        {
        }

        public enum NormalBlendType
        {
        }

        public enum HeightBlendType
        {
        }

        // the normal and height maps and the blend modes only change how a real canvas draws
        public Brush(Texture brushTexture, float scale, float radius, Color color, Texture brushNormalTexture, float normalBlend,
            Texture brushHeightTexture, float heightBlend, ColorBlendType colorBlending, NormalBlendType normalBlending, HeightBlendType heightBlending)
        {
            BrushTexture = brushTexture;
            Scale = scale;
            Radius = radius;
            Color = color;
        }

        public Texture BrushTexture { get; set; }
        public float Scale { get; set; }
        public float Radius { get; set; }
        public Color Color { get; set; }
    }

    public class InkCanvas : MonoBehaviour
    {
        public struct PaintRecord
        {
            public Brush Brush;
            public Vector3 WorldPosition;
            public float Scale;
            public Color Color;
        }

        static uint s_NextUUID;

        List<PaintRecord> m_Paints = new List<PaintRecord>();

        public uint UUID { get; private set; }

        /// <summary>What was painted on this canvas since it was last reset or released.</summary>
        public IList<PaintRecord> Paints
        {
            get { return m_Paints.AsReadOnly(); }
        }

        // a copy made by Instantiate is a canvas of its own
        void Awake()
        {
            UUID = ++s_NextUUID;
            m_Paints = new List<PaintRecord>();
        }

        /// <summary>Paints the brush once at each world position, with that position's scale and colour.</summary>
        public void Paint_MultipleUV(Brush brush, Vector3[] worldPositions, float[] scales, Color[] colors, Camera renderCamera)
        {
            for (int i = 0; i < worldPositions.Length; i++)
            {
                m_Paints.Add(new PaintRecord { Brush = brush, WorldPosition = worldPositions[i], Scale = scales[i], Color = colors[i] });
            }
        }

        public void ResetPaint()
        {
            m_Paints.Clear();
        }

        public void ReleasePaint()
        {
            m_Paints.Clear();
        }
    }
}
