/*
 * Turns on-screen touch input into button states on the shared GSGameJoystickInputPayload
 * singleton for a tutorial battle screen, and shows the local role's power on the trick button.
 * OnInitialize registers a "JMove" joystick fed by Unity's Horizontal and Vertical axes, and wires
 * pointer triggers for fire and sneak plus a click handler for trick; OnFinalize unregisters the
 * joystick. While fire is held, OnUpdate re-sends the Fire click every frame. A trick press stays
 * Clicked until m_clickTime reports its end. UpatePower is called from outside and redraws only
 * when the power value changes; the module's one-shot OnPowerFull and OnPowerLack callbacks are
 * fired and cleared there.
 */
using DALRITRO.Basic.BundleResource;
using UnityEngine;
using UnityEngine.UI;
using UT_Data;
using DALRITRO.UnityExtention;
using selritor.sync.controllers.game.actors.role;
using CyneTra;
using DALRITRO.Basic.FixNum;
using UnityEngine.EventSystems;
using Assets.Target.Common.Controllers;
using DALRITRO.Network;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.Network.Http;

namespace UT_Windows
{
    /// <summary>
    /// Window subclass with no members beyond an empty constructor.
    /// </summary>
    public class TutorialWindow : Window
    {
        public TutorialWindow() { }
    }

    public class TutorialInGameWindow: Window
    {
        /// <summary>
        /// Set by casting m_module in OnInitialize; it carries the one-shot power callbacks and the
        /// OnSneakDown flag this window writes.
        /// </summary>
        private UT_Modules.TutorialInGameModule m_targetModule;
        private Button m_trickButton;
        private Image m_trickImage;
        private CanvasGroup m_trickMask;
        private GameObject m_highlight;
        private GameObject m_circulation;
        private Button m_fireButton;
        private Button m_sneakButton;

        /// <summary>
        /// Started by a trick press and polled in OnUpdate, which releases the Trick button once
        /// the timer ends.
        /// </summary>
        private FiniteTime m_clickTime = new FiniteTime();
        /// <summary>
        /// These three flags hold button visibility saved by SetControllerPanelEnable(false) and
        /// restored by SetControllerPanelEnable(true).
        /// </summary>
        private bool m_trickActive = false;
        private bool m_fireActive = false;
        private bool m_sneakActive = false;
        /// <summary>
        /// True between the fire button's pointer-down and pointer-up events; OnUpdate keeps the
        /// Fire click alive while it is set.
        /// </summary>
        private bool m_isFireDown = false;

        /// <summary>
        /// Last power value drawn by UpatePower; OnShow resets it to -1 so the next call is not
        /// skipped as unchanged.
        /// </summary>
        private float m_lastPower;

        protected override void OnInitialize()
        {
            base.OnInitialize();

            m_targetModule = (UT_Modules.TutorialInGameModule)m_module;

            // The first callback polls the axes and hands them to pressKey. The second turns the
            // halo toward the drag direction: position (0, 1) gives Atan2(1, 0) = 90 degrees, so
            // the halo is rotated 90 degrees about z.
            Assets.Target.Common.Controllers.Joystick.Joystick.Register(gameObject, @"JMove", 100f, 0.2f, 0.8f, true, true, (System.Action<float, float> pressKey) =>
            {
                var x = Input.GetAxis("Horizontal");
                var y = Input.GetAxis("Vertical");
                pressKey(x, y);
            }, (GameObject halo, Vector2 position, bool touched) =>
            {
                if (touched)
                {
                    var haloRectTransform = halo.GetComponent<RectTransform>();
                    // Normalizing does not change the angle Atan2 returns, and a zero vector still
                    // yields 0 degrees.
                    position.Normalize();
                    var haloEuler = new Vector3(0f, 0f, Mathf.Atan2(position.y, position.x) * Mathf.Rad2Deg);
                    haloRectTransform.transform.localRotation = Quaternion.Euler(haloEuler);
                }
            }).Canvas = windows.GetComponent<Canvas>();

            InitUI();
        }
        protected override void OnFinalize()
        {
            base.OnFinalize();

            // The name must match the one used in Register, or the joystick stays registered.
            Assets.Target.Common.Controllers.Joystick.Joystick.Unregister(@"JMove");
        }
        protected override void OnUpdate(float deltaTime)
        {
            // Re-sending each frame takes the facing again from the payload's current MoveForward,
            // so it can change while fire is held.
            if (m_isFireDown == true)
            {
                var payloadComp = GSGameJoystickInputPayload.Instance;
                payloadComp
                    .SetButtonState(InputButton.Fire, InputButtonState.Clicked)
                    .SetFaceForward(FixHelper.ToNoneFix(payloadComp.Payload.MoveForward));
            }

            // OnTrickUp stops the timer, so this check fires once per trick press rather than
            // every frame after the timer ends.
            if (m_clickTime.isRunning && m_clickTime.isEnd) {
                OnTrickUp();
            }

            base.OnUpdate(deltaTime);
        }
        protected override void OnShow()
        {
            base.OnShow();

            m_lastPower = -1f;
        }

        private void InitUI() {
            // Only Skill2 is used; every later lookup in this method is relative to it.
            this.HideNode("Skill1");
            var skill = this.GetGameObject("Skill2");
            skill.SetActive(true);

            GameObject fire = this.GetGameObject(skill, "fire");
            // Fire and sneak use raw PointerDown and PointerUp triggers because their state is
            // held for as long as the finger stays down. Trick uses a click handler, so its
            // release is timed instead.
            if (null != fire) fire.AddTrigger(EventTriggerType.PointerDown, OnFireDown);
            if (null != fire) fire.AddTrigger(EventTriggerType.PointerUp, OnFireUp);
            GameObject sneak = this.GetGameObject(skill, "sneak");
            if (null != sneak) sneak.AddTrigger(EventTriggerType.PointerDown, OnSneakDown);
            if (null != sneak) sneak.AddTrigger(EventTriggerType.PointerUp, OnSneakUp);

            this.AttachButton(skill, "trick", OnTrickDown);
            
            m_trickButton = this.GetComponent<Button>(skill, "trick");
            m_trickImage = this.GetComponent<Image>(skill, "trick/mask");
            m_trickMask = this.GetComponent<CanvasGroup>(skill, "trick/halo");
            m_highlight = this.GetGameObject(skill, "trick/highlight");
            m_circulation = this.GetGameObject(skill, "trick/circulation");

            m_fireButton = this.GetComponent<Button>(skill, "fire");
            m_sneakButton = this.GetComponent<Button>(skill, "sneak");
        }

        private void OnFireDown(BaseEventData data)
        {
            // The flag is set first so that OnUpdate keeps the click going from the next frame.
            m_isFireDown = true;

            var payloadComp = GSGameJoystickInputPayload.Instance;
            payloadComp
                .SetButtonState(InputButton.Fire, InputButtonState.Clicked)
                .SetFaceForward(FixHelper.ToNoneFix(payloadComp.Payload.MoveForward));
        }
        private void OnFireUp(BaseEventData data)
        {
            m_isFireDown = false;
            var payloadComp = GSGameJoystickInputPayload.Instance;
            payloadComp.SetButtonState(InputButton.Fire, InputButtonState.None);
        }
        private void OnSneakDown(BaseEventData data)
        {
            var payloadComp = GSGameJoystickInputPayload.Instance;
            payloadComp.SetButtonState(InputButton.Sneak, InputButtonState.Clicked);
            // The tutorial module sees this flag on every sneak press; nothing in this class
            // clears it.
            m_targetModule.OnSneakDown = true;
        }
        private void OnSneakUp(BaseEventData data)
        {
            var payloadComp = GSGameJoystickInputPayload.Instance;
            payloadComp.SetButtonState(InputButton.Sneak, InputButtonState.None);
        }
        private void OnTrickDown(Button button, params object[] args)
        {
            var payloadComp = GSGameJoystickInputPayload.Instance;
            payloadComp.SetButtonState(InputButton.Trick, InputButtonState.Clicked);
            // The Trick state set above holds until OnUpdate sees this timer end.
            m_clickTime.Start(1F, 0f, false);
        }
        private void OnTrickUp()
        {
            var payloadComp = GSGameJoystickInputPayload.Instance;
            payloadComp.SetButtonState(InputButton.Trick, InputButtonState.None);
            // Stopping the timer keeps the OnUpdate check from calling this again.
            m_clickTime.Stop();
        }
        
        /// <summary>
        /// Computes power as a fraction of the maximum for the role's career and power level,
        /// capped at 1. For example, 30 of 60 gives 0.5, the mask alpha 0.5 and a disabled button;
        /// 80 of 60 gives min(80, 60) / 60 = 1 and the full state.
        /// </summary>
        internal void UpatePower() {
            if (LogicRole.Self == null) {
                return;
            }

            var curPower = (float)LogicRole.Self.AbilitySystem.Properties[PropertyKey.Power].Value;
            if (m_lastPower == curPower) {
                return;
            }

            // The value is cached before the user-role lookup, so a missing role is not looked up
            // again until the power changes.
            m_lastPower = curPower;

            int career = LogicRole.Self.Session.Profession;
            HttpSession.UserRole userRole = HttpClient.singleton.Session.GetUserRole(career);
            if (userRole == null)
            {
                return;
            }

            var grow = DRoleGrow.GetRoleGrow(career);
            var maxPower = grow.GetPowerGrow(userRole.PowerLevel);

            var power = Mathf.Min(curPower,maxPower)/ maxPower;

            if (null != m_trickImage) {
                m_trickImage.fillAmount = power;
            }
            
            // The exact comparison works because Min caps the value at maxPower, which makes the
            // ratio exactly maxPower / maxPower whenever power reaches the maximum.
            if (power == 1) {   //能量满：高亮与流光显示、遮罩解除、技能按钮可用
                m_highlight.SetActive(true);
                m_circulation.SetActive(true);
                m_trickMask.alpha = 0f;
                m_trickButton.interactable = true;
                // The callback fires once and is then cleared; the module must assign it again to
                // be notified again.
                if (m_targetModule.OnPowerFull != null) {
                    m_targetModule.OnPowerFull();
                    m_targetModule.OnPowerFull = null;
                }
            }
            else {
                m_highlight.SetActive(false);
                m_circulation.SetActive(false);
                // Empty power gives the halo alpha 0.1 and partial power gives 0.5.
                if (power == 0) { 
                    m_trickMask.alpha = 0.1f;
                }
                else
                {
                    m_trickMask.alpha = 0.5f;
                }

                m_trickButton.interactable = false;
                if (m_targetModule.OnPowerLack != null) {
                    m_targetModule.OnPowerLack();
                    m_targetModule.OnPowerLack = null;
                }
            }
        }
        
        /// <summary>
        /// Hiding also releases Trick and Fire, so no button stays Clicked in the payload after it
        /// disappears; OnFireUp ignores its argument, so null is passed.
        /// </summary>
        public void SetFireAndTrickButtonVisible(bool visible) {
            this.HideNode("Skill1");
            m_trickButton.gameObject.SetActive(visible);
            m_fireButton.gameObject.SetActive(visible);

            if (false == visible) {
                OnTrickUp();
                OnFireUp(null);
            }
        }
        
        public void SetSneakButtonVisible(bool visible) {
            this.HideNode("Skill1");
            m_sneakButton.gameObject.SetActive(visible);

            if (false == visible) {
                OnSneakUp(null);
            }
        }
        
        /// <summary>
        /// The paths are relative to the window root and point under the Skill2 node.
        /// </summary>
        public void ShowSneakEffect(bool isShow) {
            string sneakCirculationUri = "Skill2/sneak/circulation";
            string sneakHandUri = "Skill2/sneak/hand";

            if (isShow) {
                this.ShowNode(sneakCirculationUri);
                this.ShowNode(sneakHandUri);
            } else {
                this.HideNode(sneakCirculationUri);
                this.HideNode(sneakHandUri);
            }
        }

        /// <summary>
        /// Disabling saves each button's activeSelf before hiding it, and enabling restores those
        /// saved values. If the panel is enabled before it was ever disabled, the flags are still
        /// false, so all three buttons are hidden.
        /// </summary>
        public void SetControllerPanelEnable(bool enable)
        {
            if (enable)
            {
                Assets.Target.Common.Controllers.Joystick.Joystick.OpenAll();
                this.ShowNode("JMove");
                m_trickButton.gameObject.SetActive(m_trickActive);
                m_fireButton.gameObject.SetActive(m_fireActive);
                m_sneakButton.gameObject.SetActive(m_sneakActive);
            }
            else
            {
                Assets.Target.Common.Controllers.Joystick.Joystick.CloseAll();
                this.HideNode("JMove");
                m_trickActive = m_trickButton.gameObject.activeSelf;
                m_fireActive = m_fireButton.gameObject.activeSelf;
                m_sneakActive = m_sneakButton.gameObject.activeSelf;
                SetFireAndTrickButtonVisible(false);
                SetSneakButtonVisible(false);
            }
        }
    }
}
