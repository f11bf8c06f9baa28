/*
 * Extension methods on GameObject for walking, searching, creating, reparenting, destroying and
 * layering scene objects, and for wiring EventTrigger callbacks. ChildrenForeach is the
 * depth-first walk that SearchChildren and SearchChildrenByType build on, and it never visits the
 * starting object. The creation helpers name new objects from a running number when no name is
 * given, then attach them through SetParent, which keeps local transform values. FindChildByPath
 * and GetPath work with slash-separated names of the kind Transform.Find accepts.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.EventSystems;
using System;
using DALRITRO.Basic.Config;

namespace DALRITRO.UnityExtention
{
    /// <summary>
    /// Extension of Unity GameObject
    /// </summary>
    public static class GameObjectExtension
    {
        /// <summary>
        /// 遍历子对象
        /// </summary>
        /// <param name="thiz"></param>
        /// <param name="action">对Child操作函数</param>
        /// <param name="recursively">是否递归遍历</param>
        public static void ChildrenForeach(this GameObject thiz, Action<GameObject> action, bool recursively = true)
        {
            if (null == thiz)
            {
                return;
            }
            for (int nIndex = 0; nIndex < thiz.transform.childCount; nIndex++)
            {
                GameObject goChild = thiz.transform.GetChild(nIndex).gameObject;
                // A null action is skipped but the tree is still walked.
                if (null != action)
                {
                    // Pre-order: each child goes to the action before its own children. For A with
                    // children B (which has child C) and D, the order is B, C, D.
                    action(goChild);
                }

                if (recursively)
                {
                    ChildrenForeach(goChild, action, recursively);
                }
            }
        }

        /// <summary>
        /// 搜索一个符合条件的下级对象列表，按照通常O(n)的复杂度遍历,适用于节点较深的情况
        /// </summary>
        /// <param name="thiz"></param>
        /// <param name="filter">筛选符合条件的下级对象</param>
        /// <returns></returns>
        public static List<GameObject> SearchChildren(this GameObject thiz, Predicate<GameObject> filter)
        {
            List<GameObject> result = new List<GameObject>();

            // Results follow the walk order and never include thiz itself.
            Action<GameObject> call = (GameObject go) => {
                if (filter(go)) { result.Add(go); }
            };

            ChildrenForeach(thiz, call);

            return result;
        }

        /// <summary>
        /// 逐个比对子孙对象是否有想要搜索的类型，按照O(m*n)的复杂度递归遍历全部子对象，适用于节点较浅的情况
        /// </summary>
        /// <param name="thiz"></param>
        /// <param name="typeFilter">类型列表</param>
        /// <returns>返回搜到的类型列表</returns>
        public static Dictionary<Type, List<Component>> SearchChildrenByType(this GameObject thiz, HashSet<Type> typeFilter)
        {
            var result = new Dictionary<Type, List<Component>>();

            Action<GameObject> call = (GameObject go) =>
            {
                foreach (Type t in typeFilter)
                {
                    // GetComponent yields one component per type, so an object holding two of the
                    // same type adds only one. Types never matched get no key in the result.
                    Component component = go.GetComponent(t);
                    if (null != component)
                    {
                        List<Component> listComponent = null;
                        if (!result.TryGetValue(t, out listComponent))
                        {
                            listComponent = new List<Component>();
                            result[t] = listComponent;
                        }
                        listComponent.Add(component);
                    }
                }
            };

            ChildrenForeach(thiz, call);

            return result;
        }

        /// <summary>
        /// 获取任意一个GameObject相对于指定的上级引用之间的路径
        /// </summary>
        /// <param name="thiz"></param>
        /// <param name="root"></param>
        /// <param name="divider"></param>
        /// <returns></returns>
        public static string GetPath(this GameObject thiz, GameObject root, char divider = '/')
        {
            GameObject parent = thiz;
            StringBuilder path = new StringBuilder(thiz.name);
            // Example: in Canvas/Panel/Button, Button.GetPath(Canvas) yields "Panel/Button". The
            // loop also stops at an object with no parent, so with root null or not an ancestor
            // the top object's name is left out.
            parent = (null != parent.transform.parent) ? parent.transform.parent.gameObject : null;
            while (null != parent && parent != root && parent.transform.parent != null)
            {
                path.Insert(0, divider);
                path.Insert(0, parent.name);
                parent = parent.transform.parent.gameObject;
            }
            return path.ToString();
        }

        /// <summary>
        /// 通过相对路径查找自物体
        /// </summary>
        /// <param name="thiz"></param>
        /// <param name="strPath">the relative path to level of the thiz object</param>
        /// <returns></returns>
        public static GameObject FindChildByPath(this GameObject thiz, string strPath)
        {
            // Returns thiz for a null object, an empty path or a path equal to its own name. The
            // name test is also how a child matches during the recursive descent.
            if(thiz == null || strPath == thiz.name || string.IsNullOrEmpty(strPath))
            {
                return thiz;
            }

            // gameobject to be found
            GameObject goFound = null;

            // first, search for children
            for(int index = 0; index < thiz.transform.childCount; index++)
            {
                Transform child = thiz.transform.GetChild(index);
                GameObject go_child = child.gameObject;
                // Each child's call runs its own descent and then its own upward search. So once
                // the first child's subtree fails, Transform.Find has already been tried on thiz
                // and all its ancestors. The first hit in child order wins.
                goFound = FindChildByPath(go_child, strPath);
                if (goFound != null)
                {
                    break;
                }
            }

            // secondly, search for parents
            if (goFound == null)
            {
                GameObject go = thiz;
                while (go != null && go.transform.parent != null)
                {
                    go = go.transform.parent.gameObject;
                    // Find resolves strPath relative to each ancestor in turn, so a path with
                    // slashes can match here even though the name test never matches one.
                    Transform tranFound = go.transform.Find(strPath);
                    if (tranFound != null)
                    {
                        goFound = tranFound.gameObject;
                        break;
                    }
                }
            }

            return goFound;
        }
        /// <summary>
        /// 获取下级子孙节点列表
        /// </summary>
        /// <param name="thiz"></param>
        /// <returns></returns>
        public static List<GameObject> GetChildrenAsList(this GameObject thiz)
        {
            List<GameObject> list = new List<GameObject>();
            // Direct children only, in sibling order; the list is a snapshot that later hierarchy
            // changes do not alter.
            for (int index = 0; index < thiz.transform.childCount; index++)
            {
                Transform child = thiz.transform.GetChild(index);
                list.Add(child.gameObject);
            }
            return list;
        }

        /// <summary>
        /// 设置与母物体之间的父子关系
        /// </summary>
        /// <param name="thiz"></param>
        /// <param name="goParent"></param>
        public static bool SetParent(this GameObject thiz, GameObject goParent)
        {
            if (null == goParent || null == thiz)
            {
                return false;
            }
            // worldPositionStays false keeps local position, rotation and scale, so the world pose
            // follows the new parent.
            thiz.transform.SetParent(goParent.transform, false);
            return true;
        }

        /// <summary>
        /// 获取指定物体路径下的具体类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strPath"></param>
        /// <param name="bAdd"></param>
        /// <returns></returns>
        public static T GetComponentByPath<T>(this GameObject thiz, string strPath, bool bAdd = false) where T : MonoBehaviour
        {
            GameObject go = null;
            // 如果路径为空，直接返回自身
            if (strPath == null || string.IsNullOrEmpty(strPath))
            {
                go = thiz;
            }
            else
            {
                // A non-empty path goes through FindChildByPath, which can also land on an object
                // under an ancestor; a null thiz gives null here.
                go = thiz.FindChildByPath(strPath);
            }
            T t = null;
            if (null != go)
            {
                t = go.GetComponent<T>();
                if (null == t)
                {

                    // With bAdd, a missing component is created on the found object. An unresolved
                    // path still returns null.
                    if (bAdd)
                    {
                        t = go.AddComponent<T>();
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// 创建下一级子节点
        /// </summary>
        /// <param name="thiz"></param>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static GameObject CreateChild(this GameObject thiz, string strName)
        {
            GameObject go = new GameObject();
            // With no name, the fallback pads the next number to four digits, so 7 gives
            // "Create_0007".
            go.name = (strName != null && !string.IsNullOrEmpty(strName)) ?
                strName : string.Format("Create_{0:0000}", TypedIDGenerator<GameObject>.NextID);
            // If thiz is null, SetParent returns false and the new object stays at the scene root.
            go.SetParent(thiz);
            return go;
        }

        /// <summary>
        /// 创建下级图元过载物体节点
        /// </summary>
        /// <param name="thiz"></param>
        /// <param name="type"></param>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static GameObject CreateChildPrimitive(this GameObject thiz, PrimitiveType type, string strName)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            go.name = (strName != null && !string.IsNullOrEmpty(strName)) ? 
                strName : string.Format("Create_{0:0000}", TypedIDGenerator<GameObject>.NextID);
            go.SetParent(thiz);
            return go;
        }

        /// <summary>
        /// 创建下级承载类型组件物体节点
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="thiz"></param>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static T CreateChildCarrier<T>(this GameObject thiz, string strName) where T : Component
        {
            GameObject go = new GameObject();
            // Same naming rule, but with the "Carrier" prefix and no underscore.
            go.name = (strName != null && !string.IsNullOrEmpty(strName)) ? 
                strName : string.Format("Carrier{0:0000}", TypedIDGenerator<GameObject>.NextID);
            go.SetParent(thiz);
            T t = go.AddComponent<T>();
            return t;
        }

        /// <summary>
        /// 通过预设复制出相同物体
        /// </summary>
        /// <param name="thiz"></param>
        /// <returns></returns>
        public static GameObject Clone(this GameObject thiz, string nameOfClone = null)
        {
            GameObject goClone = null;
            if (null != thiz)
            {
                // The copy is placed at the world origin with no rotation and no parent, and is
                // activated even if the source was inactive.
                goClone = GameObject.Instantiate(thiz, Vector3.zero, Quaternion.identity) as GameObject;
                goClone.SetActive(true);
                // Only null triggers the numbered name here; an empty string is used as given.
                goClone.name = (nameOfClone == null) ?
                    string.Format("Clone_{0:0000}", TypedIDGenerator<GameObject>.NextID)
                    : nameOfClone;
            }
            return goClone;
        }

        /// <summary>
        /// 立刻销毁物体
        /// </summary>
        /// <param name="thiz"></param>
        public static void DestroyImmediate(this GameObject thiz)
        {
            if (null != thiz)
            {
                GameObject.DestroyImmediate(thiz);
            }
        }

        /// <summary>
        /// 异步销毁物体
        /// </summary>
        /// <param name="thiz"></param>
        public static void Destroy(this GameObject thiz)
        {
            if (null != thiz)
            {
                // Unlike DestroyImmediate, Unity defers this destruction until the end of the
                // current frame.
                GameObject.Destroy(thiz);
            }
        }

        /// <summary>
        /// 销毁下级对象
        /// </summary>
        /// <param name="thiz"></param>
        public static void DestroyChildren(this GameObject thiz)
        {
            if (null == thiz)
            {
                return;
            }
            // Children are listed first, because destroying them while indexing the transform's
            // children would shift the indices.
            List<GameObject> childs = thiz.GetChildrenAsList();
            if (null != childs)
            {
                int count = childs.Count;
                for (int nIndex = 0; nIndex < count; nIndex++)
                {
                    GameObject child = childs[nIndex];
                    child.DestroyImmediate();
                }
                thiz.transform.DetachChildren();
            }
        }

        /// <summary>
        /// 设置物体层
        /// </summary>
        /// <param name="thiz"></param>
        /// <param name="layerName"></param>
        public static void SetLayer(this GameObject thiz, string layerName)
        {
            int mask = LayerMask.NameToLayer(layerName);
            // LayerMask.NameToLayer gives a layer index, which the overload below assigns to this
            // object and every descendant.
            thiz.SetLayer(mask);
        }

        /// <summary>
        /// 设置物体层
        /// </summary>
        /// <param name="thiz"></param>
        /// <param name="layerMask"></param>
        public static void SetLayer(this GameObject thiz, int layerMask)
        {
            // The value is a layer index as GameObject.layer expects, and the same index is
            // applied recursively to each child.
            thiz.layer = layerMask;
            for (int nIndex = 0; nIndex < thiz.transform.childCount; nIndex++)
            {
                Transform child = thiz.transform.GetChild(nIndex);
                child.gameObject.SetLayer(layerMask);
            }
        }

        /// <summary>
        /// 游戏对象触发器的回调原型
        /// </summary>
        /// <param name="data"></param>
        public delegate void trigger(BaseEventData data);

        /// <summary>
        /// 移除游戏对象的触发器
        /// </summary>
        /// <param name="thiz"></param>
        /// <param name="type"></param>
        public static void RemoveTrigger(this GameObject thiz, EventTriggerType type)
        {
            if (null != thiz)
            {
                EventTrigger eventTrigger = thiz.GetComponent<EventTrigger>();
                if (null == eventTrigger)
                {
                    eventTrigger = thiz.AddComponent<EventTrigger>();
                }
                // Only the first entry for this event type is removed, together with all its
                // listeners.
                EventTrigger.Entry entry = eventTrigger.triggers.Find(target => target.eventID == type);
                if (null != entry)
                {
                    eventTrigger.triggers.Remove(entry);
                }
            }
        }

        /// <summary>
        /// 为游戏对象添加触发器
        /// </summary>
        /// <param name="thiz"></param>
        /// <param name="type"></param>
        /// <param name="function"></param>
        public static void AddTrigger(this GameObject thiz, EventTriggerType type, trigger function)
        {
            if (null != thiz)
            {
                EventTrigger eventTrigger = thiz.GetComponent<EventTrigger>();
                if (null == eventTrigger)
                {
                    eventTrigger = thiz.AddComponent<EventTrigger>();
                }

                // create if not exist
                EventTrigger.Entry entry = eventTrigger.triggers.Find(target => target.eventID == type);
                // One entry per event type is kept and reused, so each call adds another listener.
                // Adding the same function twice makes it run twice per event.
                if (null == entry)
                {
                    entry = new EventTrigger.Entry();
                    entry.eventID = type;
                    entry.callback = new EventTrigger.TriggerEvent();
                    eventTrigger.triggers.Add(entry);
                }
                // TriggerEvent is a UnityEvent<BaseEventData>, which is why the cast below can
                // take the wrapped delegate.
                UnityEngine.Events.UnityAction<BaseEventData> action = new UnityEngine.Events.UnityAction<BaseEventData>(function);
                (entry.callback as UnityEngine.Events.UnityEvent<BaseEventData>).AddListener(action);
            }
        }
    }

}
