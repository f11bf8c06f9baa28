/*
 * Maps property keys to Property objects for one logic object and creates each one on first access
 * through the indexer. Modifications are made by key and can be clamped by other properties named
 * as min and max bounds. It also offers a combined content hash, a text dump and iteration over
 * all stored properties.
 */
using DALRITRO.Basic.FixNum;
using DALRITRO.Sync.Controllers;
using DALRITRO.Sync.Data;
using System.Collections.Generic;
using System.Text;

namespace DALRITRO.AbilitySystem.Properties {
    public class PropertyManager : IContentVarifiable {
        public LogicObject Owner { get; private set; }

        public PropertyManager(LogicObject owner)
        {
            this.Owner = owner;
        }

        public bool HasProperty(PropertyKey type)
        {
            // Unlike the indexer, this check never creates an entry.
            bool value = mPropertyMapping.ContainsKey((int)type);
            return value;
        }

        public Property this[PropertyKey propType] {
            get {
                Property property = null;
                // Reading an unknown key inserts a new Property whose base and current value are
                // zero, so lookups add entries.
                if(!mPropertyMapping.TryGetValue((int)propType, out property))
                {
                     property = new Property();
                    mPropertyMapping.Add((int)propType, property);
                }
                return  property; 
            }
        }
        public Fix ApplyModification(PropertyKey propKey, Property.ModifiyOperation op, Fix param)
        {
            var property = this[propKey];
            if(property != null)
            {
                return property.ApplyModification(op, param);
            }
            return Fix.Zero;
        }

        /// <summary>
        /// 根据属性的范围约束，改变属性的值
        /// </summary> 
        /// <returns>最终改变量</returns>
        public Fix ApplyModificationWithRangeProtectors( PropertyKey propKey, Property.ModifiyOperation op, Fix param, PropertyKey? minProtectorKey, PropertyKey? maxProtectorKey )
        {
            var property = this[propKey];
            if(property != null)
            {
                var oldValue = property.Value;
                property.ApplyModification(op, param);
                Property minProperty = null;
                Property maxProperty = null;
                // A protector is fetched only if it already exists, so naming an absent bound key
                // neither creates it nor clamps against zero.
                if(minProtectorKey.HasValue && this.HasProperty(minProtectorKey.Value))
                {
                    minProperty = this[minProtectorKey.Value];
                }
                if(maxProtectorKey.HasValue && this.HasProperty(maxProtectorKey.Value))
                {
                    maxProperty = this[maxProtectorKey.Value];
                }
                property.ApplyRangeProtectors(minProperty, maxProperty);
                // Returns the net change after clamping: value 90 with max 100 and ConstantAdd 30
                // goes to 120, is clamped to 100 and returns 10.
                return property.Value - oldValue;
            }
            return Fix.Zero;
        }

        public int GetContentHashCode() {
            int hashCode = 0;
            foreach(var pair in mPropertyMapping)
            {
                // XOR combines the hashes without depending on dictionary order.
                hashCode ^= pair.Value.GetContentHashCode();
            }
            return hashCode;
        }

        public string Dump()
        {
            var sb = new StringBuilder();
            foreach(var pair in mPropertyMapping)
            {
                // Keys print as their integer value, not as the enum name.
                sb.AppendFormat("{0}:{1}\n", pair.Key.ToString(), pair.Value.Value);
            }
            return sb.ToString();
        }

        public void Foreach(System.Action<PropertyKey, Property> action)
        {
            foreach (var pair in mPropertyMapping)
            {
                action((PropertyKey)pair.Key, pair.Value);
            }
        }

        Dictionary<int, Property> mPropertyMapping = new Dictionary<int, Property>(); 
    }
}
