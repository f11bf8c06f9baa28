/*
 * Provides a depth-first name search over a Transform hierarchy that ignores letter case under the
 * current culture.
 */
using UnityEngine;

namespace selritor.sync.controllers.game.actors
{
    public class EffectHelper : MonoBehaviour
    {
        public static Transform FindChildByName(Transform root, string name)
        {
            if (root == null)
            {
                return null;
            }
            // The root itself is tested first, and the first match in child order wins. The search
            // returns null when nothing matches, and also when root is null.
            if (string.Equals(root.gameObject.name, name, System.StringComparison.CurrentCultureIgnoreCase))
            {
                return root;
            }
            for (int i = 0; i < root.childCount; i++)
            {
                var child = root.GetChild(i);
                var target = FindChildByName(child, name);
                if (target != null)
                {
                    return target;
                }
            }
            return null;
        }
    }

}
