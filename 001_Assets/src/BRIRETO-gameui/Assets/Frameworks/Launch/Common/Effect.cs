/*
 * Wraps a loaded effect prefab as an Agent whose timing and color come from an EffectBind looked
 * up under "body". Create reuses an agent found by name, or loads a new one from the effect
 * manifest. Play shows the agent and starts the binding toward the target. OnUpdate refreshes the
 * binding and calls Stop once it reports its end, and Stop destroys the agent.
 */
using DALRITRO.UnityExtention;
using DALRITRO.Basic.Config;
using CyneTra;
using UnityEngine;
using DALRITRO.Basic.Logging;

namespace DALRITRO.Basic.BundleResource
{
	public class Effect : Agent
	{
		protected 	Transform m_target;

		protected 	EffectBind m_effectBind;

		/// <summary>
		/// 延时
		/// </summary>
		public float delay						
		{
			get
			{
				// Without a binding, the effect reports zero delay and zero duration.
				if (m_effectBind == null)
				{
					return 0;
				}
				return m_effectBind.delay;
			}
		}

		/// <summary>
		/// 持续时间
		/// </summary>
		public float duration						
		{
			get
			{ 
				if (m_effectBind == null)
				{
					return 0;
				}
				return m_effectBind.duration; 
			}
		}

		/// <summary>
		/// 创建特效
		/// </summary>
		/// <param name="bundlePath">资源路径</param>
		/// <param name="target">绑定目标</param>
		/// <param name="unique">是否唯一</param>
		public static Effect Create(string bundlePath, Transform target, bool unique)
		{
			string name;
			if (unique) {
				// The name depends only on the bundle path, so repeated unique calls return the
				// same agent.
				name	= string.Format ("{0}_{1}", TypedIDGenerator<Effect>.Name, bundlePath);
			} else {
				// A name built from NextID rarely matches an existing agent, so this path normally
				// loads a new one.
				name	= string.Format ("{0}_{1}", TypedIDGenerator<Effect>.Name, TypedIDGenerator<Effect>.NextID);
			}

			Effect effect	= Effect.FindAgent (name) as Effect;
			if (effect == null) {
				effect	= new Effect();
				effect.LoadAgent (ManifestType.effect, bundlePath, name, Agent.effects.gameObject, true, 5, 10.0f);
			}

			// The target is replaced even when an existing agent is reused.
			effect.m_target	= target;
			return effect;
		}		

		#region 生命周期

		/// <summary>
		/// 生命周期-创建
		/// </summary>
		protected override void OnCreate ()
		{
			base.OnCreate ();
			m_effectBind = GetComponent<EffectBind> ("body");

			//设置遮罩层
			SetLayer ("effect");

			//隐藏
			Hide();
		}

		/// <summary>
		/// 生命周期-更新
		/// </summary>
		protected override void OnUpdate (float deltaTime)
		{
			if (gameObject != null && m_effectBind != null)
			{
				// Once the binding reports its end, Stop destroys the agent.
				if (m_effectBind.isEnd)
				{
					Stop();
				}
				else
				{
					m_effectBind.Refesh();
				}
			}
		}
		#endregion
	
		public static Effect Find(int id)
		{
			// Matches only names built from an ID, not the bundle-path names used for unique
			// effects.
			string name = string.Format("{0}_{1}", TypedIDGenerator<Effect>.Name, id);
			return Effect.FindAgent(name) as Effect;
		}

		protected override void OnSetColor (Color color)
		{
			if (m_effectBind != null)
			{
				m_effectBind.SetColor (color);
			}
			base.OnSetColor (color);
		}

		/// <summary>
		/// 播放
		/// </summary>
		public void Play()
		{
			if (gameObject != null) {
				if (m_effectBind != null) {
					Show();
					m_effectBind.Play (m_target);
				}
				else {
					SCLogger.LogError ("【{0}】不存在特效绑定脚本", name);
				}
			}
		}
		/// <summary>
		/// 停止
		/// </summary>
		public void Stop()
		{
			if (gameObject != null) {
				if (m_effectBind != null) {
					// Destroy follows the binding's Stop, so a stopped effect cannot be replayed.
					m_effectBind.Stop ();
					Destroy ();
				}
				else {
					SCLogger.LogError ("【{0}】不存在特效绑定脚本", name);
				}
			}
		}
	}
}
