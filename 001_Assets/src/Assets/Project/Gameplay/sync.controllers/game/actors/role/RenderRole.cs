/*
 * Presents a synced LogicRole on screen: it copies the role's position, directions and movement
 * state into a RoleDisplay, plays its queued sounds and effects, and picks its animation. On bind
 * it builds the display, optional debug cubes and a movement forecaster; on unbind it tears them
 * down in reverse. Each render frame, the local player's role can follow a forecast position,
 * which is built by replaying queued inputs on top of the last logic state. Other roles, and the
 * local player when latency hiding is off or a tutorial is unfinished, are smoothed toward the
 * authoritative logic position. Simple2DMoveForecastComponent holds that prediction, using the
 * same move-step routine and ground-faction speed scaling as the logic mover.
 */
using Assets.Target.App.Game.Modules;
using Assets.Target.Common.Controllers;
using Assets.Target.Common.Tools;
using DG.Tweening;
using DALRITRO.AbilitySystem;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.App;
using DALRITRO.Basic;
using DALRITRO.Basic.FixNum;
using DALRITRO.Sync.Controllers;
using DALRITRO.Sync.Data;
using DALRITRO.UnityExtention;
using System.Collections.Generic;
using UnityEngine;
using static UT_Windows.InGameSyncWindow;

namespace selritor.sync.controllers.game.actors.role
{
    public class RenderRole : RenderObject
    {
        /// <summary>
        /// Set when a role flagged Self binds, and cleared when that role unbinds.
        /// </summary>
        public static RenderRole Self { get; private set; }

        private const float C_DEBUG_HEIGHT = 0.2f;
        private GameObject m_LogicDebugDisplay = null;
        private GameObject m_ForecastDebugDisplay = null;
        private UT_Modules.TutorialModule mTutorialModule;
        private Simple2DMoveForecastComponent mSimple2DMoveForecastComponent;
        private AbilityPreviewComponent mAbilityPreviewComponent;
        private static Material sDebugMaterial;

        public LogicRole LogicBinding { get; private set; }
        public RoleDisplay RenderDisplay { get; private set; }

        /// <summary>
        /// Gives a debug object its own tinted copy of a shared material, loaded once from
        /// Resources and cached in the static field.
        /// </summary>
        public static void SetDebugMaterial(GameObject debugGo, Color color)
        {
            if (debugGo == null)
            {
                return;
            }
            Renderer renderer = debugGo.GetComponent<Renderer>();
            if (renderer == null)
            {
                return;
            }
            if (sDebugMaterial == null)
            {
                sDebugMaterial = Resources.Load<Material>("DebugMaterial");
            }
            // A per-object copy lets each cube have its own color without changing the shared
            // asset.
            Material material = GameObject.Instantiate(sDebugMaterial);
            material.color = color;
            // Reading Renderer.material yields a per-renderer instance, so the old instance is
            // destroyed before the new one is assigned.
            if (renderer.material != null)
            {
                GameObject.Destroy(renderer.material);
            }
            renderer.material = material;
        }

        /// <summary>
        /// Runs when a logic object is attached: it caches the LogicRole, builds the display and
        /// debug cubes, seeds render state from logic, and creates the forecaster.
        /// </summary>
        protected override void onBindLogic()
        {
            base.onBindLogic();

            LogicBinding = LogicObjectBinding as LogicRole;
            if (LogicBinding.Session.HasFlag(PlayerSession.Flag.Self))
            {
                Self = this;
            }
            RenderDisplay = new RoleDisplay();
            RenderDisplay.Init(this, LogicBinding.HeroName);

            // debug render
            bool showDebugRender = Assets.Target.Common.Tools.DebugToggles.ShowRoleSyncDebugRender;
            // Debug cubes are created only if the toggle is on at bind time; later frames can only
            // show or hide cubes that already exist.
            if (showDebugRender)
            {
                if (m_LogicDebugDisplay == null)
                {
                    m_LogicDebugDisplay = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    m_LogicDebugDisplay.name = string.Format("LogicRoleDebugger_{0}", LogicBinding.ObjectID);
                    m_LogicDebugDisplay.transform.SetParent(DALRITRO.Basic.BundleResource.Agent.roles.transform, false);
                    m_LogicDebugDisplay.transform.localScale = new Vector3(1, C_DEBUG_HEIGHT / 2, 1);
                    m_LogicDebugDisplay.transform.position = Vector3.zero;
                    m_LogicDebugDisplay.SetActive(false);
                    SetDebugMaterial(m_LogicDebugDisplay, Color.red);
                }
                // The green forecast cube is created only for the local player, since only that
                // role uses the forecast.
                if (m_ForecastDebugDisplay == null)
                {
                    if (LogicBinding.Session.HasFlag(PlayerSession.Flag.Self))
                    {
                        m_ForecastDebugDisplay = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        m_ForecastDebugDisplay.name = string.Format("ForecastRoleDebugger_{0}", LogicBinding.ObjectID);
                        m_ForecastDebugDisplay.transform.SetParent(DALRITRO.Basic.BundleResource.Agent.roles.transform, false);
                        m_ForecastDebugDisplay.transform.localScale = new Vector3(1, C_DEBUG_HEIGHT / 2, 1);
                        m_ForecastDebugDisplay.transform.position = Vector3.zero;
                        m_ForecastDebugDisplay.SetActive(false);
                        SetDebugMaterial(m_ForecastDebugDisplay, Color.green);
                    }
                }
            }

            // refresh render info from logic
            Vector2 logicPosition = LogicBinding.Position.ToNoneFix();
            // The initial height is 0; tickMove later samples the ground height.
            Position = new Vector3(logicPosition.x, 0, logicPosition.y);
            MoveForward = LogicBinding.MoveForward.ToNoneFix();
            FaceForward = LogicBinding.FaceForward.ToNoneFix();

            // Cached here so tickMove can check tutorial progress each frame without a new lookup.
            mTutorialModule = Module.FindModule<UT_Modules.TutorialModule>();

            // A forecaster is built for every role, but only the Self role ever ticks it; Reset
            // seeds it from the current logic state.
            mSimple2DMoveForecastComponent = new Simple2DMoveForecastComponent(LogicBinding);
            mSimple2DMoveForecastComponent.Reset();
            mAbilityPreviewComponent = new AbilityPreviewComponent(LogicBinding);
        }

        /// <summary>
        /// Reads LogicBinding's session before anything is cleared, so LogicBinding is nulled last.
        /// </summary>
        protected override void onUnbindLogic()
        {
            base.onUnbindLogic();

            if (LogicBinding.Session.HasFlag(PlayerSession.Flag.Self))
            {
                Self = null;
            }
            if (RenderDisplay != null)
            {
                RenderDisplay.Relese();
                RenderDisplay = null;
            }
            if (m_LogicDebugDisplay != null)
            {
                Renderer renderer = m_LogicDebugDisplay.GetComponent<Renderer>();
                // Destroys the material copy made in SetDebugMaterial along with the cube.
                GameObject.Destroy(renderer.material);
                GameObject.Destroy(m_LogicDebugDisplay);
                m_LogicDebugDisplay = null;
            }
            if (m_ForecastDebugDisplay != null)
            {
                Renderer renderer = m_ForecastDebugDisplay.GetComponent<Renderer>();
                GameObject.Destroy(renderer.material);
                GameObject.Destroy(m_ForecastDebugDisplay);
                m_ForecastDebugDisplay = null;
            }
            mTutorialModule = null;
            mSimple2DMoveForecastComponent?.Release();
            mSimple2DMoveForecastComponent = null;

            if (mAbilityPreviewComponent != null)
            {
                mAbilityPreviewComponent.Release();
                mAbilityPreviewComponent = null;
            }

            LogicBinding = null;
        }


        /// <summary>
        /// Updates debug cubes, advances the local forecast when latency hiding applies, then moves
        /// the role.
        /// </summary>
        protected override void OnTickRenderFrame(float delta)
        {
            base.OnTickRenderFrame(delta);

            if (LogicBinding != null)
            {
                // debug related position
                if (m_LogicDebugDisplay != null)
                {
                    // Visibility follows the live toggle every frame, so cubes built at bind time
                    // can be hidden and shown again.
                    m_LogicDebugDisplay.SetActive(DebugToggles.ShowRoleSyncDebugRender);
                    if (DebugToggles.ShowRoleSyncDebugRender)
                    {
                        Vector2 logicPosition = LogicBinding.Position.ToNoneFix();
                        m_LogicDebugDisplay.transform.position = new Vector3(
                            logicPosition.x, C_DEBUG_HEIGHT, logicPosition.y);
                    }
                }
                if (m_ForecastDebugDisplay != null)
                {
                    m_ForecastDebugDisplay.SetActive(DebugToggles.ShowRoleSyncDebugRender);
                    if (DebugToggles.ShowRoleSyncDebugRender)
                    {
                        // The green cube marks the predicted position, while the red cube marks
                        // the authoritative logic position.
                        Vector2 mMoveForecastPosition = mSimple2DMoveForecastComponent.Position;
                        m_ForecastDebugDisplay.transform.position = new Vector3(
                            mMoveForecastPosition.x, C_DEBUG_HEIGHT, mMoveForecastPosition.y);
                    }
                }
            }

            // logic latency compensation
            if (DebugToggles.SyncLatencyHidingEnabled &&
                LogicBinding.Session.HasFlag(PlayerSession.Flag.Self))
            {
                // The forecast is advanced before tickMove so the move in this frame uses the
                // fresh prediction.
                mSimple2DMoveForecastComponent?.Tick();
            }
            tickMove(delta, false);
        }

        /// <summary>
        /// Forwards only the changed flagged properties to the display; several flags can be set in
        /// one call.
        /// </summary>
        protected override void OnPropertyChanged(PropertyType changedProperties)
        {
            base.OnPropertyChanged(changedProperties);

            if (changedProperties.HasFlag(PropertyType.Position))
            {
                RenderDisplay.Position = Position;
            }
            if (changedProperties.HasFlag(PropertyType.MoveForward))
            {
                RenderDisplay.MoveForward = MoveForward;
            }
            if (changedProperties.HasFlag(PropertyType.FaceForward))
            {
                RenderDisplay.FaceForward = FaceForward;
            }
            if (changedProperties.HasFlag(PropertyType.MoveActived))
            {
                RenderDisplay.MoveActived = MoveActived;
            }
        }


        /// <summary>
        /// Turns renderers on or off from the logic role's field-of-view state before the display
        /// ticks.
        /// </summary>
        protected override void OnPostTickRenderFrame(float deltaTime)
        {
            base.OnPostTickRenderFrame(deltaTime);

            if (LogicBinding.isInFieldOfView)
            {
                RenderDisplay.EnabledRenderer(true);
            }
            else
            {
                RenderDisplay.EnabledRenderer(false);
            }
            RenderDisplay?.TickRenderFrame(deltaTime);
        }

        /// <summary>
        /// Stop requests are drained before play requests, so a sound queued both to stop and to
        /// play in one frame ends up playing.
        /// </summary>
        private void tickAudio()
        {
            while (LogicBinding.AbilitySystem.PendingStopSoundNames.Count > 0)
            {
                var soundName = LogicBinding.AbilitySystem.PendingStopSoundNames.Dequeue();
                RenderDisplay.StopAudio(soundName);
            }
            while (LogicBinding.AbilitySystem.PendingPlaySoundNames.Count > 0)
            {
                var soundName = LogicBinding.AbilitySystem.PendingPlaySoundNames.Dequeue();
                RenderDisplay.PlayAudio(soundName);
            }
        }

        /// <summary>
        /// Hides run first; then all pending show names are gathered into one PlayEffect call,
        /// which gets an empty list when nothing is pending.
        /// </summary>
        private void tickEffect()
        {
            while (LogicBinding.AbilitySystem.PendingHideEffectNames.Count > 0)
            {
                var effectName = LogicBinding.AbilitySystem.PendingHideEffectNames.Dequeue();
                RenderDisplay.StopEffect(effectName);
            }
            List<string> effectNameList = new List<string>();
            while (LogicBinding.AbilitySystem.PendingShowEffectNames.Count > 0)
            {
                var effectName = LogicBinding.AbilitySystem.PendingShowEffectNames.Dequeue();
                effectNameList.Add(effectName);
            }
            RenderDisplay.PlayEffect(effectNameList);
        }


        /// <summary>
        /// Snaps the role straight to its logic position with a zero delta instead of smoothing.
        /// </summary>
        public void ForceTickMove()
        {
            tickMove(0, true);
        }

        /// <summary>
        /// The forecast path is used only when no tutorial module exists or the tutorial is passed,
        /// latency hiding is on, and the role is Self; every other case smooths toward logic.
        /// </summary>
        private void tickMove(float deltaTime, bool forceDirectSet)
        {
            if (mTutorialModule == null || mTutorialModule.IsPass)
            {
                if (DebugToggles.SyncLatencyHidingEnabled &&
                    LogicBinding.Session.HasFlag(PlayerSession.Flag.Self))
                {
                    tickForecastMove(deltaTime);
                }
                else
                {
                    tickNormalMove(deltaTime, forceDirectSet);
                }
            }
            else
            {
                tickNormalMove(deltaTime, forceDirectSet);
            }

            tickAudio();
            tickEffect();

            Fix currentMoveSpeed = LogicBinding.AbilitySystem.Properties[PropertyKey.MoveSpeed].Value;
            // An animation override from the ability system always wins; otherwise the role runs
            // only while moving with a positive move speed.
            if (LogicBinding.AbilitySystem.AnimStateOverride != null)
            {
                RenderDisplay.AnimState = LogicBinding.AbilitySystem.AnimStateOverride.Value;
            }
            else
            {
                if (MoveActived && currentMoveSpeed > Fix.Zero)
                {
                    RenderDisplay.AnimState = RoleAnimState.Run;
                }
                else
                {
                    RenderDisplay.AnimState = RoleAnimState.Idle;
                }
            }
            
            // Uses the same condition as the run animation, so the move loop sound matches the
            // Run/Idle state.
            if (MoveActived && currentMoveSpeed > Fix.Zero)
            {
                playMoveAudio();
            }
            else
            {
                stopMoveAudio();
            }
        }

        /// <summary>
        /// Tracks whether the move sound is playing, so each start or stop sends only one call per
        /// transition rather than one per frame.
        /// </summary>
        bool mPlayMoveAudio = false;
        private void playMoveAudio()
        {
            if (mPlayMoveAudio)
            {
                return;
            }
            mPlayMoveAudio = true;
            RenderDisplay.PlayAudio(LogicBinding.AbilitySystem.HeroConfig.RoleMoveSoundName);
        }

        private void stopMoveAudio()
        {
            if (!mPlayMoveAudio)
            {
                return;
            }
            mPlayMoveAudio = false;
            RenderDisplay.StopAudio(LogicBinding.AbilitySystem.HeroConfig.RoleMoveSoundName);
        }

        /// <summary>
        /// SmoothDamp's velocity carries over between frames; keeping it in a field is what keeps
        /// the damping continuous.
        /// </summary>
        Vector2 m_normalMoveVelocity = Vector2.zero;
        /// <summary>
        /// Copies the logic flags and directions as they are, then either snaps or damps the
        /// position.
        /// </summary>
        private void tickNormalMove(float deltaTime, bool isForce)
        {
            MoveActived = LogicBinding.MoveActived;
            MoveForward = LogicBinding.MoveForward.ToNoneFix();
            FaceForward = LogicBinding.FaceForward.ToNoneFix();
            if (isForce)
            {
                Vector2 logicPosition = LogicBinding.Position.ToNoneFix();
                float height = GamePlayExtension.GetHeight("ground", logicPosition.x, logicPosition.y);
                Vector3 newPosition = new UnityEngine.Vector3(logicPosition.x, height, logicPosition.y);
                Position = newPosition;
            }
            else
            {
                Fix moveSpeed = LogicBinding.AbilitySystem.Properties[PropertyKey.MoveSpeed].Value;
                // The smoothing speed is capped at five times the logic move speed: a move speed
                // of 4 allows up to 20 units per second while catching up.
                float moveMaxSpeed = (float)(moveSpeed * Fix.Ratio(5, 1));
                Vector2 newPos2 = new Vector2(Position.x, Position.z);
                // A smooth time of half a frame makes the role close most of the gap within about
                // one frame while staying under the speed cap.
                newPos2 = Vector2.SmoothDamp(newPos2, LogicBinding.Position.ToNoneFix(), ref m_normalMoveVelocity, deltaTime * 0.5f, moveMaxSpeed, deltaTime);
                // Height comes from the "ground" surface at the smoothed x/z, so the role follows
                // the terrain rather than the logic plane.
                float height = GamePlayExtension.GetHeight("ground", newPos2.x, newPos2.y);
                Vector3 newPosition = new UnityEngine.Vector3(newPos2.x, height, newPos2.y);
                Position = newPosition;
            }
        }


        /// <summary>
        /// Directions are taken straight from the forecast, but position eases toward it.
        /// </summary>
        private void tickForecastMove(float deltaTime)
        {
            MoveActived = mSimple2DMoveForecastComponent.MoveActived;
            MoveForward = mSimple2DMoveForecastComponent.MoveForward;
            FaceForward = mSimple2DMoveForecastComponent.FaceForward;
            float height = GamePlayExtension.GetHeight("ground", mSimple2DMoveForecastComponent.Position.x, mSimple2DMoveForecastComponent.Position.y);
            Vector3 newMovePosition = new UnityEngine.Vector3(
                mSimple2DMoveForecastComponent.Position.x,
                height,
                mSimple2DMoveForecastComponent.Position.y);
            // The factor is deltaTime × 12: at 60 fps that is about 0.2, so 20% of the gap closes
            // each frame, and Vector3.Lerp clamps the factor to 1 when a frame lasts longer than
            // 1/12 s.
            Position = Vector3.Lerp(Position, newMovePosition, deltaTime * 12);
        }
    }

    /// <summary>
    /// Predicts where the local role will be by replaying not-yet-confirmed queued inputs from the
    /// last logic state, without changing the LogicRole itself.
    /// </summary>
    public class Simple2DMoveForecastComponent
    {
        /// <summary>
        /// Scratch state that ForecastMove updates input by input during a replay.
        /// </summary>
        private bool mTempMoveActived;
        private FixVec2 mTempMoveForward;
        private FixVec2 mTempFaceForward;
        private FixVec2 mTempPosition;

        /// <summary>
        /// Set by the CheckForecast pass when any queued input presses move.
        /// </summary>
        bool mNeedForecast;
        private PaintManagerModule mPaintModule;

        public Simple2DMoveForecastComponent(LogicRole logicBinder)
        {
            LogicBinder = logicBinder;
        }

        public LogicRole LogicBinder { get; private set; }

        public bool MoveActived { get; private set; }
        public UnityEngine.Vector2 MoveForward { get; private set; }
        public UnityEngine.Vector2 FaceForward { get; private set; }
        public UnityEngine.Vector2 Position { get; private set; }

        /// <summary>
        /// After Release, Tick returns at once because LogicBinder is null.
        /// </summary>
        public void Release()
        {
            LogicBinder = null;
            mPaintModule = null;
        }

        /// <summary>
        /// Mirrors the logic role's current state, which is the prediction when there is nothing to
        /// replay.
        /// </summary>
        public void Reset()
        {
            MoveActived = LogicBinder.MoveActived;
            MoveForward = LogicBinder.MoveForward.ToNoneFix();
            FaceForward = LogicBinder.FaceForward.ToNoneFix();
            Position = LogicBinder.Position.ToNoneFix();

        }

        public void Tick()
        {
            if (LogicBinder == null)
            {
                return;
            }
            tickForecastMove();
        }


        /// <summary>
        /// Replays inputs only when at least one of them moves; otherwise it falls back to the
        /// logic state.
        /// </summary>
        private void tickForecastMove()
        {
            if (null == LogicBinder.context ||
                null == LogicBinder.context.InputQueue)
            {
                return;
            }

            mNeedForecast = false;
            LogicBinder.context.InputQueue.Foreach(CheckForecast);
            if (mNeedForecast)
            {
                // Each replay restarts from the authoritative state, so predictions never build on
                // earlier predictions.
                mTempMoveActived = LogicBinder.MoveActived;
                mTempMoveForward = LogicBinder.MoveForward;
                mTempFaceForward = LogicBinder.FaceForward;
                mTempPosition = LogicBinder.Position;

                LogicBinder.context.InputQueue.Foreach(ForecastMove);

                MoveForward = mTempMoveForward.ToNoneFix();
                FaceForward = mTempFaceForward.ToNoneFix();
                Position = mTempPosition.ToNoneFix();
            }
            else
            {
                Reset();
            }
            // MoveActived reports whether any queued input moves, not the last input's move state.
            MoveActived = mNeedForecast;
        }

        /// <summary>
        /// ORs the move state of every queued input into mNeedForecast; null entries are skipped.
        /// </summary>
        private void CheckForecast(GSGameInputPayload payload)
        {
            if (payload == null)
            {
                return;
            }
            mNeedForecast |= LogicRoleTurnDataHandler.IsMoveButtonActivied(payload);

        }

        /// <summary>
        /// Returns 1 on floor of the role's own faction, −1 on floor of another non-zero faction,
        /// and 0 on faction-0 floor or when no paint module is found; the module lookup is retried
        /// while it is null.
        /// </summary>
        private Fix GetGroundFaction(FixVec2 position)
        {
            if (mPaintModule == null)
            {
                mPaintModule = Module.FindModule<PaintManagerModule>();
            }
            Fix factionFloorState = Fix.Zero;
            if (mPaintModule != null)
            {
                byte floorFaction = mPaintModule.GetWorldPosFaction(position);
                if (floorFaction == LogicBinder.Session.Faction)
                {
                    factionFloorState = Fix.One;
                }
                else if (floorFaction != 0)
                {
                    factionFloorState = -Fix.One;
                }
            }
            return factionFloorState;
        }

        /// <summary>
        /// Advances the scratch state by one logic frame for a single queued input; an input
        /// without move pressed leaves the position where it is.
        /// </summary>
        private void ForecastMove(GSGameInputPayload payload)
        {
            if (payload == null)
            {
                return;
            }

            mTempMoveActived = LogicRoleTurnDataHandler.IsMoveButtonActivied(payload);
            if (mTempMoveActived)
            {
                mTempMoveForward = payload.MoveForward;
                // During prediction the role faces the direction it moves.
                mTempFaceForward = mTempMoveForward;

                Fix moveSpeed = LogicBinder.AbilitySystem.Properties[PropertyKey.MoveSpeed].Value;
                Fix moveSpeedFactionScale = LogicBinder.AbilitySystem.Properties[PropertyKey.MoveSpeedFactionScale].Value;
                Fix factionState = GetGroundFaction(mTempPosition);
                // Own-colored floor with Sneak clicked gives 1 + bonus; another faction's floor
                // gives 1 − punishment, so a punishment of 0.3 gives 0.7; any other case gives 1.
                if (factionState > Fix.Zero &&
                     payload.GetButtonState(InputButton.Sneak) == InputButtonState.Clicked)
                {
                    moveSpeedFactionScale =
                          Fix.One +
                          LogicBinder.AbilitySystem.Properties[PropertyKey.MoveSpeedFactionBonusScale].Value;
                }
                else if (factionState < Fix.Zero)
                {
                    moveSpeedFactionScale =
                        Fix.One -
                        LogicBinder.AbilitySystem.Properties[PropertyKey.MoveSpeedFactionPunishmentScale].Value;
                }
                else
                {
                    moveSpeedFactionScale = Fix.One;
                }

                // Each input advances one logic frame duration, and the position is taken only
                // when MoveStep returns a positive value.
                if (LogicSimple2DMoverComponent.MoveStep(
                     mTempPosition,
                     mTempMoveForward,
                     LogicBinder.context.LogicFrameDuration,
                     moveSpeed,
                     moveSpeedFactionScale,
                     out FixVec2 move_result) > 0)
                {
                    mTempPosition = move_result;
                }
            }
        }
    }
}
