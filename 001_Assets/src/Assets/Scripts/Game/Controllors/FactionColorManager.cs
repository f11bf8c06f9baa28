/*
 * Builds the display color schemas for the two paint factions from config tables. When the battle
 * room is connected, its FactionMapping picks a DColor row; otherwise row 0 is used. That row's
 * red and blue values select DDisplayColorSchema rows, which are copied into schemas stored under
 * faction 1 and faction 2. Getters fall back to opaque white, or to null, for any other faction.
 */
using System.Collections.Generic;
using Assets.Target.App.Game.AI;
using selritor.sync.controllers.game.actors;
using DALRITRO.Network;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Config;
using UT_Data;

namespace Assets.Target.App.Game.Managers
{
    public class PaintFactionColorManager
    {
        /// <summary>
        /// Only Load fills this map, always with keys 1 (red) and 2 (blue); Clear empties it.
        /// </summary>
        private Dictionary<byte, DisplayColorSchema> m_schemaDict = new Dictionary<byte, DisplayColorSchema>();

        public void Clear()
        {
            m_schemaDict.Clear();
        }

        public void Load()
        {
            // Falls back to color table row 0 when not connected to a battle room.
            int gameModeId = 0;
            if(BattleRoomAgent.singleton.IsConnected)
            {
                gameModeId = BattleRoomAgent.singleton.Config.FactionMapping;
            }

            DColor cTable = Data.Find<DColor>(gameModeId);

            // The color row's red and blue values are ids into the display color schema table.
            DDisplayColorSchema _redColor = Data.Find<DDisplayColorSchema>(cTable.red);
            DDisplayColorSchema _blueColor = Data.Find<DDisplayColorSchema>(cTable.blue);

            DisplayColorSchema red = new DisplayColorSchema();
            red.Paint = _redColor.paint;
            red.Effect = _redColor.effect;
            red.RedMask = _redColor.redMask;
            red.GreenMask = _redColor.greenMask;
            red.BlueMask = _redColor.blueMask;

            DisplayColorSchema blue = new DisplayColorSchema();
            blue.Paint = _blueColor.paint;
            blue.Effect = _blueColor.effect;
            blue.RedMask = _blueColor.redMask;
            blue.GreenMask = _blueColor.greenMask;
            blue.BlueMask = _blueColor.blueMask;

            // Load overwrites both keys, so calling it again replaces the schemas without needing
            // Clear first.
            m_schemaDict[1] = red;
            m_schemaDict[2] = blue;
        }

        public UnityEngine.Color GetFactionColor(byte faction)
        {
            DisplayColorSchema schema;
            if (m_schemaDict.TryGetValue(faction, out schema))
            {
                return schema.Paint;
            }

            // Any faction without a schema, such as 0 or any faction before Load, gets opaque
            // white.
            return new UnityEngine.Color(1, 1, 1, 1f);
        }

        public UnityEngine.Color GetEffectColor(byte faction)
        {
            DisplayColorSchema schema;
            if (m_schemaDict.TryGetValue(faction, out schema))
            {
                return schema.Effect;
            }

            return new UnityEngine.Color(1, 1, 1, 1f);
        }

        public DisplayColorSchema GetColorSchema(byte faction)
        {
            DisplayColorSchema schema;
            if (m_schemaDict.TryGetValue(faction, out schema))
            {
                return schema;
            }
            // Unlike the color getters, this one returns null for an unknown faction, so callers
            // must check the result.
            return null;
        }
    }
}
