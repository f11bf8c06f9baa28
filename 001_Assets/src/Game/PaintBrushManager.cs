/*
 * Builds and caches paint brushes at discrete tile sizes. The constructor registers one
 * descriptor, id 1, with tile sizes 2 to 10. Load must run before any lookup: it creates one base
 * TiledBrush per id and level, and creating the first one loads the textures. GetBrushWithColor
 * clones a base brush once per faction and caches the copy. Clear also removes the descriptors, so
 * calling Load after Clear builds nothing.
 */
using System;
using System.Collections.Generic;
using Es.InkPainter;
using Assets.Target.App.Game.Utils;
using DALRITRO.Basic.Collections;
using DALRITRO.Basic.FixNum;
using UnityEngine;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Logging;


namespace Assets.Target.App.Game.Managers
{
    /// <summary>
    /// Describes one brush type: texture names, base scale and radius, blend modes, and the allowed
    /// tile-size range that TiledBrush uses as its level bounds.
    /// </summary>
    public class TiledBrushDescriptor
    {
        public TiledBrushDescriptor(byte id)
        {
            ID = id;
        }

        public byte ID { get; protected set; }
        public string ContentTextureName { get; set; }
        public string NormalTextureName { get; set; }
        public string HeightTextureName { get; set; }
        public float Scale { get; set; }
        public float Radius { get; set; }
        public float NormalBlendFactor { get; set; }
        public float HeightBlendFactor { get; set; }

        public Texture2D ContentTexture { get; protected set; }
        public Texture2D NormalTexture { get; protected set; }
        public Texture2D HeightTexture { get; protected set; }

        public Brush.ColorBlendType ColorBlending { get; set; }
        public Brush.NormalBlendType NormalBlending { get; set; }
        public Brush.HeightBlendType HeightBlending { get; set; }

        public byte TileSizeMin { get; set; }
        public byte TileSizeMax { get; set; }

        protected bool mLoaded = false;

        /// <summary>
        /// The first call loads the content and normal textures from the hero bundle, and mLoaded
        /// stops later calls from loading them again. Every call returns a new brush that shares
        /// those textures.
        /// </summary>
        public TiledBrush CreateBrushWithLevel(byte level)
        {
            if (!mLoaded)
            {
                ContentTexture = AssetLoader.LoadAsset<UnityEngine.Texture2D>(ManifestType.hero, "herocommon/res.assetbundle", ContentTextureName);
                NormalTexture = AssetLoader.LoadAsset<UnityEngine.Texture2D>(ManifestType.hero, "herocommon/res.assetbundle", NormalTextureName);
                mLoaded = true;
            }

            TiledBrush brush = new TiledBrush(this, level);

            return brush;
        }
    }

    public class TiledBrush : Brush
    {
        public TiledBrush(TiledBrushDescriptor desc, byte tileSize)
            : base(desc.ContentTexture,
            desc.Scale,
            desc.Radius,
            Color.white,
            desc.NormalTexture,
            desc.NormalBlendFactor,
            desc.HeightTexture,
            desc.HeightBlendFactor,
            desc.ColorBlending,
            desc.NormalBlending,
            desc.HeightBlending)
        {
            mDescriptor = desc;
            ID = desc.ID;

            TileSize = tileSize;
            // The center area is one tile smaller, but never below 1: tile size 4 gives 3, and
            // tile sizes 2 or 1 give 1.
            CenterTileSize = (byte)Math.Max(1, TileSize - 1);

            CenterSurrounds = TileMath.GetTileSurroundList(CenterTileSize);
            AllTiles = TileMath.GetTileSurroundList(TileSize);
            Surrounds = TileMath.TileSlice(AllTiles, CenterSurrounds);

            // Both values scale linearly with tile size. With descriptor 1 (scale 0.021, radius
            // 0.36), level 4 gives a scale of 0.084 and a radius of 1.44.
            Scale = mDescriptor.Scale * TileSize;
            Radius = mDescriptor.Radius * TileSize;

            // Computed in the fixed-point Fix type from CenterTileSize, so it follows the center
            // area rather than the full tile size.
            CollidarRadius = Fix.Ratio(CenterTileSize, 1) * Fix.Half + Fix.Half;
        }

        /// <summary>
        /// Rebuilds a brush from the same descriptor and tile size, so the tile lists are
        /// recomputed and the color starts as the white passed to the base constructor.
        /// GetBrushWithColor sets the real color afterwards.
        /// </summary>
        public TiledBrush(TiledBrush brush)
            : this(
            brush.mDescriptor,
            brush.TileSize)
        {
            mDescriptor = brush.mDescriptor;
            TileSize = brush.TileSize;
        }

        public byte ID { get; protected set; }
        public byte TileSize { get; protected set; }
        public byte CenterTileSize { get; protected set; }

        public Fix CollidarRadius { get; protected set; }
        public List<TVector2<Fix>> AllTiles { get; set; }
        public List<TVector2<Fix>> Surrounds { get; set; }
        public List<TVector2<Fix>> CenterSurrounds { get; set; }

        protected TiledBrushDescriptor mDescriptor;

        /// <summary>
        /// Inclusive bounds taken from the descriptor, which are 2 to 10 for the default brush.
        /// </summary>
        protected bool isBrushLevelInRange(byte brushLevel)
        {
            return brushLevel >= GetMinBrushLevel() && brushLevel <= GetMaxBrushLevel();
        }

        /// <summary>
        /// Random.Range with ints excludes its upper bound, so the candidates are base through
        /// base+range-1. Example: base 9, range 3 can give 9, 10 or 11; 11 is above 10, so it falls
        /// back to 9.
        /// </summary>
        public byte GetRandomBrushLevel(byte brushLevelBase, byte range)
        {
            byte randomLevel = (byte)(UnityEngine.Random.Range(0, range) + brushLevelBase);
            if(isBrushLevelInRange(randomLevel))
            {
                return randomLevel;
            }
            return brushLevelBase;
        }

        public byte GetMinBrushLevel()
        {
            return mDescriptor.TileSizeMin;
        }

        /// <summary>
        /// Tries TileSize+maxRange and counts down to TileSize, returning the first level in range.
        /// Example: TileSize 8, maxRange 4 and max 10 rejects 12 and 11 and returns 10. If no
        /// candidate is in range, it returns TileSize unchanged.
        /// </summary>
        public byte GetLargerBrushLevel(int maxRange)
        {
            int level;
            for (int i = maxRange; i >= 0; i--)
            {
                level = TileSize + i;
                if (isBrushLevelInRange((byte)level))
                {
                    return (byte)level;
                }
            }
            return TileSize;
        }

        public byte GetMaxBrushLevel()
        {
            return mDescriptor.TileSizeMax;
        }
    }


    public class PaintBrushManager
    {
        /// <summary>
        /// These bounds become the default descriptor's TileSizeMin and TileSizeMax.
        /// </summary>
        public static readonly byte BRUSH_LEVEL_MIN = 2;
        public static readonly byte BRUSH_LEVEL_MAX = 10;
        public static readonly byte BRUSH_AUTO_INCREASE_LEVEL = 4;

        /// <summary>
        /// Keyed first by brush id, then by level; filled only by Load.
        /// </summary>
        protected Dictionary<byte, Dictionary<byte, TiledBrush>> mBrushCache = new Dictionary<byte, Dictionary<byte, TiledBrush>>();
        protected Dictionary<byte, TiledBrushDescriptor> mBrushDiscriptors = new Dictionary<byte, TiledBrushDescriptor>();
        /// <summary>
        /// Keyed by the base brush instance, then by faction. Each entry is a per-faction clone
        /// carrying that faction's color.
        /// </summary>
        protected Dictionary<TiledBrush, Dictionary<byte, TiledBrush>> mColoredTiledBrushCache = new Dictionary<TiledBrush, Dictionary<byte, TiledBrush>>();

        /// <summary>
        /// Registers only descriptor id 1. Its base scale and radius are multiplied by 1.5.
        /// </summary>
        public PaintBrushManager()
        {
            TiledBrushDescriptor baseBrushData = new TiledBrushDescriptor(1);
            baseBrushData.ContentTextureName = "Brush_2";
            baseBrushData.NormalTextureName = "BrushNormal_2";

            float baseScale = 1.5f;

            baseBrushData.Scale = 0.014f * baseScale;
            baseBrushData.Radius = 0.24f * baseScale;

            baseBrushData.NormalBlendFactor = 1.0f;
            baseBrushData.ColorBlending = default(Brush.ColorBlendType);
            baseBrushData.NormalBlending = default(Brush.NormalBlendType);

            baseBrushData.TileSizeMin = BRUSH_LEVEL_MIN;
            baseBrushData.TileSizeMax = BRUSH_LEVEL_MAX;

            mBrushDiscriptors[baseBrushData.ID] = baseBrushData;
        }

        protected bool onLoad()
        {
            foreach (var brushDesc in mBrushDiscriptors)
            {
                var desc = brushDesc.Value;

                var levelDic = new Dictionary<byte, TiledBrush>();
                mBrushCache[brushDesc.Key] = levelDic;

                // Creates one brush per level, both ends included, which is 9 brushes for levels 2
                // to 10.
                for (byte i = desc.TileSizeMin; i <= desc.TileSizeMax; ++i)
                {
                    TiledBrush brush = desc.CreateBrushWithLevel(i);
                    levelDic[i] = brush;
                }
            }
            return true;
        }

        public bool Load()
        {
            return onLoad();
        }

        protected void cleanBrush(TiledBrush brush)
        {
        }

        /// <summary>
        /// Passes every base and colored brush to cleanBrush, then empties all three maps,
        /// descriptors included.
        /// </summary>
        public void Clear()
        {
            foreach (var idCache in mBrushCache)
            {
                foreach (var levelCache in idCache.Value)
                {
                    cleanBrush(levelCache.Value);
                }
            }

            foreach (var fBrushCache in mColoredTiledBrushCache)
            {
                foreach (var fLevelCache in fBrushCache.Value)
                {
                    cleanBrush(fLevelCache.Value);
                }
            }

            mBrushCache.Clear();
            mBrushDiscriptors.Clear();

            mColoredTiledBrushCache.Clear();
        }

        /// <summary>
        /// Logs which part was missing, the id or the level, and returns null. Before Load, every
        /// id counts as missing.
        /// </summary>
        public TiledBrush getBaseBursh(byte brushId, byte brushLevel)
        {
            Dictionary<byte, TiledBrush> levelCache = null;

            if (mBrushCache.TryGetValue(brushId, out levelCache))
            {
                TiledBrush brush = null;
                if (levelCache.TryGetValue(brushLevel, out brush))
                {
                    return brush;
                }
                else
                {
                    SCLogger.LogError("Brush level not exist:[{0}.{1}]", brushId, brushLevel);
                    return null;
                }
            }

            SCLogger.LogError("Brush id not exist:[{0}]", brushId);
            return null;
        }

        /// <summary>
        /// The color argument matters only the first time a faction asks for a given base brush.
        /// Later calls return the cached clone with its original color.
        /// </summary>
        public TiledBrush GetBrushWithColor(byte brushId, byte brushLevel, byte faction, Color color)
        {
            TiledBrush brush = null;
            TiledBrush tiledBrush = getBaseBursh(brushId, brushLevel);
            if (tiledBrush == null)
            {
                return null;
            }

            Dictionary<byte, TiledBrush> cached = null;
            if (mColoredTiledBrushCache.TryGetValue(tiledBrush, out cached))
            {
            }
            else
            {
                cached = new Dictionary<byte, TiledBrush>();
                mColoredTiledBrushCache[tiledBrush] = cached;
            }

            if (cached.TryGetValue(faction, out brush))
            {
                return brush;
            }

            // Cloning keeps the shared base brush white for other factions.
            brush = new TiledBrush(tiledBrush);
            cached[faction] = brush;

            brush.Color = color;

            return brush;
        }
    }
}
