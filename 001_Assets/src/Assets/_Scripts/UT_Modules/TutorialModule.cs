/*
 * Drives the tutorial as a stage machine. Assigning a new Stage reports it to analytics and the
 * server, then runs the matching Enter method; each update polls the Move and Paint stages to
 * advance when the player reaches the guide mark. Init loads the tutorial scene, pre-paints the
 * map and creates the roles through TutorialInGameModule, whose callback enters Move. Move
 * advances to Paint, and Paint to Assault, on arrival at the mark; Assault runs a 15-second
 * countdown that ends on the result screen. StartTutorialBattle enters Battle, which starts the
 * first real battle and tears the tutorial down. The static HttpSetTutorialStage call stores the
 * server's reply in the session, and IsPass and the skip guard both read that stored value.
 */
using System;
using UnityEngine;
using DG.Tweening;
using DALRITRO.App;
using Assets.Target.App.Game.Modules;
using DALRITRO.View;
using UT_Windows;
using DALRITRO.Sync.Controllers;
using com.selritor.moba.entitys;
using DALRITRO.Network.Http;
using DALRITRO.Basic;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Logging;
using Assets.Target.App.Game.Utils;
using DALRITRO.Basic.Trackers;
using DALRITRO.Basic.FixNum;
using Target.App.Game.Views;
using TutorialWindow = UT_Windows.TutorialWindow;
using selritor.sync.controllers.game.actors.role;

namespace UT_Modules
{
    [Window(typeof(TutorialWindow), true)]
    public class TutorialModule : Module
    {
        /// <summary>
        /// The stage value that FinishTutorial reports; like any other value, it is dropped unless
        /// it exceeds the stage already stored in the session.
        /// </summary>
        public const int FINISH_STAGE = 3080102;

        /// <summary>
        /// These numeric values are the ones sent to the server and compared with
        /// Session.TutorialStage; IsPass treats a stored value of 5 (Battle) or above as passed.
        /// </summary>
        public enum TutorialStage
        {
            None = 0,
            Init = 1,
            Move = 2,
            Paint = 3,
            Assault = 4,
            Battle = 5,
        }

        private TutorialWindow m_targetWindow;

        private TutorialStage m_stage = TutorialStage.None;

        private PaintManagerModule m_PaintManagerModule;
        private TutorialDialogWindow m_TutorialDialogView;
        private TutorialInGameModule m_TutorialInGameModule;
        private DG.Tweening.Tweener m_timer;

        /// <summary>
        /// Highest battle-track stage reported so far; it starts at 0, and SetBattleTrack only
        /// reports values above it.
        /// </summary>
        private int m_LastBattleTrackStage;

        /// <summary>
        /// 倒计时
        /// </summary>
        BattleEndCountdownWindow m_BattleEndCountdownView;

        public TutorialStage Stage
        {
            get
            {
                return m_stage;
            }
            set
            {
                // Assigning the current stage again does nothing, so a stage is never re-entered
                // or re-reported twice in a row.
                if (m_stage != value)
                {
                    m_stage = value;
                    ChangeTutorialStage(m_stage);
                }
            }
        }

        protected override void OnLoad()
        {
            base.OnLoad();

            m_targetWindow = (TutorialWindow)m_window;
        }

        protected override void OnUnload()
        {
            base.OnUnload();

            m_targetWindow = null;
            // Resetting to None runs no Enter method and sends no report, because
            // ChangeTutorialStage skips both for None.
            Stage = TutorialStage.None;
        }

        protected override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            UpdateTutorialStage(Stage);
        }

        /// <summary>
        /// 新手引导是否通过
        /// </summary>
        public bool IsPass
        {
            get
            {
                if (Assets.Target.Common.Tools.DebugToggles.SimpleMode) return true;

                // For example, a stored 4 means the tutorial is not yet passed, while 5, a
                // battle-track stage from 6 to 13, or FINISH_STAGE all count as passed.
                if (HttpClient.singleton.Session.TutorialStage >= 5)
                {
                    return true;
                }

                return false;
            }
        }

        public void Begin(System.Action onSkip)
        {
            if (IsPass)
            {
                if(null != onSkip)
                {
                    onSkip.Invoke();
                }
            }
            else
            {
                // A player who has not passed always starts again from Init, whatever stage the
                // server recorded.
                Stage = TutorialStage.Init;
            }
        }

        public void StartTutorialBattle()
        {
            Stage = TutorialStage.Battle;
        }

        private void ChangeTutorialStage(TutorialStage newStage)
        {
            if (newStage != TutorialStage.None)
            {
                // Every real stage is sent to the tracker and then to the server call, whose
                // non-forced guard drops stages not above the stored one.
                var tracker = GMTracker.Create(GMTracker.CategoryType.Tutorial);
                tracker.AppendSegment(GMTracker.SEGMENT_TUTORIAL_STAGE);
                tracker.AppendSegment(newStage.ToString());
                tracker.Send();
                HttpSetTutorialStage(false, HttpClient.singleton.Session.UserId, (int)newStage, string.Empty);
            }
            switch (newStage)
            {
                case TutorialStage.Init:
                    EnterInitStage();
                    break;
                case TutorialStage.Move:
                    EnterMoveStage();
                    break;
                case TutorialStage.Paint:
                    EnterPaintStage();
                    break;
                case TutorialStage.Assault:
                    EnterAssaultStage();
                    break;
                case TutorialStage.Battle:
                    EnterBattleStage();
                    break;
            }
        }

        private void UpdateTutorialStage(TutorialStage currentStage)
        {
            // Only Move and Paint need per-frame polling; the other stages advance through
            // callbacks or explicit calls.
            switch (currentStage)
            {
                case TutorialStage.Move:
                case TutorialStage.Paint:
                    UpdateMoveAndPaintStage();
                    break;
            }
        }

        private void PrePaint()
        {
            // The paint module is initialised before any painting. The Red areas, and a single Red
            // point at (33, 43) where the Paint stage places its guide mark, and the Blue areas
            // are all drawn with the same (-3, -3) offset.
            m_PaintManagerModule.Init();
            FixVec2 posHalfFix = FixHelper.ToFix(new UnityEngine.Vector2(-3.0f, -3.0f));

            m_PaintManagerModule.PaintRect(Fix.Zero, FixHelper.ToFix(new Vector2(40, 76)), FixHelper.ToFix(new Vector2(8, 8)), posHalfFix, Faction.Red, 7);
            m_PaintManagerModule.PaintRect(Fix.Zero, FixHelper.ToFix(new Vector2(16, 76)), FixHelper.ToFix(new Vector2(4, 2)), posHalfFix, Faction.Red, 7);
            m_PaintManagerModule.PaintRect(Fix.Zero, FixHelper.ToFix(new Vector2(19, 85)), FixHelper.ToFix(new Vector2(2, 2)), posHalfFix, Faction.Red, 7);
            m_PaintManagerModule.PaintRect(Fix.Zero, FixHelper.ToFix(new Vector2(14, 66)), FixHelper.ToFix(new Vector2(3, 3)), posHalfFix, Faction.Red, 7);
            m_PaintManagerModule.Paint(Fix.Zero, FixHelper.ToFix(new Vector2(33, 43)), Faction.Red, 7);


            m_PaintManagerModule.PaintRect(Fix.Zero, FixHelper.ToFix(new Vector2(41, 25)), FixHelper.ToFix(new Vector2(3, 3)), posHalfFix, Faction.Blue, 7);
            m_PaintManagerModule.PaintRect(Fix.Zero, FixHelper.ToFix(new Vector2(39, 12)), FixHelper.ToFix(new Vector2(4, 2)), posHalfFix, Faction.Blue, 7);
            m_PaintManagerModule.PaintRect(Fix.Zero, FixHelper.ToFix(new Vector2(29, 31)), FixHelper.ToFix(new Vector2(8, 8)), posHalfFix, Faction.Blue, 7);
        }

        private void EnterInitStage()
        {
            CyneTra.PlayerPrefsHelper.UnpackBox = 0;
            Assets.Target.App.Game.Utils.SceneHelper.SetMainCameraEnable(true);
            Assets.Target.App.Game.Utils.SceneHelper.SetMainLightEnable(true);
            // The modules and the dialog created here are released again in DestoryTutorial.
            m_PaintManagerModule = Module.RegisterModule<PaintManagerModule>(false);
            m_TutorialDialogView = UIView.Create<TutorialDialogWindow>();
            // The dialog starts hidden; SetDialog calls show it with text in later stages.
            m_TutorialDialogView.Hide();
            m_TutorialInGameModule = Module.RegisterModule<TutorialInGameModule>(false);

            // Scene setup is asynchronous. When the scene loads, the callback places it at the
            // origin, loads the lightmap and skybox (failures are only logged), pre-paints the map
            // and then creates the roles.
            Scene.CreateAsync(Scene.Tutorial_Map_Id, (scene, args) =>
            {
                scene.MoveTo(0, 0);

                {
                    var prefabLightmapLoader = scene.gameObject.GetComponentInChildren<PrefabLightmap.PrefabLightmapData>();
                    if (prefabLightmapLoader != null)
                    {
                        string err = prefabLightmapLoader.Load();
                        if (!string.IsNullOrEmpty(err))
                        {
                            SCLogger.LogError(err);
                        }
                    }
                    else
                    {
                        SCLogger.LogError("script PrefabLightmapData is lost");
                    }

                    var skyBoxLoader = scene.gameObject.GetComponentInChildren<Assets.Target.App.Game.Utils.LoadSkyBox>();
                    if (null != skyBoxLoader)
                    {
                        skyBoxLoader.Load();
                    }
                }

                // PrePaint needs m_PaintManagerModule, which was registered above before the load
                // began.
                PrePaint();

                // Move is entered on the first update after TutorialInGameModule binds its
                // joysticks, not at the moment the roles are created.
                m_TutorialInGameModule.CreateRole(() =>
                {
                    Stage = TutorialStage.Move;
                });
            });
        }

        /// <summary>
        /// Tweens a dummy value from 0 to time over time seconds, purely as a timer. If the player
        /// is not on the mark when it completes, an auto-walk starts. The tween is bound to the
        /// window's life cycle, and UpdateMoveAndPaintStage kills it on arrival.
        /// </summary>
        private void CreateTimer(float time)
        {
            float pro = 0.0f;
            m_timer = DOTween.To(() => pro, x => pro = x, time, time).OnComplete(() =>
            {
                if (!m_TutorialInGameModule.IsOnGuideMark())
                {
                    m_TutorialInGameModule.StartMoveRoleToGuideMark();
                }
            }).BindTweenerLifeCycleTo(m_targetWindow);
        }

        private void EnterMoveStage()
        {
            // The loading screen is removed only once the roles are bound and the player can move.
            Module.UnRegisterModule<LoadingModule>();

            m_TutorialInGameModule.SetWindowVisible(true);
            m_TutorialInGameModule.SetControllerPanelEnable(true);
            m_TutorialInGameModule.SetFireAndTrickButtonVisible(false);
            m_TutorialInGameModule.SetSneakButtonVisible(false);
            m_TutorialInGameModule.SetGuideMark(new UnityEngine.Vector2(16.0f, 43.0f));
            m_TutorialDialogView.SetDialog(true, Target.App.Game.SCGenerated.Strings.ID_5);
            // Gives the player 30 seconds to reach the mark at (16, 43) before being walked there
            // automatically.
            CreateTimer(30);
        }



        private void EnterPaintStage()
        {
            m_TutorialInGameModule.SetFireAndTrickButtonVisible(true);
            m_TutorialInGameModule.SetSneakButtonVisible(false);
            m_TutorialInGameModule.SetGuideMark(new UnityEngine.Vector2(33.0f, 43.0f));
            m_TutorialInGameModule.OnPowerFull = () => {                
                m_TutorialDialogView.SetDialog(true, Target.App.Game.SCGenerated.Strings.ID_9);
            };
            m_TutorialInGameModule.OnPowerLack = () =>
            {
                m_TutorialDialogView.SetDialog(true, Target.App.Game.SCGenerated.Strings.ID_6);
            };
            // The low-power dialog is shown straight away when Paint begins.
            m_TutorialInGameModule.OnPowerLack();
            CreateTimer(30);
        }

        private void OnSneakCountdown()
        {
            // Returns early when the in-game UI is already up with its main window active, so the
            // countdown is built only once.
            var inGameUIModule = Module.FindModule<InGameUIModule>();
            if (inGameUIModule != null && inGameUIModule.mainWindow.isActive)
            {
                // 已创建
                return;
            }

            inGameUIModule = Module.RegisterModule<InGameUIModule>(true);
            inGameUIModule.SetScoreStringVisible(false);
            inGameUIModule.SetStateStringVisible(true);

            m_BattleEndCountdownView = UIView.Create<BattleEndCountdownWindow>();

            // Casting truncates the remaining time. For example, 12.3 shows 12 on the HUD only,
            // while 4.7 shows 4 on the HUD and in the end-countdown window too.
            Action<float> setRemainTime = (float pre) =>
            {
                int sec = (int)pre;
                inGameUIModule.SetRemainTime(sec);
                if (sec <= 5)
                {
                    m_BattleEndCountdownView.SetRemainTime(sec);
                }
            };
            setRemainTime(15f);


            float pro = 15f;
            // Tweens from 15 down to 0 over 15 seconds and pushes each value to the displays. On
            // completion it shows the result screen, computes the tutorial result and replaces the
            // dialog with a fresh one.
            m_timer = DOTween.To(() => pro, x => pro = x, 0, 15f)
                        .OnUpdate(()
                            => setRemainTime(pro))
                        .OnComplete(() =>
                        {
                            setRemainTime(pro);
                            var overModule = Module.RegisterModule<OverModule>(true);
                            overModule.CalculateBattleResult(overModule.SetTutorialResult);
                            // The old dialog is closed before the field is overwritten with the
                            // new one.
                            m_TutorialDialogView?.Close();
                            m_TutorialDialogView = UIView.Create<TutorialDialogWindow>();
                            m_TutorialDialogView.SetDialog(true, Target.App.Game.SCGenerated.Strings.ID_10);
                        }).BindTweenerLifeCycleTo(m_targetWindow);
        }

        private void EnterAssaultStage()
        {
            m_TutorialInGameModule.SetFireAndTrickButtonVisible(true);
            m_TutorialInGameModule.SetSneakButtonVisible(true);
            // Assault has no guide mark, and UpdateTutorialStage does not poll this stage, so it
            // lasts until StartTutorialBattle is called.
            m_TutorialInGameModule.DestroyGuideMark();
            // Empties the player's mana; the ID_8 dialog appears once, when mana refills to max.
            m_TutorialInGameModule.AmmoReturnZero(() =>
            {
                m_TutorialDialogView.SetDialog(true, Target.App.Game.SCGenerated.Strings.ID_8);
            });
            m_TutorialDialogView.SetDialog(true, Target.App.Game.SCGenerated.Strings.ID_7);
            OnSneakCountdown();
        }

        private void DestoryTutorial()
        {
            // Null-conditional closes cover views that are created only in some stages; the
            // countdown window, for example, exists only after Assault.
            Module.UnRegisterModule<OverModule>();
            SceneHelper.SetMainCameraEnable(false);
            SceneHelper.SetMainLightEnable(false);
            m_TutorialDialogView?.Close();
            Module.UnRegisterModule<TutorialInGameModule>();
            Module.UnRegisterModule<PaintManagerModule>();
            Module.UnRegisterModule<InGameUIModule>();
            m_BattleEndCountdownView?.Close();

            // 停止时删除新手战局
            Scene.Destroy(Scene.Tutorial_Map_Id);
        }

        private void EnterBattleStage()
        {
            // The first battle module is registered before the tutorial modules and scene are
            // removed.
            Module.RegisterModule<FirstBattleModule>(true);

            DestoryTutorial();
        }

        private void UpdateMoveAndPaintStage()
        {
            // On arrival, the timer is killed before the stage changes. That order matters because
            // setting Stage runs the next Enter method synchronously, and EnterPaintStage creates
            // a new timer that must not be killed here.
            if (m_TutorialInGameModule.IsOnGuideMark())
            {
                if (null != m_timer)
                {
                    m_timer.Kill();
                    m_timer = null;
                }

                m_TutorialInGameModule.StopMoveRoleToGuideMark();
                switch (Stage)
                {
                    case TutorialStage.Move:
                        Stage = TutorialStage.Paint;
                        break;
                    case TutorialStage.Paint:
                        Stage = TutorialStage.Assault;
                        break;
                }
            }
        }

        private void SetBattleTrack(int stage)
        {
            // Only strictly increasing stages are reported; for example, with 8 already sent, a
            // call with 7 or 8 is ignored.
            if (m_LastBattleTrackStage >= stage) return;

            m_LastBattleTrackStage = stage;

            // Score and death count stay at -1 when there is no self role.
            int score = -1;
            int deathCount = -1;
            if(LogicRole.Self != null)
            {
                score = (int)LogicRole.Self.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Score].Value;
                deathCount = LogicRole.Self.Statistician.DeathCount;
            }

            // The pipe-delimited fields are stage, FPS, current delay, score and death count;
            // HttpSetTutorialStage sends "|" as the separator to match.
            string trackLog = string.Format("{0}|{1}|{2}|{3}|{4}", stage, AppBase.FPS, DALRITRO.Network.BattleRoomAgent.singleton.Statistic.DelayStatistic.Current, score, deathCount);
            HttpSetTutorialStage(false, HttpClient.singleton.Session.UserId,stage, trackLog);
        }

        public void TutorialBattleTickTrack(float battleTime)
        {
            // Stage 6 is sent on the first tick only, then the highest 20-second bracket reached.
            // For example, 85 seconds maps to 10, and anything under 20 seconds sends only 6. A
            // bracket skipped between ticks is never sent afterwards.
            SetBattleTrack(6);
            if(battleTime >= 140)
            {
                SetBattleTrack(13);
            }
            else if(battleTime >= 120)
            {
                SetBattleTrack(12);
            }
            else if(battleTime >= 100)
            {
                SetBattleTrack(11);
            }
            else if(battleTime >= 80)
            {
                SetBattleTrack(10);
            }
            else if(battleTime >= 60)
            {
                SetBattleTrack(9);
            }
            else if(battleTime >= 40)
            {
                SetBattleTrack(8);
            }
            else if(battleTime >= 20)
            {
                SetBattleTrack(7);
            }
        }
        
        public void FinishTutorial(float mySideScore, float otherSideScore)
        {
            int score = -1;
            int deathCount = -1;
            if (LogicRole.Self != null)
            {
                score = (int)LogicRole.Self.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.Score].Value;
                deathCount = LogicRole.Self.Statistician.DeathCount;
            }

            // Uses the same format as SetBattleTrack, with both side scores appended.
            string trackLog = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", FINISH_STAGE, AppBase.FPS, DALRITRO.Network.BattleRoomAgent.singleton.Statistic.DelayStatistic.Current, score, deathCount, mySideScore, otherSideScore);
            HttpSetTutorialStage(false, HttpClient.singleton.Session.UserId, FINISH_STAGE, trackLog);
        }

        public static void HttpSetTutorialStage(bool force, long uid, int stage, string trackLog)
        {
            // Unless force is set, nothing is sent, not even analytics, when the stored stage is
            // already at or above this one; for example, a stored 7 drops a report of 6.
            if(!force && (HttpClient.singleton.Session.TutorialStage >= stage))
            {
                return;
            }

            // Analytics failures are swallowed so the server command is still sent.
            try
            {
                AnalyticsTracker.Create(DALRITRO.Basic.Trackers.AnalyticsTracker.TrackerCategory.Rookie)
                .AddMeta("stage", stage.ToString())
                .AddMeta("trackLog", trackLog)
                .Send();
            }
            catch(Exception) { }

            HttpCommand httpCommand = new HttpCommand();
            httpCommand.Name = "us";
            httpCommand.Params["uid"] = uid;
            httpCommand.Params["stage"] = stage;
            httpCommand.Params["separator"] = "|";
            httpCommand.Params["ext"] = trackLog;

            // On success, the tutorial stage returned by the server, when present, is converted
            // from float to int and stored in the session, where it drives IsPass and the guard
            // above. On an HTTP error, an alert is shown instead.
            httpCommand.OnResponse = (HttpResponse response) =>
            {
                if (response.IsHttpError)
                {
                    OnHttpFail(response.ErrorMessage);
                }
                else
                {
                    var hasTutoralStage = response.Data.HasField("tutorialstage");
                    if (hasTutoralStage)
                    {
                        var newStage = response.Data["tutorialstage"];
                        if (newStage != null)
                        {
                            var tutorialStage = (int)newStage.ValueAsFloat();
                            HttpClient.singleton.Session.TutorialStage = tutorialStage;
                        }
                    }
                }
            };

            HttpClient.singleton.SendCommand(httpCommand);
        }

        private static void OnHttpFail(string alertTxt)
        {
            // Shows the error text with a single positive button labelled "OK" and a null
            // callback.
            var window = DALRITRO.View.UIView.Create<Target.App.Game.Views.AlertWindow>();
            window.SetButtonText(Target.App.Game.Views.AlertWindow.AlertButton.Positive, "OK");
            window.ShowAlert(alertTxt, null);
        }
    }
}
