/*
 * Shows one configured visual effect. It clones the effect asset from its bundle, gathers its
 * particle systems and Animation components, and keeps it hidden until Play. Play starts a
 * FiniteTime timer with the configured duration, places the effect at its bind target plus
 * offsets, and starts every gathered component. On each tick a Bone-bound effect follows its
 * target, and once the timer ends the effect stops itself. Stop hides the effect and sets IsStop,
 * which EffectPlayer uses to release and drop it.
 */
using Assets.Plugins.MobaEditor.Scripts.Config;
using Assets.Target.App.Game.Battle.Configs;
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using System.Collections.Generic;
using UnityEngine;
using CyneTra;

namespace selritor.sync.controllers.game.actors
{
    public class EffectDisplay : BaseDisplay
    {
        private EffectConfig mConfig;
        private Transform mDisplayParent;
        private Transform mBindParent;
        private Transform mBindTarget;
        private role.LogicRole mOwner;
        private List<ParticleSystem> mParticleSystemArray;
        private List<Animation> mAnimationArray;
        private FiniteTime mDuration;
        private bool mIsStop;
        public bool IsStop
        {
            get { return mIsStop; }
        }
        public EffectConfig Config
        {
            get { return mConfig; }
        }
        public void Init(Transform bindParent, role.LogicRole owner, EffectConfig config)
        {
            mBindParent = bindParent;
            mOwner = owner;
            mConfig = config;
            // The lists and the timer are created before Initialize, because OnPostInitialize
            // fills the lists and Play uses the timer.
            mParticleSystemArray = new List<ParticleSystem>();
            mAnimationArray = new List<Animation>();
            mDuration = new FiniteTime();
            Initialize();
        }
        protected override bool OnInitialize()
        {
            base.OnInitialize();
            mDisplayParent = Agent.effects.transform;
            var agent = Agent.Create<Agent>(ManifestType.hero, mConfig.AssetBundleName, string.Format("effect_asset_{0}", mConfig.Name), mDisplayParent.gameObject, true);
            if (agent == null)
            {
                DALRITRO.Basic.Logging.SCLogger.LogError("{0} 资源不存在", mConfig.AssetBundleName);
                // Returning false leads to the cube fallback. OnPostInitialize still runs and
                // hides the cube, and Play does nothing because IsInitialized is false.
                return false;
            }
            if (Root != null)
            {
                Object.Destroy(Root);
            }
            Root = Object.Instantiate(agent.gameObject);
            agent.Destroy();
            return true;
        }
        protected override void OnPostInitialize()
        {
            base.OnPostInitialize();
            var ownerName = "ownerless";
            if (mOwner != null)
            {
                ownerName = mOwner.Session.DisplayName;
            }
            Root.name = string.Format("Effect_{0}_{1}_{2}", ownerName, Root.GetInstanceID(), mConfig.Name);
            Root.transform.SetParent(mDisplayParent, false);
            Root.GetComponentsInChildren<ParticleSystem>(mParticleSystemArray);
            Root.GetComponentsInChildren<Animation>(mAnimationArray);

            // Without a BindTarget name, the effect binds to the parent itself. A given name is
            // searched case-insensitively beneath the parent; if it is not found, there is no bind
            // target and Play skips the placement.
            mBindTarget = mBindParent;
            if (!string.IsNullOrEmpty(mConfig.BindTarget))
            {
                mBindTarget = EffectHelper.FindChildByName(mBindParent, mConfig.BindTarget);
            }
            // The effect stays hidden until Play activates it.
            Root.SetActive(false);
        }
        protected override void OnRelese()
        {
            base.OnRelese();
            mConfig = null;
            if (mParticleSystemArray != null)
            {
                mParticleSystemArray.Clear();
                mParticleSystemArray = null;
            }
            if (mAnimationArray != null)
            {
                mAnimationArray.Clear();
                mAnimationArray = null;
            }
        }
        public void Play()
        {
            if (!IsInitialized)
            {
                return;
            }
            // A second Play while the timer is running is ignored, so a running effect is not
            // restarted.
            if (mDuration.isRunning)
            {
                return;
            }
            mIsStop = false;
            mDuration.Start(mConfig.Duration, 0, false);
            if (mBindTarget != null)
            {
                // Position goes through the dirty mask and reaches the transform at the next
                // TickRenderFrame flush, while rotation is written at once. Offsets are added to
                // the Euler angles component by component; for example, a target of (0,90,0) plus
                // an offset of (0,30,0) gives (0,120,0).
                Position = mBindTarget.position + mConfig.PositionOffset;
                Root.transform.eulerAngles = mBindTarget.eulerAngles + mConfig.RotateOffset;
            }
            Root.SetActive(true);
            foreach (var particle in mParticleSystemArray)
            {
                particle.Play();
            }
            foreach (var anim in mAnimationArray)
            {
                anim.Play();
            }
        }

        public void Stop()
        {
            if (!IsInitialized)
            {
                return;
            }
            foreach (var particle in mParticleSystemArray)
            {
                particle.Stop();
            }
            foreach (var anim in mAnimationArray)
            {
                anim.Stop();
            }
            Root.SetActive(false);
            // Setting the flag marks the effect for removal during EffectPlayer's next tick.
            mDuration.Stop();
            mIsStop = true;
        }
        #region 继承
        protected override void OnTickRenderFrame(float deltaTime)
        {
            base.OnTickRenderFrame(deltaTime);
            if (!IsInitialized)
            {
                return;
            }
            if (IsStop)
            {
                return;
            }
            // Only Bone binding tracks the target each frame; other bind types keep the placement
            // that Play made.
            if (mDuration.isRunning && !mDuration.isEnd)
            {
                switch (mConfig.BindType)
                {
                    case EffectBindType.Bone:
                        if (mBindTarget != null)
                        {
                            Position = mBindTarget.position + mConfig.PositionOffset;
                            Root.transform.eulerAngles = mBindTarget.eulerAngles + mConfig.RotateOffset;
                        }
                        break;
                }
            }
            // Once the timer reports its end, the effect stops itself and becomes eligible for
            // removal by EffectPlayer.
            if (mDuration.isRunning && mDuration.isEnd)
            {
                Stop();
            }
        }
        #endregion
    }
}
