/*
 * Builds a dotted event path from segments and posts it once as an HTTP command named "sl". The
 * command is tagged with a per-run session token, a global sequence number, the device identifier
 * and the category. Callers chain AppendSegment calls after Create, then call Send.
 */
using SFSLitJson;
using UnityEngine;
using DALRITRO.Network.Http;

namespace DALRITRO.Basic.Trackers {
    public sealed class GMTracker {
        /// <summary>
        /// Session token indicates user log in the game
        /// </summary>
        public static readonly string SESSION_TOKEN = Random.Range(1000, 9999).ToString();


        public enum CategoryType {
            Session,
            Battle,
            Tutorial,
            BattleRoom
        }

        public static readonly string SEGMENT_BATTLE_PVP_STATE = "battle.pvp.state";
        public static readonly string SEGMENT_BATTLE_PVP_REPLAY = "battle.replay.state";
        public static readonly string SEGMENT_BATTLE_ROOM_USER_ADD = "battleroom.user.add";
        public static readonly string SEGMENT_BATTLE_ROOM_USER_REMOVE = "battleroom.user.remove";
        public static readonly string SEGMENT_BATTLE_ROOM_STATE = "battleroom.state";
        public static readonly string SEGMENT_BATTLE_PVP_INPUT_CLICK = "battle.pvp.input.click";
        public static readonly string SEGMENT_BATTLE_PVP_GAMEPLAY_TICK = "battle.pvp.gameplay.tick";
        public static readonly string SEGMENT_SESSION_GAME = "session.game";
        public static readonly string SEGMENT_TUTORIAL_STAGE = "tutorial.stage";

        public static readonly string SEPARATOR = ".";

        /// <summary>
        /// This counter is shared by every tracker, and the pre-increment in Send makes the first
        /// sequence number sent 1.
        /// </summary>
        private static int sSeqGenerator = 0;

        private string mContent;

        private GMTracker(CategoryType category) {
            this.Category = category;
        }

        public CategoryType Category { get; private set; }
        public bool IsTracked { get; private set; }

        public GMTracker AppendSegment(string seg) {
            // The first segment is stored as it is and later ones are joined with SEPARATOR, so
            // "battle" then "pvp" gives "battle.pvp".
            if (string.IsNullOrEmpty(this.mContent)) {
                this.mContent = seg;
            }
            else {
                this.mContent += SEPARATOR;
                this.mContent += seg;
            }
            return this;
        }

        public void Send() {
            // Repeated Send calls on the same tracker do nothing, so each tracker uses at most one
            // sequence number.
            if (this.IsTracked) return;

            var cmd = new HttpCommand();
            cmd.Name = "sl";
            cmd.Params["token"] = SESSION_TOKEN;
            cmd.Params["seq"] = ++sSeqGenerator;
            cmd.Params["uid"] = SystemInfo.deviceUniqueIdentifier;
            cmd.Params["category"] = this.Category.ToString();
            cmd.Params["separator"] = SEPARATOR;
            cmd.Params["ext"] = this.mContent;

            HttpClient.singleton.SendCommand(cmd);
            this.IsTracked = true;
        }

        public static GMTracker Create(CategoryType category) {
            return new GMTracker(category);
        }
    }
}
