/*
 * Runs the tutorial's local, stand-alone battle simulation and the player controls attached to it.
 * Loading creates the SyncLogic, routes the local joystick payload into the self player's session
 * and initialises the battle; unloading reverses this. CreateRole must follow loading: it spawns
 * the player and a robot and seals the simulation, and its callback runs on the first update after
 * the move and fire joysticks are bound. Each update ticks the simulation, refreshes the power and
 * sneak UI, and, while an auto-walk is active, steers the player toward the guide mark. The
 * guide-mark distance helpers need both LogicRole.Self and a mark created by SetGuideMark.
 */
using UnityEngine;
using DALRITRO.App;
using DALRITRO.View;
using UT_Windows;
using DALRITRO.Sync.Controllers;
using Assets.Target.App.Game.Battle;
using DALRITRO.Basic.BundleResource;
using Assets.Target.App.Game.Battle.Actors;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.Basic;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.Logging;
using DALRITRO.Sync.Data;
using Assets.Target.Common.Controllers;

using Assets.Target.Common.Controllers.Joystick;
using System;
using com.selritor.moba.entitys;

namespace UT_Modules
{
    [Window(typeof(TutorialInGameWindow), true)]
    public class TutorialInGameModule : Module
    {
        public const int ROLE_ENEMY_ID = 9527;
        /// <summary>
        /// Distance, in float world units, at or under which the player counts as standing on the
        /// guide mark; arrival checks, auto-walk start and auto-walk stop all share it, so they
        /// agree on when the player has arrived.
        /// </summary>
        private const float ROLE_AND_GUIDE_MARK_MIN_DISTANCE = 1.0f;

        private TutorialInGameWindow m_targetWindow;

        /// <summary>
        /// CreateRole resets this flag to false, so the joysticks are bound, and m_bindCallback
        /// runs, once for each role creation.
        /// </summary>
        private bool m_alreadyBindJoystick;
        private System.Action m_bindCallback;

        private DALRITRO.Basic.BundleResource.Agent m_guideMark;

        public SyncLogic SyncLogic { get; private set; }

        /// <summary>
        /// One-shot callback: OnSelfRecover invokes it when mana reaches max mana and then clears
        /// it, so it fires at most once for each AmmoReturnZero.
        /// </summary>
        private System.Action OnAmmoFull { get; set; }

        public System.Action OnPowerFull { get; set; }

        public System.Action OnPowerLack { get; set; }

        /// <summary>
        /// While false, OnSelfRecover reports the sneak effect as lacking whatever the mana is;
        /// AmmoReturnZero sets it to false.
        /// </summary>
        public bool OnSneakDown { get; set; }

        protected override void OnLoad()
        {
            base.OnLoad();

            m_targetWindow = (TutorialInGameWindow)m_window;

            Module.RegisterModule<selritor.sync.module.SyncLogicHudModule>(true);

            // Both branches run in stand-alone mode; the debug toggle only selects the debuggable
            // subclass.
            if(Assets.Target.Common.Tools.DebugToggles.SyncLogicDebugEnabled)
            {
                SyncLogic = new DALRITRO.Sync.SyncLogicDebugable(SyncLogic.GameMode.StandAlone);
            }
            else
            {
                SyncLogic = new SyncLogic(SyncLogic.GameMode.StandAlone);
            }            
            // Every gathered player session passes through OnSyncLogicGatherInput; OnUnload
            // removes the handler before stopping the simulation.
            SyncLogic.OnHandlePlayerSession += OnSyncLogicGatherInput;
          
            BattleLogicHelper.BattleInit(SyncLogic);
        }

        protected override void OnUnload()
        {
            base.OnUnload();

            SyncLogic.OnHandlePlayerSession -= OnSyncLogicGatherInput;

            SyncLogic.Stop();

            Module.UnRegisterModule<selritor.sync.module.SyncLogicHudModule>();

            DestroyGuideMark();
        }

        protected override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            // The simulation is ticked before the post-sync step, so that step sees this frame's
            // state.
            SyncLogic.TickUpdate(deltaTime);

            BattleLogicHelper.TickPostGameSync(SyncLogic, true);

            // Binding waits until RenderRole.Self exists; the flag then stops it from repeating on
            // later frames.
            if (!m_alreadyBindJoystick && RenderRole.Self != null)
            {
                Joystick jmove = Joystick.Find("JMove");
                if (null != jmove)
                    jmove.Attach<MoveController>();
                Joystick jfire = Joystick.Find("JFire");
                if (null != jfire)
                    jfire.Attach<FireController>();

                m_alreadyBindJoystick = true;

                // The callback is not cleared, but the flag stops it from running again until the
                // next CreateRole.
                m_bindCallback?.Invoke();
            }

            // The UI refresh runs before the auto-walk step; both run every frame, even while the
            // joysticks are still unbound.
            OnSelfRecover();
            UpdateMoveRoleToGuideMark(deltaTime);
        }

        private void OnSyncLogicGatherInput(PlayerSession session)
        {
            // Only the session flagged Self receives the shared joystick payload; other sessions,
            // such as the robot's, are left untouched.
            if(session.HasFlag(PlayerSession.Flag.Self))
            {
                session.Input.Payload = GSGameJoystickInputPayload.Instance.Payload;
            }
        }

        public void CreateRole(System.Action onEnd)
        {
            SyncLogic.SetBattleToken("tutorial");

			// The player spawns Red at (11, 50) facing (0, -1); the robot spawns Blue at (38, 30)
			// with a zero facing vector.
			LogicRole role = ActorFactory.Instance.CreateDummyUser(
				SyncLogic,
				DALRITRO.Network.Http.HttpClient.singleton.Session.Nickname, true, false,
				PlayerDisplay.Woman,
				Faction.Red,
				new UnityEngine.Vector2(11, 50),
                new UnityEngine.Vector2(0, -1)
                );

			// Fix.Ratio(100, 1) sets a base health of 100 for each role, and base power starts at
			// Fix.Zero.
			role.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Health].OriginalValue = Fix.Ratio(100, 1);
			role.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Power].OriginalValue = Fix.Zero;

			LogicRole robot = ActorFactory.Instance.CreateDummyUser(
				SyncLogic,
				"Robot", false, true,
				PlayerDisplay.Man,
				Faction.Blue,
				new UnityEngine.Vector2(38, 30),
                new UnityEngine.Vector2(0, 0)
				);

			robot.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Health].OriginalValue = Fix.Ratio(100, 1);
			robot.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Power].OriginalValue = Fix.Zero;

			// Sessions are applied before the simulation is sealed into its prepare state.
			BattleLogicHelper.ApplySession(SyncLogic);

            SyncLogic.SealToPrepare();

            // Clearing the flag makes the next update bind the joysticks again and then call
            // onEnd.
            m_alreadyBindJoystick = false;
            m_bindCallback = onEnd;
        }

        private void OnSelfRecover()
        {
            // The power display refreshes even when there is no self role yet; the mana checks
            // below need one.
            m_targetWindow.UpatePower();

            LogicRole self = LogicRole.Self;
            if (null == self) return;

            // Mana at or above max mana counts as full, so the ammo callback fires on the first
            // frame the two values are equal.
            if (self.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Mana].Value >= self.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.MaxMana].Value)
            {
                if(null != OnAmmoFull)
                {
                    OnAmmoFull();
                    OnAmmoFull = null;
                }
            }

            // Lack means mana is strictly below the low-mana threshold; for example, mana 2
            // against a threshold of 3 gives lack true, and 3 against 3 gives false.
            var lack = self.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Mana].Value < self.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.LowManaThreshold].Value;
            if(!OnSneakDown)
            {
                lack = true;
            }
            m_targetWindow.ShowSneakEffect(lack);
        }

        /// <summary>
        /// Needs LogicRole.Self; zeroing mana here lets OnSelfRecover fire onAmmoFull once mana
        /// refills back to its max.
        /// </summary>
        public void AmmoReturnZero(System.Action onAmmoFull)
        {
            OnAmmoFull = onAmmoFull;
            OnSneakDown = false;
            LogicRole.Self.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Mana].Value = Fix.Zero;
        }

        public void SetWindowVisible(bool visible)
        {
            if(visible)
            {
                (m_window as TutorialInGameWindow).Show();
            }
            else
            {
                (m_window as TutorialInGameWindow).Hide();
            }
        }

        public void SetControllerPanelEnable(bool enable)
        {
            m_targetWindow.SetControllerPanelEnable(enable);
        }

        public void SetFireAndTrickButtonVisible(bool visible)
        {
            m_targetWindow.SetFireAndTrickButtonVisible(visible);
        }

        public void SetSneakButtonVisible(bool visible)
        {
            m_targetWindow.SetSneakButtonVisible(visible);
        }

        public void SetGuideMark(Vector2 pos)
        {
            if(null == m_guideMark)
            {
                // The mark is created lazily on first use; later calls only move the existing
                // instance.
                m_guideMark = DALRITRO.Basic.BundleResource.Agent.Create<DALRITRO.Basic.BundleResource.Agent>(ManifestType.effect, "guidemark/prefab/guidemark", "引导光圈", DALRITRO.Basic.BundleResource.Agent.scenes.gameObject, true, 1, -1f);
            }

            m_guideMark.MoveTo(pos);
        }

        /// <summary>
        /// Does nothing when no mark exists; nulling the field makes the next SetGuideMark create a
        /// new mark.
        /// </summary>
        public void DestroyGuideMark()
        {
            if(null != m_guideMark)
            {
                m_guideMark.Destroy();
                m_guideMark = null;
            }
        }

        private float GetRoleAndGuideMarkDistance(out Vector2 forward)
        {
            // The fixed-point position is converted to float so it can be compared with the mark;
            // forward becomes the unit direction from player to mark, and Unity's normalized
            // yields zero when the two nearly coincide.
            Vector2 roleNonFixPos = FixHelper.ToNoneFix(LogicRole.Self.Position);

            forward = m_guideMark.position2 - roleNonFixPos;
            forward = forward.normalized;

            float distance = Vector2.Distance(roleNonFixPos, m_guideMark.position2);
            return distance;
        }

        public bool IsOnGuideMark()
        {
            Vector2 forward;
            float distance = GetRoleAndGuideMarkDistance(out forward);
            // The boundary is inclusive: a distance of exactly 1.0 counts as on the mark.
            if(distance > ROLE_AND_GUIDE_MARK_MIN_DISTANCE)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True while an auto-walk is driving the player; UpdateMoveRoleToGuideMark steers only
        /// while it is set.
        /// </summary>
        private bool m_isMoveRoleToGuideMark = false;
        public void StartMoveRoleToGuideMark()
        {
            Vector2 forward;
            float distance = GetRoleAndGuideMarkDistance(out forward);
            // An auto-walk starts only when the player is farther than the threshold; it disables
            // the manual controls and holds Move clicked in the shared payload.
            if (distance > ROLE_AND_GUIDE_MARK_MIN_DISTANCE)
            {
                SetControllerPanelEnable(false);
                m_isMoveRoleToGuideMark = true;
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Move, InputButtonState.Clicked);
            }
        }

        public void StopMoveRoleToGuideMark()
        {
            // Does nothing unless an auto-walk is active, so TutorialModule can call it every
            // frame without re-enabling the controls.
            if(m_isMoveRoleToGuideMark == false)
            {
                return;
            }

            SetControllerPanelEnable(true);
            m_isMoveRoleToGuideMark = false;

            GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Move, InputButtonState.None);
        }

        private void UpdateMoveRoleToGuideMark(float deltaTime)
        {
            if(m_isMoveRoleToGuideMark == false)
            {
                return;
            }
            Vector2 forward;
            float distance = GetRoleAndGuideMarkDistance(out forward);
            if (distance > ROLE_AND_GUIDE_MARK_MIN_DISTANCE)
            {
                // Each frame the face and move direction are re-aimed at the mark and the joystick
                // is refreshed, so the next gathered input heads there; once within the threshold,
                // the stop call restores the controls and releases Move.
                GSGameJoystickInputPayload.Instance.SetFaceForward(forward);
                GSGameJoystickInputPayload.Instance.SetMoveForward(forward);
                Joystick.Refresh(deltaTime, true);
            }
            else
            {
                StopMoveRoleToGuideMark();
            }
        }
    }
}
