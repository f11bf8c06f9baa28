/*
 * Drives the first result stage: an orthographic map camera renders into the stage's raw image,
 * and a win or lose banner appears with two score bars. A small state machine links the entry
 * calls to OnUpdate. UpdateBattleUI sets hadResult, and the next update starts a 20-second timer
 * (none in SimpleMode) that switches to stage two, which the mask button can cut short.
 * UpdateTutorialUI sets tutorial, and the update then shows the back button after one second;
 * pressing it starts the tutorial battle. The map camera is created lazily, reused across shows
 * and destroyed only on finalize.
 */
using System;
using DALRITRO.Basic.BundleResource;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Trackers;
using selritor.sync.controllers.game.actors.role;
using Assets.Target.Common.Tools;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace UT_Windows
{
	public partial class OverWindow : Window
	{
		public class OverStage1
		{
			/// <summary>
			/// hadResult and tutorial are one-shot triggers: OnUpdate consumes each in a single
			/// frame, moving it on to stage2 or wait.
			/// </summary>
			private enum State
			{
				None,

				hadResult, //已获取到结果
				stage2, //显示到界面二
				tutorial,
				wait
			}

			private UT_Modules.OverModule m_module;
			private OverWindow m_window;
			private RawImage m_ImageMapContent;
			private GameObject m_cameraGo;
			private GameObject m_go_hand;
			private State m_state;

			public OverStage1(UT_Modules.OverModule module, OverWindow window)
			{
				m_module = module;
				m_window = window;
				m_ImageMapContent = m_window.GetComponent<RawImage>("stage1/rowimg_paint");
				m_window.AttachButton("stage1/btn_mask", OnClick_btn_mask);
				m_window.AttachButton("stage1/btn_back", OnClick_btn_back);
				m_go_hand = m_window.GetGameObject("stage1/btn_back/hand");
				
				m_state = State.None;
			}

			public void OnFinalize()
			{
				// Because only finalize destroys the camera, the next show after it builds a new
				// one.
				if (null != m_cameraGo)
				{
					Object.Destroy(m_cameraGo);
					m_cameraGo = null;
				}

				m_state = State.None;
			}

			public void OnShow()
			{
				//收场展示的画布在舞台二
				m_window.GetGameObject("stage1").SetActive(true);
				m_window.GetGameObject("stage2").SetActive(false);
				m_window.GetGameObject("stage1/img_win").SetActive(false);
				m_window.GetGameObject("stage1/img_lose").SetActive(false);
				m_window.GetGameObject("stage1/btn_back").SetActive(false);
				// The score texts and bars stay hidden until UpdateUI fills them.
				SetLeftAndRightViewVisible(false);

				var camera = EnsureGetMapCamera();
				// If the raw image's texture is not a RenderTexture, the cast gives null and the
				// camera renders to the screen instead.
				camera.targetTexture = m_ImageMapContent.texture as RenderTexture;

				// The reset stops a result left from an earlier show from starting the stage
				// switch again.
				m_state = State.None;

				if (DebugToggles.SimpleMode)
				{
					m_window.GetGameObject("stage1").SetActive(false);
				}
				m_go_hand.SetActive(false);
			}

			public void OnUpdate(float deltaTime)
			{
				switch (m_state)
				{
					case State.hadResult:
					{
						// The state changes first, so this case runs only once for each result,
						// and the mask button is honoured while the timer runs.
						m_state = State.stage2;
						if (DebugToggles.SimpleMode)
						{
							SwitchStage();
						}
						else
						{
							// The tween is used only as a timer: it moves a local from 0 to 20
							// over 20 seconds, and its completion switches stages even if the mask
							// already did.
							float pro = 0.0f;
							DOTween.To(() => pro, (x) => pro = x, 20f, 20).OnComplete(() =>
							{
								SwitchStage();
							}).BindTweenerLifeCycleTo(m_window);
						}
						break;
					}
					case State.tutorial:
					{
						m_state = State.wait;
						float pro = 0.0f;
						// This one-second timer reveals the back button. The state is already
						// wait, so the button works as soon as it is visible.
						DOTween.To(() => pro, (x) => pro = x, 1, 1).OnComplete(() =>
						{
							m_window.GetGameObject("stage1/btn_back").SetActive(true);
						}).BindTweenerLifeCycleTo(m_window);
						break;
					}
				}
			}
			
			private void SetLeftAndRightViewVisible(bool visible)
			{
				m_window.GetGameObject("stage1/txt_left").SetActive(visible);
				m_window.GetGameObject("stage1/txt_right").SetActive(visible);
				m_window.GetGameObject("stage1/line_left").SetActive(visible);
				m_window.GetGameObject("stage1/line_right").SetActive(visible);
			}
			
			//1.获得地图相机用于显示结果地图
			private Camera EnsureGetMapCamera()
			{
				if (null != m_cameraGo)
				{
					return m_cameraGo.GetComponent<Camera>();
				}

				// The prefab is loaded through an Agent, its GameObject is cloned and the agent is
				// destroyed, so only the clone stays in the scene.
				var agent = Agent.Create<Agent>(ManifestType.scene, "scenecommon/prefab/battleresultcamera", "正交相机战斗结果", Agent.scenes.gameObject);
				m_cameraGo = Object.Instantiate(agent.gameObject);
				agent.Destroy();

				float y = 0;
				// For faction 1 the yaw becomes 180, giving Euler(90, 180, 90) instead of (90, 0,
				// 90), so that side sees the map turned half a circle.
				if (LogicRole.Self.Session.Faction == 1)
				{
					y += 180;
				}
				// Passing false to SetParent keeps the clone's own transform values, and the lines
				// after it then set the world pose explicitly.
				m_cameraGo.transform.SetParent(Agent.scenes.transform, false);
				m_cameraGo.transform.position = new Vector3(24.4f, 30, 42f);
				m_cameraGo.transform.rotation = Quaternion.Euler(new Vector3(90, y, 90)); 
				return m_cameraGo.GetComponent<Camera>();
			}

			private void SwitchStage()
			{
				m_window.GetGameObject("stage1").SetActive(false);
				m_window.GetGameObject("stage2").SetActive(true);
			}

			private void OnClick_btn_mask(Button button, params object[] args)
			{
				// Skipping ahead only works in the stage2 state, that is, while the timer runs or
				// after it ends. The click also sends a tracking event.
				if (m_state == State.stage2)
				{
					GMTracker.Create(GMTracker.CategoryType.Battle).AppendSegment(GMTracker.SEGMENT_BATTLE_PVP_INPUT_CLICK).AppendSegment("resultMask").Send();
					SwitchStage();
				}
			}

			private void OnClick_btn_back(Button button, params object[] args)
			{
				if (m_state == State.wait)
				{
					GMTracker.Create(GMTracker.CategoryType.Battle).AppendSegment(GMTracker.SEGMENT_BATTLE_PVP_INPUT_CLICK).AppendSegment("resultBack").Send();
					m_module.TutorialBattle();
				}
			}
			
			/// <summary>
			/// The win test is a strict greater-than, so a tie shows the lose banner. Scores are
			/// percentages: 62.5 fills the bar to 0.625 and reads "62.50%".
			/// </summary>
			private void UpdateUI(float mySideScore, float otherSideScore, Color mySideColor, Color otherSideColor)
			{
				bool win = mySideScore > otherSideScore;
				m_window.GetGameObject("stage1/img_win").SetActive(win);
				m_window.GetGameObject("stage1/img_lose").SetActive(!win);
				m_window.SetImageFillAmount("stage1/line_left", mySideColor,mySideScore / 100.0f);
				m_window.SetImageFillAmount("stage1/line_right", otherSideColor,otherSideScore / 100.0f);
				string str1 = "{0}%";
				m_window.SetText("stage1/txt_left", string.Format(str1, mySideScore.ToString("0.00")));
				m_window.SetText("stage1/txt_right", string.Format(str1, otherSideScore.ToString("0.00")));
				SetLeftAndRightViewVisible(true);
			}
			
			public void UpdateBattleUI(float mySideScore, float otherSideScore, Color mySideColor, Color otherSideColor)
			{
				UpdateUI(mySideScore, otherSideScore, mySideColor, otherSideColor);
				// The state is set after the UI is filled, so the next OnUpdate starts the timer
				// for stage two.
				m_state = State.hadResult;
			}
			
			public void UpdateTutorialUI(float mySideScore, float otherSideScore, Color mySideColor, Color otherSideColor)
			{
				m_go_hand.SetActive(true);
				// Stage two's OnShow reads this static flag to show its hand hint and then clears
				// it.
				IsTutorial = true;
				UpdateUI(mySideScore, otherSideScore, mySideColor, otherSideColor);
				m_state = State.tutorial;
			}
		}
	}
}
