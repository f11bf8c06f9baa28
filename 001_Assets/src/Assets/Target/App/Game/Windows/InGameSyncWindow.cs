/*
 * On-screen controls for the in-game view, which turn touch and keyboard input into button and
 * direction states on the shared GSGameJoystickInputPayload singleton. OnInitialize registers the
 * movement joystick. InitUI must follow it to choose a single-stick or dual-stick layout, because
 * it reads that joystick's open state. Pointer handlers and OnUpdate write the Fire, Sneak and
 * Trick states: Fire is re-sent every frame while held, and Trick is cleared by a timer.
 * OnFinalize unregisters the joysticks by the same names used to register them.
 */
using System;
using Assets.Target.Common.Controllers;
using Assets.Target.Common.Controllers.Joystick;
using DALRITRO.Basic;
using DALRITRO.Basic.BundleResource;
using CyneTra;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.FixNum;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UT_Windows
{
    public class InGameSyncWindow : Window
    {
        /// <summary>
        /// The numeric values matter because SetControlPanelEnable builds node names from them:
        /// DualStick (1) maps to Skill1 and SingleStick (2) maps to Skill2, matching the nodes
        /// InitUI picks.
        /// </summary>
        public enum ControlPanelMode
        {
            None,
            DualStick,
            SingleStick
        }

        private Button m_trickButton;
        private Image m_trickImage;
        private CanvasGroup m_trickMask;

        /// <summary>
        /// Layout in effect until InitUI sets another.
        /// </summary>
        private ControlPanelMode mUIMode = ControlPanelMode.SingleStick;

        public ControlPanelMode UIMode
        {
            get => mUIMode;
            private set => mUIMode = value;
        }

        private GameObject m_highlight, m_circulation;

        /// <summary>
        /// Timer that ends the Trick press started in OnTrick.
        /// </summary>
        private FiniteTime clickTime = new FiniteTime();

        private Assets.Target.Common.Controllers.Joystick.Joystick m_jMove;

        public InGameSyncWindow()
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Registers under the name JMove, which OnFinalize uses to unregister. The first
            // callback feeds the keyboard Horizontal and Vertical axes through pressKey, and the
            // second turns the halo to face the stick direction while touched.
            m_jMove = Joystick.Register(gameObject, "JMove", 100f, 0.2f, 0.8f, true, true, (pressKey) =>
            {
                var h = Input.GetAxis("Horizontal");
                var v = Input.GetAxis("Vertical");
                pressKey(h, v);
            }, (halo, position, touched) =>
            {
                if (touched)
                {
                    var rectTransform = halo.GetComponent<RectTransform>();
                    position.Normalize();
                    // Atan2 gives the direction angle in degrees about Z; for example, a position
                    // of (0, 1) yields 90 and (-1, 0) yields 180.
                    var eulerAngle =
                        new Vector3(0.0f, 0.0f, Mathf.Atan2(position.y, position.x) * Mathf.Rad2Deg);
                    rectTransform.transform.localRotation = Quaternion.Euler(eulerAngle);
                }
            });
            // The joystick is given the Canvas found on windows.
            m_jMove.Canvas = windows.GetComponent<Canvas>();
        }

        public void InitUI(ControlPanelMode mode)
        {
            UIMode = mode;
            // Dual-stick uses the Skill1 node and single-stick uses Skill2; the other node is
            // hidden below so that only one layout shows.
            var skillGameObject = UIMode == ControlPanelMode.DualStick ? GetGameObject("Skill1") : GetGameObject("Skill2");
            if (UIMode == ControlPanelMode.DualStick)
            {
                HideNode("Skill2");
                // Registered as JFire to match OnFinalize. Its halo follows the touch position
                // directly instead of rotating like the movement halo.
                Joystick.Register(skillGameObject, "JFire", 100f,
                    0.2f, 0.8f, true,
                    true, null, (halo, position, touched) =>
                    {
                        var rectTransform = halo.GetComponent<RectTransform>();
                        rectTransform.anchoredPosition = position;
                    }).Canvas = windows.GetComponent<Canvas>();
            }
            else
            {
                HideNode("Skill1");
                var fireGameObject = GetGameObject(skillGameObject, "fire");
                // The null-conditional calls skip the triggers when no fire node is found.
                fireGameObject?.AddTrigger(EventTriggerType.PointerDown, OnFireDown);
                fireGameObject?.AddTrigger(EventTriggerType.PointerUp, OnFireUp);
            }

            HideNode("sneak");
            HideNode("trick");
            // The skill panel shows only while the movement joystick is open, so m_jMove must
            // already have been registered by OnInitialize.
            skillGameObject.SetActive(m_jMove.IsOpened);
        }

        protected override void OnFinalize()
        {
            base.OnFinalize();
            Joystick.Unregister("JMove");
            Joystick.Unregister("JFire");
        }

        private void OnSneakDown(BaseEventData data)
        {
            GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Sneak, InputButtonState.Clicked);
        }

        private void OnSneakUp(BaseEventData data)
        {
            GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Sneak, InputButtonState.None);
        }

        /// <summary>
        /// True between fire pointer down and up; OnUpdate reads it to repeat the Fire press each
        /// frame.
        /// </summary>
        private bool isFireDown = false;

        private void OnFireDown(BaseEventData data)
        {
            isFireDown = true;
            // The facing sent with Fire is taken from the payload's current MoveForward.
            GSGameJoystickInputPayload.Instance
                .SetButtonState(InputButton.Fire, InputButtonState.Clicked)
                .SetFaceForward(GSGameJoystickInputPayload.Instance.Payload.MoveForward.ToNoneFix());
        }

        private void OnFireUp(BaseEventData data)
        {
            isFireDown = false;
            GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Fire, InputButtonState.None);
        }

        private void OnTrick(Button button, params object[] args)
        {
            GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Trick, InputButtonState.Clicked);
            // Starts the timer that OnUpdate checks before resetting Trick to None.
            clickTime.Start(1f, 0f, false);
        }

        protected override void OnUpdate(float deltaTime)
        {
            // Re-sending each frame keeps Fire clicked and its facing in step with movement for as
            // long as the button is held.
            if (isFireDown)
            {
                GSGameJoystickInputPayload.Instance
                    .SetButtonState(InputButton.Fire, InputButtonState.Clicked)
                    .SetFaceForward(GSGameJoystickInputPayload.Instance.Payload.MoveForward.ToNoneFix());
            }

            // Checking isRunning limits the reset to once per trick, because Stop clears it after
            // Trick returns to None.
            if (clickTime.isRunning && clickTime.isEnd)
            {
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Trick, InputButtonState.None);
                clickTime.Stop();
            }

            base.OnUpdate(deltaTime);
        }

        /// <summary>
        /// Progress acts as a fill fraction. A value of 1 or more shows the highlight, clears the
        /// mask and enables the button. Below 1 the button is disabled: exactly 0 gives a faint 0.1
        /// mask, and a value such as 0.4 gives a 0.5 mask.
        /// </summary>
        internal void UpdatePowerProgress(float progress)
        {
            if (null != m_trickImage)
            {
                m_trickImage.fillAmount = progress;
            }

            if (progress >= 1)
            {
                m_highlight.SetActive(true);
                m_circulation.SetActive(true);

                m_trickMask.alpha = 0;
                m_trickButton.interactable = true;
            }
            else
            {
                m_highlight.SetActive(false);
                m_circulation.SetActive(false);
                if (progress == 0)
                {
                    m_trickMask.alpha = 0.1f;
                }
                else
                {
                    m_trickMask.alpha = 0.5f;
                }

                m_trickButton.interactable = false;
            }
        }

        /// <summary>
        /// Toggles the sneak circulation effect inside the skill node used by the current layout.
        /// </summary>
        public void ShowSneakEffect(bool isShow)
        {
            if (UIMode == ControlPanelMode.DualStick)
            {
                if (isShow)
                {
                    ShowNode("Skill1/sneak/circulation");
                }
                else
                {
                    HideNode("Skill1/sneak/circulation");
                }
            }
            else
            {
                if (isShow)
                {
                    ShowNode("Skill2/sneak/circulation");
                }
                else
                {
                    HideNode("Skill2/sneak/circulation");
                }
            }
        }

        /// <summary>
        /// Opens or closes every registered joystick together with the current layout's skill node.
        /// </summary>
        public void SetControlPanelEnable(bool enable)
        {
            if (enable)
            {
                Joystick.OpenAll();
                ShowNode($"Skill{(int)UIMode}");
            }
            else
            {
                Joystick.CloseAll();
                HideNode($"Skill{(int)UIMode}");
            }
        }
    }

}
