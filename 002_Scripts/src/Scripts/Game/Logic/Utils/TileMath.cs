/*
 * Builds lists of tile offsets around a centre tile for a brush of a given size, and subtracts one
 * such list from another by comparing the x and y of each tile.
 */
using System.Collections.Generic;
using DALRITRO.Basic.Collections;
using DALRITRO.Basic.FixNum;

namespace Assets.Target.App.Game.Utils
{
    /// <summary>
    /// 格子笔刷的覆盖范围: 以中心格为原点的偏移列表
    /// </summary>
    public static class TileMath
    {
        /// <summary>
        /// 直径为tileSize格的圆所覆盖的格子(格子中心到原点的距离不超过tileSize/2)
        /// </summary>
        public static List<TVector2<Fix>> GetTileSurroundList(byte tileSize)
        {
            var result = new List<TVector2<Fix>>();
            int reach = tileSize / 2;
            int diameterSquare = tileSize * tileSize;
            for (int y = -reach; y <= reach; ++y)
            {
                for (int x = -reach; x <= reach; ++x)
                {
                    // Multiplying by 4 keeps the test in integers: it is x²+y² ≤ (tileSize/2)².
                    // For tileSize 3 the whole 3×3 square is kept, since (1,1) gives 8 ≤ 9; for
                    // tileSize 2 a plus of 5 is kept, since (1,1) gives 8 > 4; for tileSize 0 only
                    // (0,0) is kept.
                    if (4 * (x * x + y * y) <= diameterSquare)
                    {
                        result.Add(new TVector2<Fix>(x, y));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// all中去掉part里也有的格子
        /// </summary>
        public static List<TVector2<Fix>> TileSlice(List<TVector2<Fix>> all, List<TVector2<Fix>> part)
        {
            var result = new List<TVector2<Fix>>();
            foreach (var tile in all)
            {
                // Each tile of all is checked against every tile in part, and duplicates in all
                // are all kept.
                if (!part.Exists(p => p.x == tile.x && p.y == tile.y))
                {
                    result.Add(tile);
                }
            }
            return result;
        }
    }
}
