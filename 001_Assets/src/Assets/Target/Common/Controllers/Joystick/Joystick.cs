/*
 * Manages virtual on-screen joysticks, each bound to a UI object with touch and halo children,
 * kept in a static registry and addressed by that object's name. Pointer events move the touch
 * knob within a radius and, unless the knob is fixed, drag the whole stick after the finger. A
 * press source polled every frame feeds the same controller path. Stick offsets go to one attached
 * IJoystickController through OnBegin, OnControl and OnEnd. After release, the static Refresh
 * drives OnRender, which eases the knob, the stick and the transparency back to rest over the
 * tween time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using DALRITRO.UnityExtention;
using DALRITRO.View;
using DALRITRO.Basic.GameMath;

namespace Assets.Target.Common.Controllers.Joystick
{
    public class Joystick
    {
        /// <summary>
        /// Registry used by all static methods; lookups are linear and match by GameObject name,
        /// returning the first match.
        /// </summary>
        static List<Joystick> m_joysticks = new List<Joystick>();

        private UnityEngine.GameObject m_gameObject = null;
        /// <summary>
        /// True between an accepted pointer down and its pointer up; m_isPressed plays the same
        /// role for polled press input, and Touched combines both.
        /// </summary>
        private bool m_isTouched = false;
        private bool m_isPressed = false;

        // 摇杆显示区域,范围最大
        private RectTransform m_rtJoystick = null;
        // 摇杆触摸点
        private RectTransform m_rtToucher = null;
        // 合并摇杆显示区域和触摸点的,用于统一调整透明度
        private CanvasGroup m_canvasGroup = null;
        // 缓存原始位置
        private Vector2 m_ptOriginal = Vector2.zero,
                        // 缓存更新后的位置
                        m_ptUpdate = Vector2.zero,
                        // 摇杆显示区的移动位置
                        m_ptContainer;
        /// <summary>
        /// Seconds since release for the return tween in OnRender; pointer up resets it to zero,
        /// and the tween runs while it is below m_tweenTime.
        /// </summary>
        private float m_escapeTime = 0.0f;
        private IJoystickController m_iJoystickController = null;
        private bool m_fixedToucher = false;
        /// <summary>
        /// Called with the halo object, the knob offset and Touched whenever the knob position is
        /// recomputed or tweened.
        /// </summary>
        private Action<UnityEngine.GameObject, Vector2, bool> m_haloEvent = null;
        // 键盘等的按压输入, 每帧交给 PressKey
        private Action<Action<float, float>> m_pressEvent = null;
        private UnityEngine.GameObject m_halo;
        /// <summary>
        /// Must be set before the first pointer event, because GetAxis reads Canvas.worldCamera.
        /// </summary>
        public Canvas Canvas
        {
            get;
            set;
        }

        public bool IsOpened
        {
            private set;
            get;
        }

        private float m_radius = 100.0f;
        private float m_tweenTime = 0.2f;
        private float m_alpha = 0.5f;

        public string Name
        {
            get
            {
                if (m_gameObject == null)
                {
                    return string.Empty;
                }

                return m_gameObject.name;
            }
        }

        public bool Touched
        {
            get
            {
                return IsOpened && (m_isTouched || m_isPressed);
            }
        }

        /// <summary>
        /// Pointer id of the touch currently driving the stick, or -1 when none.
        /// </summary>
        public int TouchID = -1;
        /// <summary>
        /// Only stored from Register and exposed; nothing in this class reads it.
        /// </summary>
        public bool FixedCamera
        {
            get;
            private set;
        }

        /// <summary>
        /// If a joystick with the name GetFileName takes from path is already registered, returns
        /// it and ignores the new settings. Otherwise binds the object at path under root, or
        /// returns null when there is no such object.
        /// </summary>
        public static Joystick Register(UnityEngine.GameObject root, string path, float radius, float tweenTime, float alpha,
            bool fixedToucher,
            bool fixedCamera,
            Action<Action<float, float>> pressEvent,
            Action<UnityEngine.GameObject, Vector2, bool> haloEvent = null)
        {
            string name = DALRITRO.UnityExtention.FileExtension.GetFileName(path);

            Joystick joy = Find(name);
            if (null == joy)
            {
                UnityEngine.GameObject target = GameObjectExtension.FindChildByPath(root, path);
                if (null != target)
                {
                    joy = new Joystick();
                    joy.OnCreate(target, radius, tweenTime, alpha, fixedToucher, fixedCamera, pressEvent, haloEvent);
                    m_joysticks.Add(joy);
                }
            }

            return joy;
        }

        /// <summary>
        /// Removes the joystick from the registry before OnDestroy drops its pointer triggers;
        /// returns false for an unknown name.
        /// </summary>
        public static bool Unregister(string name)
        {
            Joystick joy = Find(name);
            if (null == joy)
                return false;

            m_joysticks.Remove(joy);
            joy.OnDestroy();
            return true;
        }


        public static void Open(string name)
        {
            Joystick joy = Find(name);
            if (null == joy)
                return;
            joy.OnOpen();
        }

        public static void Close(string name)
        {
            Joystick joy = Find(name);
            if (null == joy)
                return;
            joy.OnClose();
        }

        /// <summary>
        /// Runs each frame to animate registered joysticks. Without isforce, it skips closed
        /// joysticks, those with no knob reference, and all of them while RenderWindowMgr's HitTest
        /// returns an object. With isforce, every joystick renders.
        /// </summary>
        public static void Refresh(float deltaTime, bool isforce = false)
        {
            foreach (Joystick joy in m_joysticks)
            {
                if (!isforce)
                {
                    if (!joy.IsOpened || null == joy.m_rtToucher || null != RenderWindowMgr.Instance.HitTest())
                    {
                        continue;
                    }
                }

                joy.OnRender(deltaTime);
            }
        }

        public static void OpenAll()
        {
            foreach (Joystick joy in m_joysticks)
            {
                joy.OnOpen();
            }
        }

        public static void CloseAll()
        {
            foreach (Joystick joy in m_joysticks)
            {
                joy.OnClose();
            }
        }

        public static Joystick Find(string name)
        {
            return m_joysticks.Find((Joystick target) =>
            {
                return target.Name == name;
            });
        }

        public T GetController<T>() where T : class, IJoystickController
        {
            return m_iJoystickController as T;
        }

        /// <summary>
        /// A touch still active from before closing is dropped here and the knob and stick snap
        /// back, because OnPointerUp ignores releases while closed.
        /// </summary>
        protected virtual void OnOpen()
        {
            IsOpened = true;
            if (m_isTouched)
            {
                m_isTouched = false;
                m_rtToucher.anchoredPosition = Vector2.zero;
                m_rtJoystick.anchoredPosition = m_ptOriginal;
                m_canvasGroup.alpha = 1.0f;
            }
            if (null != m_gameObject)
            {
                m_gameObject.SetActive(true);
            }

            if (null != m_iJoystickController)
            {
                m_iJoystickController.OnOpen();
            }
        }

        /// <summary>
        /// Unlike OnOpen, resets positions and alpha unconditionally; m_isTouched and m_isPressed
        /// keep their values.
        /// </summary>
        protected virtual void OnClose()
        {
            IsOpened = false;
            m_rtToucher.anchoredPosition = Vector2.zero;
            m_rtJoystick.anchoredPosition = m_ptOriginal;
            m_canvasGroup.alpha = 1.0f;

            if (null != m_gameObject)
            {
                m_gameObject.SetActive(false);
            }

            if (null != m_iJoystickController)
            {
                m_iJoystickController.OnClose();
            }
        }

        /// <summary>
        /// Calls OnExit on the current controller before creating and entering the new one; returns
        /// the replaced controller, or null if none was attached.
        /// </summary>
        public IJoystickController Attach<TC>(params object[] args) where TC : IJoystickController, new()
        {
            if (null != m_iJoystickController)
                m_iJoystickController.OnExit();

            IJoystickController exController = m_iJoystickController;

            m_iJoystickController = new TC();
            m_iJoystickController.OnEnter(args);

            return exController;
        }

        public IJoystickController Detach()
        {
            if (null != m_iJoystickController)
                m_iJoystickController.OnExit();

            IJoystickController exController = m_iJoystickController;
            m_iJoystickController = null;

            return exController;
        }

        /// <summary>
        /// Requires children named halo and touch, the touch one carrying a CanvasGroup and a
        /// RectTransform; the stick's anchored position at this point becomes the rest position for
        /// every later reset.
        /// </summary>
        protected void OnCreate(UnityEngine.GameObject gameObject, float radius, float tweenTime, float alpha,
            bool fixedToucher,
            bool fixedCamera,
            Action<Action<float, float>> pressEvent,
            Action<UnityEngine.GameObject, Vector2, bool> haloEvent = null)
        {
            m_gameObject = gameObject;
            m_radius = radius;
            m_tweenTime = tweenTime;
            m_alpha = alpha;
            m_fixedToucher = fixedToucher;
            FixedCamera = fixedCamera;
            m_haloEvent = haloEvent;
            m_pressEvent = pressEvent;
            m_escapeTime = 0.0f;

            m_halo = gameObject.FindChildByPath("halo");
            m_halo.SetActive(false);

            m_rtJoystick = m_gameObject.GetComponent<RectTransform>();
            m_ptContainer = m_ptOriginal = m_rtJoystick.anchoredPosition;

            UnityEngine.GameObject target = m_gameObject.FindChildByPath("touch");
            m_canvasGroup = target.GetComponent<CanvasGroup>();
            // Transparency before any touch; later resets use 1 and presses use m_alpha.
            m_canvasGroup.alpha = 0.8f;
            m_rtToucher = target.GetComponent<RectTransform>();

            m_gameObject.AddTrigger(UnityEngine.EventSystems.EventTriggerType.PointerDown, OnPointerDown);
            m_gameObject.AddTrigger(UnityEngine.EventSystems.EventTriggerType.Drag, OnDrag);
            m_gameObject.AddTrigger(UnityEngine.EventSystems.EventTriggerType.PointerUp, OnPointerUp);
        }

        /// <summary>
        /// Clears the references and removes the three pointer triggers; OnClose and OnRender
        /// dereference the cleared fields, so the instance is not used after this.
        /// </summary>
        protected void OnDestroy()
        {
            Canvas = null;

            m_rtJoystick = null;
            m_rtToucher = null;
            m_canvasGroup = null;
            m_iJoystickController = null;
            m_haloEvent = null;
            m_halo = null;

            m_gameObject?.RemoveTrigger(UnityEngine.EventSystems.EventTriggerType.PointerDown);
            m_gameObject?.RemoveTrigger(UnityEngine.EventSystems.EventTriggerType.Drag);
            m_gameObject?.RemoveTrigger(UnityEngine.EventSystems.EventTriggerType.PointerUp);
            m_gameObject = null;
        }

        /// <summary>
        /// While untouched, first polls the press source with PressKey, then runs the return tween.
        /// Example with m_tweenTime 0.2 and deltaTime 0.05: p goes 0.25, 0.5, 0.75, 1.0 over four
        /// frames. On the fifth frame m_escapeTime is 0.2, so the else branch parks the state and
        /// hides the halo.
        /// </summary>
        protected void OnRender(float deltaTime)
        {
            if (!m_isTouched)
            {
                m_pressEvent?.Invoke(PressKey);
                if (m_escapeTime >= 0.0f && m_escapeTime < m_tweenTime)
                {
                    m_escapeTime += deltaTime;
                    // p can pass 1 on the last step; with deltaTime 0.15 and m_tweenTime 0.2 it
                    // goes 0.75 then 1.5. Vector2.Lerp and Mathf.Lerp clamp t to 0..1, so
                    // positions and alpha still end exactly at rest.
                    float p = m_escapeTime / m_tweenTime;
                    Vector2 pt = Vector2.Lerp(m_ptUpdate, Vector2.zero, p);
                    if (null != m_haloEvent)
                    {
                        m_haloEvent(m_halo, pt, Touched);
                    }

                    m_rtToucher.anchoredPosition = pt;
                    m_rtJoystick.anchoredPosition = Vector2.Lerp(m_ptContainer, m_ptOriginal, p);
                    // Alpha eases from the pressed value m_alpha back to fully opaque.
                    m_canvasGroup.alpha = Mathf.Lerp(m_alpha, 1, p);
                }
                else
                {
                    m_ptUpdate = Vector2.zero;
                    m_ptContainer = m_ptOriginal;
                    m_halo.SetActive(false);
                }
            }

            // The controller renders on every call, touched or not.
            if (null != m_iJoystickController)
            {
                m_iJoystickController.OnRender(deltaTime);
            }
        }

        /// <summary>
        /// Ignored while closed or while a window is hit. A second pointer down during a touch
        /// moves the knob and takes over TouchID, but does not call OnBegin again.
        /// </summary>
        protected void OnPointerDown(BaseEventData data)
        {
            if (!IsOpened || null != RenderWindowMgr.Instance.HitTest())
            {
                return;

            }
            PointerEventData ped = data as PointerEventData;

            m_halo.SetActive(true);
            m_ptUpdate = GetAxis(ped.position);
            m_rtToucher.anchoredPosition = m_ptUpdate;
            m_canvasGroup.alpha = m_alpha;
            TouchID = ped.pointerId;

            if (!m_isTouched)
            {
                m_isTouched = true;
                if (null != m_iJoystickController)
                {
                    m_iJoystickController.OnBegin(m_ptUpdate.x, m_ptUpdate.y);
                }
            }
        }

        /// <summary>
        /// Drags count only after a pointer down has been accepted; the clamped knob offset from
        /// GetAxis goes to OnControl.
        /// </summary>
        protected void OnDrag(BaseEventData data)
        {
            if (!IsOpened || null != RenderWindowMgr.Instance.HitTest() || !m_isTouched)
            {
                return;
            }
            PointerEventData ped = data as PointerEventData;

            m_ptUpdate = GetAxis(ped.position);
            m_rtToucher.anchoredPosition = m_ptUpdate;
            if (null != m_iJoystickController)
            {
                m_iJoystickController.OnControl(m_ptUpdate.x, m_ptUpdate.y);
            }
        }

        /// <summary>
        /// Once touched, the release is handled even when a window is hit; only an untouched stick
        /// ignores it there, and a closed stick always ignores it.
        /// </summary>
        protected void OnPointerUp(BaseEventData data)
        {
            if (!IsOpened || (null != RenderWindowMgr.Instance.HitTest() && !m_isTouched))
            {
                return;
            }
            PointerEventData ped = data as PointerEventData;

            m_isTouched = false;
            m_ptUpdate = GetAxis(ped.position);
            // Restarts the return tween from the release offset stored in m_ptUpdate.
            m_escapeTime = 0.0f;
            if (null != m_iJoystickController)
            {
                m_iJoystickController.OnEnd(m_ptUpdate.x, m_ptUpdate.y);
            }
            TouchID = -1;
        }

        /// <summary>
        /// Converts a screen point into an offset from the stick's pivot, clamped to m_radius, and
        /// moves the stick by the overshoot when the knob is not fixed. Example with radius 100 and
        /// a touch at local (0, 150): fN is 150, fN2 is 100, the direction is (0, 1), the knob sits
        /// at (0, 100) and the stick moves 50 toward the finger. The next point is then measured
        /// from the stick's new position.
        /// </summary>
        private Vector2 GetAxis(Vector2 position)
        {
            Vector2 pt;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                m_rtJoystick,
                position,
                Canvas.worldCamera,
                out pt
            );

            #region 计算触摸到圆中心的长度---n1

            float fN = pt.magnitude;

            #endregion

            #region 计算方位同时约束摇杆到多少长度以内--n2

            float fN2 = Mathf.Min(m_radius, fN);

            #endregion

            // 圆心指向触摸点的向量--n3,2
            pt.Normalize();

            // 2.设置2范围
            // 对触摸点的n3的单位长度进行移动
            // n5

            float x = pt.x;
            // Rebuilds y from x with the sign of pt.y, which gives back the same direction for a
            // unit vector. For a touch exactly on the pivot, Normalize yields zero and y becomes
            // -1, but fN2 is 0, so the knob offset is still zero.
            float y = Mathf.Sqrt(1 - x * x) * (pt.y > 0 ? 1 : -1.0f);
            Vector2 ptNormalized = new Vector2(x, y);

            // n4
            Vector2 ptToucher = ptNormalized * fN2;

            if (!m_fixedToucher)
            {

                // n1 - n2,最后跟随量n6
                if (fN > m_radius)
                {
                    // The stick follows by the distance beyond the radius; m_ptContainer keeps the
                    // moved position as the start of the return tween.
                    m_ptContainer += ptNormalized * (fN - fN2);
                    m_rtJoystick.anchoredPosition = m_ptContainer;
                }
            }

            if (null != m_haloEvent)
            {
                m_haloEvent(m_halo, ptToucher, Touched);
            }

            return ptToucher;
        }

        /// <summary>
        /// Turns polled press values into controller calls: the first non-zero vector begins, later
        /// ones control, and the first near-zero one after that ends. The threshold on the squared
        /// length is 0.000001, which is a length of 0.001.
        /// </summary>
        private void PressKey(float fX, float fY)
        {
            float s = fX * fX + fY * fY;
            if (s > 0.000001f)
            {
                if (!m_isPressed)
                {
                    m_isPressed = true;

                    if (m_iJoystickController != null)
                    {
                        m_iJoystickController.OnBegin(fX, fY);
                    }
                }
                else
                {
                    if (m_iJoystickController != null)
                    {
                        m_iJoystickController.OnControl(fX, fY);
                    }
                }
            }
            else if (m_isPressed)
            {
                m_isPressed = false;

                if (m_iJoystickController != null)
                {
                    m_iJoystickController.OnEnd(fX, fY);
                }
            }
        }
    }
}
