/*
 * Runs the second result stage: a hero booth is rendered into a raw image, one row per player goes
 * into the win or lose panel, and the trophy points change and a coin reward are shown. UpdateUI
 * fills the data and sets m_hadResult. Once the stage2 object is active, OnUpdate plays the trophy
 * text animation a single time. Half a second after that animation ends, FallEnd counts the
 * session points to their new total, plays the coin animation and reveals the back button, which
 * quits the battle. OnFinalize frees the booth and the hero display that UpdateUI created.
 */
using System.Collections.Generic;
using System.Text;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.Basic.BundleResource;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DALRITRO.Network;
using DALRITRO.Network.Http;
using UT_Data;
using UT_Modules;
using Assets.Target.App.Game.Battle.Configs;
using Assets.Target.Common.Tools;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace UT_Windows
{
	public partial class OverWindow : Window
	{
		public class OverStage2
		{
			private OverModule m_module;
			private OverWindow m_window;

			private GameObject m_go_btn_back;
			private RawImage m_img_role;
			private Text m_txt_addTrophy;
			private Animator m_animator_addTrophy;
			private Animator m_animator_layer_coin;
			private GameObject m_go_hand;
			
			private GameObject m_roleBooth;
			private RoleDisplay m_roleDisplay;
			/// <summary>
			/// m_hadResult and m_showAddTrophy together make the trophy animation fire once per
			/// result; both are cleared on show and on finalize.
			/// </summary>
			private bool m_hadResult;
			private bool m_showAddTrophy;
			private OverModule.RoleData m_myRoleData;
			
			/// <summary>
			/// These are the background tints for the local player's own row when it is on the
			/// winning or on the losing team; every other row stays black.
			/// </summary>
			private Color c_winColor = new Color(143.0f/255.0f,0, 74/255.0f);
			private Color c_loseColor = new Color(10.0f/255.0f,41/255.0f,143.0f/255.0f);
			public OverStage2(OverModule module, OverWindow window)
			{
				m_module = module;
				m_window = window;
				string str1 = "stage2/btn_back";
				m_window.AttachButton(str1, OnClick_btn_back);
				m_go_btn_back = m_window.GetGameObject(str1);
				m_img_role = m_window.GetComponent<RawImage>("rimg_role");
				m_txt_addTrophy = m_window.GetComponent<Text>("txt_addTrophy");
				m_animator_addTrophy = m_window.GetComponent<Animator>("txt_addTrophy");
				m_animator_layer_coin = m_window.GetComponent<Animator>("layer_coin");
				m_go_hand = m_window.GetGameObject("stage2/btn_back/hand");
			}

			public void OnFinalize()
			{
				#region 缓存资源，防止内存暴涨
				// UpdateUI builds the booth and the display for each result, and this region frees
				// them.
				if (m_roleBooth != null)
				{
					Object.Destroy(m_roleBooth);
					m_roleBooth = null;
				}

				if (m_roleDisplay != null)
				{
					m_roleDisplay.Relese();
					m_roleDisplay = null;
				}
				#endregion
				m_hadResult = false;
				m_showAddTrophy = false;
				m_myRoleData = null;
			}

			public void OnShow()
			{
				//收场展示的画布在舞台二
				#region UI初始化
				Transform layer_win = m_window.GetGameObject("stage2/layer_win/item").transform;
				Transform layer_lose = m_window.GetGameObject("stage2/layer_lose/item").transform;
				for (int i = 0; i < layer_win.childCount; i++)
				{
					layer_win.GetChild(i).gameObject.SetActive(false);
				}

				for (int i = 0; i < layer_lose.childCount; i++)
				{
					layer_lose.GetChild(i).gameObject.SetActive(false);
				}

				m_window.SetText("stage2/layer_trophy/Text", string.Empty);
				m_animator_addTrophy.Play("idle");
				m_go_btn_back.SetActive(false);
				m_txt_addTrophy.gameObject.SetActive(false);
				m_animator_layer_coin.gameObject.SetActive(false);
				m_hadResult = false;
				m_showAddTrophy = false;
				m_myRoleData = null;
				#endregion
				// UIAnimation never runs in SimpleMode, so the trophy and coin layers are hidden
				// and the back button is shown at once.
				if (DebugToggles.SimpleMode)
				{
					m_window.transform.Find("stage2/layer_trophy").gameObject.SetActive(false);
					m_window.transform.Find("stage2/txt_addTrophy").gameObject.SetActive(false);
					m_window.transform.Find("stage2/layer_coin").gameObject.SetActive(false);
					m_go_btn_back.SetActive(true);
				}

				// The static flag set by stage one is consumed here, so the hand hint appears only
				// on the show that follows a tutorial result.
				m_go_hand.SetActive(IsTutorial);
				if (IsTutorial)
				{
					IsTutorial = false;
				}
			}

			public void OnUpdate(float deltaTime)
			{
				if (!DebugToggles.SimpleMode)
				{
					UIAnimation();
				}
			}

			private void OnClick_btn_back(Button button, params object[] args)
			{
				m_module.QuitBattle();
			}
			
			/// <summary>
			/// Builds the hero model by the name its config gives for the profession id, placed at
			/// the origin with no rotation and unit scale.
			/// </summary>
			private void SelectRole(int profession)
			{
				m_roleDisplay = new RoleDisplay();
				m_roleDisplay.Init(null, HeroConfigManager.Instance.GetHeroNameById(profession));
				m_roleDisplay.Root.transform.position = Vector3.zero;
				m_roleDisplay.Root.transform.localRotation = Quaternion.Euler(Vector3.zero);
				m_roleDisplay.Root.transform.localScale = Vector3.one;
			}

			//1.获得Role相机用于显示Role
			private void LoadRoleCamera()
			{
				// If the booth prefab does not load, no booth is built and the role image gets no
				// camera.
				var agent = Agent.Create<Agent>(ManifestType.hero, "herocommon/prefab/herobooth", "Role展台", Agent.scenes.gameObject);

				if (agent == null)
				{
					return;
				}
				
				m_roleBooth = Object.Instantiate(agent.gameObject);
				agent.Destroy();
				var roleCamera = m_roleBooth.transform.Find("Camera").GetComponent<Camera>();
				// The mask holds only the "role" layer's bit; for layer 9 that is 1 << 9 = 512.
				roleCamera.cullingMask = 1 << LayerMask.NameToLayer("role");
				roleCamera.targetTexture = m_img_role.texture as RenderTexture;
				
				// If a scene object with this name exists and has a Light, that light is switched
				// off while the booth is shown.
				var light = GameObject.Find("灯光")?.GetComponent<Light>();
				if (light != null)
				{
					light.enabled = false;
				}
			}

			/// <summary>
			/// Each row's paths are built as prefix + index + child; for example
			/// "stage2/layer_win/item/item" + 0 + "/img_bg" gives
			/// "stage2/layer_win/item/item0/img_bg". Only the local player's row receives the team
			/// tint and a yellow head background.
			/// </summary>
			private void SetItem(bool isWinner, string itemPath, int i, OverModule.RoleData data)
			{
				StringBuilder sb = new StringBuilder();
				bool isSelf = data.Id == BattleRoomAgent.singleton.PlayerSelf.getId();
				sb.Append(itemPath).Append(i);
				m_window.GetGameObject(sb.ToString()).SetActive(true);
					
				sb.Clear();
				sb.Append(itemPath).Append(i).Append("/img_bg");
				Color imgColor = Color.black;
				if (isSelf)
				{
					imgColor = !isWinner ? c_loseColor : c_winColor;
				}
				m_window.GetComponent<Image>(sb.ToString()).color =imgColor;
					
				sb.Clear();
				sb.Append(itemPath).Append(i).Append("/img_head_bg");
				m_window.GetComponent<Image>(sb.ToString()).color = isSelf ? new Color(248f/255f,239/255f,136/255f) : Color.black;
					
				sb.Clear();
				sb.Append(itemPath).Append(i).Append("/img_head");
				m_window.SetImage(sb.ToString(), BUNDLE_NAME, $"stage2_head_{data.Profession}");

				sb.Clear();
				sb.Append(itemPath).Append(i).Append("/img_weapon");
				// The weapon icon name comes from the profession's config entry, not from the row
				// data.
				DProfession dProfession = DALRITRO.Basic.Config.Data.Find<DProfession>( data.Profession);
				m_window.SetImage(sb.ToString(),  BUNDLE_NAME, $"stage2_weapon_{dProfession.weapon}");

				sb.Clear();
				sb.Append(itemPath).Append(i).Append("/txt_nickname");
				m_window.SetText(sb.ToString(), data.DisplayName);

				sb.Clear();
				sb.Append(itemPath).Append(i).Append("/txt_score");
				// Rows read as, for example, "120P", "x3" and "x1".
				m_window.SetText(sb.ToString(), $"{data.Score}P");

				sb.Clear();
				sb.Append(itemPath).Append(i).Append("/txt_attackKill");
				m_window.SetText(sb.ToString(), $"x{data.AttKillCount}");

				sb.Clear();
				sb.Append(itemPath).Append(i).Append("/txt_skillKill");
				m_window.SetText(sb.ToString(), $"x{data.SkillKillCount}");
			}

			private void UIAnimation()
			{
				// This fires once, after stage two is visible (through the stage one timer or the
				// mask), a result exists, and the animation has not yet run.
				if (m_window.GetGameObject("stage2").activeSelf && m_hadResult && !m_showAddTrophy)
				{
					m_showAddTrophy = true;
					m_txt_addTrophy.gameObject.SetActive(true);
					// Only the alpha is reset to 1, keeping the RGB, so the text starts fully
					// opaque.
					m_txt_addTrophy.color = new Color(
						m_txt_addTrophy.color.r, 
						m_txt_addTrophy.color.g,
						m_txt_addTrophy.color.b,
						1);
					m_animator_addTrophy.Play("run");
					// With a duration of 1.2, the animator returns to idle at 1.2 s and FallEnd
					// runs at 1.7 s.
					float duration = DUIAnimation.GetDuration("txt_addTrophy", "run");
					float pro = 0.0f;
					DOTween.To(() => pro, (x) => pro = x, duration, duration).OnComplete(() =>
					{
						m_animator_addTrophy.Play("idle");
					}).BindTweenerLifeCycleTo(m_window);

					float delay = duration + 0.5f;
					pro = 0.0f;
					DOTween.To(() => pro, (x) => pro = x, delay, delay).OnComplete(() =>
					{
						//飘分动画结束后显示出返回按钮
						FallEnd();
					}).BindTweenerLifeCycleTo(m_window);
				}
			}

			/// <summary>
			/// Tweens from the current session points to that total plus this player's change over
			/// 0.5 s, writing the truncated value back into the session each frame. With 1000 and
			/// +25 the text counts from 1000 to 1025, and the session then holds 1025. Completion
			/// writes the final value and shows the back button.
			/// </summary>
			private void FallEnd()
			{
				float start = HttpClient.singleton.Session.Points;
				float end = HttpClient.singleton.Session.Points + m_myRoleData.Points;
				float pro = start;
				DOTween.To(() => pro, (x) => pro = x, end,  0.5f)
					.OnUpdate(() =>
					{
						HttpClient.singleton.Session.Points = (long) pro;
						m_window.SetText("stage2/layer_trophy/Text", HttpClient.singleton.Session.Points.ToString());
						m_window.SetImage("stage2/layer_trophy/trophy", "rankwindow/res.assetbundle", HttpClient.singleton.Session.title.item); 
					}).OnComplete(() =>
					{
						HttpClient.singleton.Session.Points = (long) pro;
						m_window.SetText("stage2/layer_trophy/Text", HttpClient.singleton.Session.Points.ToString());
						m_window.SetImage("stage2/layer_trophy/trophy", "rankwindow/res.assetbundle", HttpClient.singleton.Session.title.item);
						m_go_btn_back.SetActive(true);
					})
					.BindTweenerLifeCycleTo(m_window);

				// 飘金币
				DRoom dRoom = DRoom.GetRoom(BattleRoomAgent.singleton.Config.Mapid);
				string log = $"+{(m_module.IsWinner ? dRoom.winScore : dRoom.loseScore)}";
				
				m_window.SetText("layer_coin/txt_coin", log);
				m_animator_layer_coin.gameObject.SetActive(true);
				m_animator_layer_coin.Play("Get_coin");
			}

			public void UpdateUI(OverModule.RoleData myData, List<OverModule.RoleData> myDataList,
				List<OverModule.RoleData> otherDataList)
			{
				// A profession of 0 skips the hero booth entirely.
				if (BattleRoomAgent.singleton.Session.Profession != 0)
				{
					SelectRole(BattleRoomAgent.singleton.Session.Profession);
					LoadRoleCamera();
				}
				
				m_myRoleData = myData;
				// The sign is written explicitly, so +25 and -25 both show with a sign.
				if (m_myRoleData.Points >= 0)
				{
					m_txt_addTrophy.text = $"+{m_myRoleData.Points}";
				}else if (m_myRoleData.Points < 0)
				{
					m_txt_addTrophy.text = $"-{Mathf.Abs(m_myRoleData.Points)}";
				}

				// This shows the total before the change; FallEnd animates it later.
				m_window.SetText("stage2/layer_trophy/Text", HttpClient.singleton.Session.Points.ToString());
				m_window.SetImage("stage2/layer_trophy/trophy", "rankwindow/res.assetbundle", HttpClient.singleton.Session.title.item); 
				
				string itemWinPath = "stage2/layer_win/item/item";
				string itemLosePath = "stage2/layer_lose/item/item";
				// My team fills the win panel if the module says we won, and the lose panel
				// otherwise; the other team takes the opposite panel. Each panel indexes its rows
				// from 0.
				for (int i = 0; i < myDataList.Count; i++)
				{
					SetItem(m_module.IsWinner, m_module.IsWinner ? itemWinPath : itemLosePath, i,myDataList[i]); 
				}

				for (int i = 0; i < otherDataList.Count; i++)
				{
					SetItem(!m_module.IsWinner, m_module.IsWinner ? itemLosePath : itemWinPath, i,otherDataList[i]); 
				}

				// Set last, so UIAnimation starts only after every row is filled.
				m_hadResult = true;
			}
		}
	}
}
