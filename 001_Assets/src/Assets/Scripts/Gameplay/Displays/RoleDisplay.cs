/*
 * Builds and drives the visual for a role. It loads the hero's model from an asset bundle and
 * hooks up its Animator, an AudioPlayer and an EffectPlayer. It also translates BaseDisplay's
 * dirty properties into transform and animator updates. Init records the owner and hero name and
 * then runs the base Initialize sequence: OnInitialize clones the model, and OnPostInitialize
 * names, parents, layers and colours it. Audio and effect lookups try the hero's own config first
 * and the shared common config second. Each render tick forwards the frame to both players before
 * the base flush applies position, facing and animator parameters.
 */
using Assets.Plugins.MobaEditor.Scripts.Config;
using Assets.Target.App.Game.Battle.Configs;
using Assets.Target.App.Game.Modules;
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Logging;
using System.Collections.Generic;
using UnityEngine;

namespace selritor.sync.controllers.game.actors.role
{
    public class RoleDisplay : BaseDisplay
    {
        /// <summary>
        /// Shared by all instances and built once, on the first Init. Each RoleAnimState maps to
        /// Animator.StringToHash of its lower-cased name, so Animator states must be named in lower
        /// case to be found.
        /// </summary>
        private static Dictionary<RoleAnimState, int> AnimStateHashDict;
        private RenderRole m_Owner;
        private string m_HeroName;
        private HeroConfig m_HeroConfig;
        private Transform m_parent;
        private Animator m_Animator;
        private AudioPlayer m_AudioPlayer;
        private EffectPlayer m_EffectPlayer;
        private RoleAnimState m_AnimState;
        public void Init(RenderRole owner, string heroName)
        {
            if (AnimStateHashDict == null)
            {
                AnimStateHashDict = new Dictionary<RoleAnimState, int>();
                foreach (RoleAnimState state in System.Enum.GetValues(typeof(RoleAnimState)))
                {
                    var name = state.ToString();
                    name = name.ToLower();
                    var hash = Animator.StringToHash(name);
                    AnimStateHashDict[state] = hash;
                }
            }
            // Owner and hero name must be set before Initialize, because OnInitialize and
            // OnPostInitialize read them.
            m_Owner = owner;
            m_HeroName = heroName;
            Initialize();
        }
        protected override bool OnInitialize()
        {
            base.OnInitialize();
            m_parent = Agent.roles.transform;
            // The generated id names the asset only when there is no owner; with an owner, the
            // session ID is used instead.
            var ownerid = DALRITRO.Basic.Config.TypedIDGenerator<RoleDisplay>.NextID;
            if (m_Owner != null)
            {
                ownerid = (int)m_Owner.LogicBinding.Session.ID;
            }
            m_HeroConfig = HeroConfigManager.Instance.GetConfigByName(m_HeroName);
            if (m_HeroConfig == null)
            {
                // Returning false makes the base Initialize substitute a cube, and
                // OnPostInitialize still runs on that cube.
                return false;
            }
            var bone_bundleName = string.Empty;
            var skin_bundleName = string.Empty;
            var weapon_bundleName = string.Empty;
            // Only the "Default" model entry is consulted. Without it the bundle names stay empty.
            if (m_HeroConfig.ModelDict.TryGetValue("Default", out var modelConfig))
            {
                bone_bundleName = modelConfig.BoneAssetBundleName;
                skin_bundleName = modelConfig.SkinAssetBundleName;
                weapon_bundleName = modelConfig.WeaponAssetBundleName;
            }
            var agent = Agent.Create<Agent>(ManifestType.hero, skin_bundleName, string.Format("model_asset_{0}", ownerid), m_parent.gameObject, true);
            if (agent == null)
            {
                return false;
            }
            if (Root != null)
            {
                Object.Destroy(Root);
            }
            // Root is a clone of the loaded agent's object, so the agent can be destroyed right
            // afterwards without affecting the display.
            Root = Object.Instantiate(agent.gameObject);
            agent.Destroy();
            return true;
        }
        protected override void OnPostInitialize()
        {
            base.OnPostInitialize();
            var ownerName = "Actor";
            if (m_Owner != null)
            {
                ownerName = m_Owner.LogicBinding.Session.DisplayName;
            }
            // The instance ID keeps the names unique when several roles share an owner name.
            Root.name = string.Format("Role_{0}_{1}", ownerName, Root.GetInstanceID());
            // Passing false keeps the clone's local position, rotation and scale relative to the
            // new parent instead of preserving its world placement.
            Root.transform.SetParent(m_parent, false);
            AssignLayer("role");
            // Find with a plain name looks only at Root's direct children. When "body" is not
            // there, an error is logged and Root itself is used.
            var target = Root.transform.Find("body");
            if (target == null)
            {
                SCLogger.LogError("body Transform of the role {0} could not be found", ownerName);
                target = Root.transform;
            }
            // The Animator and the audio source are taken from the body object, while effects are
            // bound under Root.
            m_Animator = target.GetComponent<Animator>();
            m_AudioPlayer = new AudioPlayer(ManifestType.hero, target.gameObject, m_Owner);
            m_EffectPlayer = new EffectPlayer();
            m_EffectPlayer.Init(Root.transform, m_Owner?.LogicBinding);
            if (m_Owner != null)
            {
                // The schema depends on the owner's faction. If the module is missing, ?. yields
                // null, which the base setter ignores.
                this.DisplayColorSchema = DALRITRO.App.Module.FindModule<PaintManagerModule>()?.GetColorSchema(m_Owner.LogicBinding.Session.Faction);
            }
        }
        protected override void OnRelese()
        {
            // The players are released here, before BaseDisplay.Relese destroys the material
            // instances and Root.
            m_Animator = null;
            if (m_AudioPlayer != null)
            {
                m_AudioPlayer.Release();
                m_AudioPlayer = null;
            }
            if (m_EffectPlayer != null)
            {
                m_EffectPlayer.Release();
                m_EffectPlayer = null;
            }
            base.OnRelese();
        }
        #region arpg
        /// <summary>
        /// Shows or hides every collected renderer. OnChangeAnimState uses it for Born and Death
        /// when the Animator has no matching state.
        /// </summary>
        public void EnabledRenderer(bool enabled)
        {
            if (Renderers != null)
            {
                foreach (var render in Renderers)
                {
                    render.enabled = enabled;
                }
            }
        }
        public RoleAnimState AnimState
        {
            get => m_AnimState;
            set
            {
                // Assigning the current state does nothing, so a running clip is not restarted.
                if (m_AnimState == value)
                {
                    return;
                }
                m_AnimState = value;
                OnChangeAnimState(m_AnimState);
            }
        }
        private void OnChangeAnimState(RoleAnimState state)
        {
            var layer = 0;
            if (AnimStateHashDict != null)
            {
                var hash = AnimStateHashDict[state];
                // The matching state is played on layer 0 when the Animator has it. Only when it
                // doesn't do Born and Death fall back to toggling the renderers. For example,
                // setting Death on an Animator without a "death" state hides the model instead.
                if (m_Animator.HasState(layer, hash))
                {
                    m_Animator.Play(hash);
                    return;
                }
            }
            switch (state)
            {
                case RoleAnimState.Born:
                    EnabledRenderer(true);
                    break;
                case RoleAnimState.Death:
                    EnabledRenderer(false);
                    break;
            }
        }
        public void PlayAudio(string audioName)
        {
            if (string.IsNullOrEmpty(audioName))
            {
                return;
            }
            //tips role自身配置优先
            AudioConfig audioConfig = null;
            // Hero-specific entries win; the common config is consulted only when the hero's
            // dictionary has no entry for the name.
            if (!m_HeroConfig.AudioDict.TryGetValue(audioName, out audioConfig))
            {
                if (!HeroConfigManager.Instance.GetCommonConfig().AudioDict.TryGetValue(audioName, out audioConfig))
                {
                }
            }
            m_AudioPlayer.Play(audioConfig);
        }
        public void StopAudio(string audioName)
        {
            m_AudioPlayer.Stop(audioName);
        }
        public void PlayEffect(List<string> effectList)
        {
            if (effectList == null)
            {
                return;
            }
            foreach (var effectName in effectList)
            {
                if (string.IsNullOrEmpty(effectName))
                {
                    continue;
                }
                EffectConfig effectConfig = null;
                // Uses the same lookup order as PlayAudio. When neither config has the name, the
                // config stays null and EffectPlayer.Play returns without creating anything.
                if (!m_HeroConfig.EffectDict.TryGetValue(effectName, out effectConfig))
                {
                    if (!HeroConfigManager.Instance.GetCommonConfig().EffectDict.TryGetValue(effectName, out effectConfig))
                    {
                    }
                }
                m_EffectPlayer.Play(effectConfig);
            }
        }
        public void StopEffect(string effectName)
        {
            m_EffectPlayer.Stop(effectName);
        }
        #endregion
        protected override void OnTickRenderFrame(float deltaTime)
        {
            base.OnTickRenderFrame(deltaTime);
            // Both players are null after OnRelese, hence the checks.
            if (m_AudioPlayer != null)
            {
                m_AudioPlayer.OnTickRenderFrame(deltaTime);
            }
            if (m_EffectPlayer != null)
            {
                m_EffectPlayer.OnTickRenderFrame(deltaTime);
            }
        }

        private void SetAnimStateParamters_MoveActived()
        {
            m_Animator.SetBool("Moving", MoveActived);
        }
        private void SetAnimStateParamters_Forward()
        {
            // Both directions are flattened onto the XZ plane and normalised, so only the angle
            // between them matters. A zero vector stays zero after Normalize, which gives 0 for
            // both parameters.
            var moveNormalized = new Vector3(MoveForward.x, 0, MoveForward.y);
            var faceNormalized = new Vector3(FaceForward.x, 0, FaceForward.y);
            moveNormalized.Normalize();
            faceNormalized.Normalize();
            // The dot product is the cosine of the angle between moving and facing, and cross.y
            // gives the side. Example: move (0,1) and face (1,0) become (0,0,1) and (1,0,0),
            // giving dot 0 and cross (0,1,0), so ForwardDot is 0 and ForwardCross is 1.
            var dot = Vector3.Dot(moveNormalized, faceNormalized);
            var cross = Vector3.Cross(moveNormalized, faceNormalized);
            m_Animator.SetFloat("ForwardDot", dot);
            m_Animator.SetFloat("ForwardCross", cross.y);
        }

        protected override void OnPropertyChanged(PropertyType flag)
        {
            base.OnPropertyChanged(flag);
            if (flag.HasFlag(PropertyType.Position))
            {
                Root.transform.position = Position;
            }
            if (flag.HasFlag(PropertyType.MoveActived))
            {
                SetAnimStateParamters_MoveActived();
            }
            bool moveDirectionIsDirty = flag.HasFlag(PropertyType.MoveForward);
            bool faceDirectionIsDirty = flag.HasFlag(PropertyType.FaceForward);
            // When only the move direction changed, the model turns toward its movement. Whenever
            // the face direction changed, with or without movement, the face direction wins.
            if (moveDirectionIsDirty && !faceDirectionIsDirty)
            {
                Root.transform.forward = new Vector3(MoveForward.x, 0, MoveForward.y);
            }
            else if (!moveDirectionIsDirty && faceDirectionIsDirty || faceDirectionIsDirty && moveDirectionIsDirty)
            {
                Root.transform.forward = new Vector3(FaceForward.x, 0, FaceForward.y);
            }
            // The animator parameters are recomputed whenever either direction changed, using the
            // current values of both.
            if (moveDirectionIsDirty || faceDirectionIsDirty)
            {
                SetAnimStateParamters_Forward();
            }
        }
        protected override void OnChangeDisplayColorSchema(DisplayColorSchema schema)
        {
            base.OnChangeDisplayColorSchema(schema);
            // Runs each time a non-null schema is assigned. Renderers is filled before
            // OnPostInitialize, so the first assignment there already reaches every material.
            foreach (var render in Renderers)
            {
                if (render != null)
                {
                    foreach (var m in render.materials)
                    {
                        if (m != null)
                        {
                            // The three masks are written to the _Color_R, _Color_G and _Color_B
                            // properties of every material instance.
                            m.SetColor("_Color_R", schema.RedMask);
                            m.SetColor("_Color_G", schema.GreenMask);
                            m.SetColor("_Color_B", schema.BlueMask);
                        }
                    }
                }
            }
        }

        public Transform FindRootBoneByName(string boneName)
        {
            // Searches the whole model hierarchy by exact name, Root included, and returns the
            // first depth-first match or null.
            return BaseDisplay.TryFindChildByName(Root.transform, boneName);
        }
    }
}
