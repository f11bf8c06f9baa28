/*
 * Builds a one-shot analytics custom event named after its category. Callers add optional string
 * metadata by chaining AddMeta before Send.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace DALRITRO.Basic.Trackers {
    public sealed class AnalyticsTracker {
        private Dictionary<string, object> mMetaData = new Dictionary<string, object>();
        public enum TrackerCategory {
            Rookie,
            BattleStatet,
            BattleTick
        }
        /// <summary>
        /// The constructor is private, so instances come only from Create.
        /// </summary>
        AnalyticsTracker(TrackerCategory category) {
            this.Category = category;
        }

        public TrackerCategory Category { get; private set; }
        public bool IsTracked { get; private set; }

        /// <summary>
        /// Removing the key first lets a repeated key overwrite its earlier value instead of making
        /// Add throw.
        /// </summary>
        public AnalyticsTracker AddMeta(string key, string val) {
            this.mMetaData.Remove(key);
            this.mMetaData.Add(key, val);
            return this;
        }

        public void Send() {
            // Each tracker sends at most once; later calls return without doing anything.
            if (this.IsTracked) return;
            if (mMetaData.Count > 0) {
                var category = this.Category;
Analytics.CustomEvent(category.ToString(), mMetaData);
            } else {
Analytics.CustomEvent(Category.ToString());
            }
            this.IsTracked = true;
        }

        public static AnalyticsTracker Create(TrackerCategory category) {
            return new AnalyticsTracker(category);
        }
    }
}
