/*
 * Declares configuration record types that derive from Data. Each is tagged by DataAttribute with
 * a name and exposes [Field] members: a color pair, items, a display color scheme, map info and
 * role attributes. DItem and DMapInfo add static lookups that pass GetData a predicate matching a
 * record's inherited id. DItem also maps its free-text type to an enum.
 */
using DALRITRO.Basic.Config;
using System;
using UnityEngine;
namespace UT_Data {
    [DataAttribute("color")]
    public class DColor : Data {
        [Field]
        public int red;
        [Field]
        public int blue;
    }
    [DataAttribute("item")]
    public class DItem : Data {
        public enum ItemType {
            none,
            role,
            score,
            point,
            rainbow,
        }
        [Field]
        public string type;
        ItemType m_Type;
        [Field]
        public string name;
        [Field]
        public int value;
        [Field]
        public string description;
        /// <summary>
        /// The value is recomputed on every read from the trimmed type string. m_Type is simply
        /// overwritten with each result.
        /// </summary>
        public ItemType Type {
            get {
                m_Type = String2ItemType(type.Trim());
                return m_Type;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive after trimming. " rainbow " gives rainbow, while
        /// "Rainbow" or any unknown word falls back to none.
        /// </summary>
        public static ItemType String2ItemType(string txt) {
            var _type = ItemType.none;
            switch(txt.Trim()) {
            case "role":
                _type = ItemType.role;
                break;
            case "score":
                _type = ItemType.score;
                break;
            case "point":
                _type = ItemType.point;
                break;
            case "rainbow":
                _type = ItemType.rainbow;
                break;
            }
            return _type;
        }

        /// <summary>
        /// The predicate uses a direct cast to DItem and compares the id inherited from Data with
        /// the requested one.
        /// </summary>
        public static DItem GetItem(int id) {
            return GetData<DItem>((data) => {
                var item = (DItem)data;
                return item.id == id;
            });
        }

    }
}






namespace UT_Data {
    [DataAttribute("displayColorSchema")]
    public class DDisplayColorSchema : Data {
        /// <summary>
        /// All five members are UnityEngine.Color values: a paint color, an effect color and three
        /// channel masks.
        /// </summary>
        [Field]
        public Color paint;
        [Field]
        public Color effect;
        [Field]
        public Color redMask;
        [Field]
        public Color greenMask;
        [Field]
        public Color blueMask;
    }

}







namespace UT_Data {
    [DataAttribute("mapInfo")]
    public class DMapInfo : Data {

        [Field]
        public string thumbnailBundleName;

        [Field]
        public string thumbnail;

        [Field]
        public string miniMapBundleName;

        [Field]
        public string miniMapTerrain;

        [Field]
        public string miniMapBuild;

        // 地形.x范围，尽量左右对称
        [Field]
        public Vector2 worldRangeX;

        // 地形.z范围，尽量左右对称
        [Field]
        public Vector2 worldRangeZ;

        /// <summary>
        /// Matches a record whose inherited id equals the requested one, the same way DItem.GetItem
        /// does.
        /// </summary>
        public static DMapInfo GetMapInfo(int id) {
            return GetData<DMapInfo>((data) => {
                var mi = data as DMapInfo;
                return mi.id == id;
            });
        }
    }

}
///
/// Data
/// role
///
namespace UT_Data {
    /// <summary>
    /// Tagged "role" in the data, this record holds one profession's mesh paths, brush level,
    /// movement and ammunition tuning, audio and animation ids, and life and power limits.
    /// </summary>
    [DataAttribute("role")]
    public class DProfession : Data {
        // mesh
        [Field]
        public string bodyMeshPath;
        [Field]
        public string weaponMeshPath;
        
        /// <summary>
        /// A byte, so its values range from 0 to 255.
        /// </summary>
        [Field]
        public byte brushLevel;

        // colors
        [Field]
        public int ambient;



        // player basic attribute

        // unit meter/second
        [Field]
        public float move_speed;

        // unit meter/second
        [Field]
        public float sneak_speed;

        // unit meter/second
        [Field]
        public float move_fire_speed;

        // percent
        [Field]
        public float invade_speed_k;

        // percent
        [Field]
        public float security_speed_k;

        // unit 1
        [Field]
        public int bullet_capacity;

        // unit 1
        [Field]
        public int bullet_consume;

        // unit 1/s
        [Field]
        public float bullet_recover;

        // percent
        [Field]
        public float invade_bullet_k;

        // percent
        [Field]
        public float security_bullet_k;

        // audio
        [Field]
        public int born_audio;
        [Field]
        public int death_audio;
        [Field]
        public int move_audio;

        // animations

        [Field]
        public int body;
        [Field]
        public int fashion;
        [Field]
        public int weapon;

        [Field]
        public int wing;
        [Field]
        public int fire;

        [Field]
        public int move_forward_fire;
        [Field]
        public int move_back_fire;
        [Field]
        public int move_left_fire;
        [Field]
        public int move_right_fire;

        [Field]
        public int trick;
        [Field]
        public int ready_sneak;
        [Field]
        public int run_sneak;


        /* level profession attribute */

        [Field]
        public int lifeMax;

        [Field]
        public int powerMax;

        [Field]
        public int autoUpLifeBeHitSecond;

        [Field]
        public int autoUpLifeSecond;

        [Field]
        public int autoUpPowerSecond;

        [Field]
        public int sneakAutoUpLifeSecond;

        [Field]
        public int sneakAutoUpPowerSecond;

        [Field]
        public int factionAutoUpLifeSecond;

        [Field]
        public int factionAutoDownLifeSecond;
    }
}
