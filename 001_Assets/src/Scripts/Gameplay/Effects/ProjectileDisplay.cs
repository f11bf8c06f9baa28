/*
 * Displays a projectile. It clones the model from the given bundle, finds its TailSmoke trail,
 * tints the model by the owner's faction and starts hidden. Callers show or hide it through
 * IsActive and move it through Position and MoveForward, which the dirty-mask flush applies to the
 * transform.
 */
using Assets.Target.App.Game.Modules;
using DALRITRO.Basic.BundleResource;
using UnityEngine;

namespace selritor.sync.controllers.game.actors.projectile
{
    public class ProjectileDisplay : BaseDisplay
    {
        public role.LogicRole Owner { private set; get; }
        public bool IsActive
        {
            get => Root.activeSelf;
            set
            {
                // Clearing the trail on every toggle stops it from drawing a streak between where
                // the projectile was hidden and where it reappears.
                if (Root.activeSelf != value)
                {
                    Root.SetActive(value);
                    if (mTailSmoke != null)
                    {
                        mTailSmoke.Clear();
                    }
                }
            }
        }
        private string m_bundlePath;
        private Transform m_parent;
        private TrailRenderer mTailSmoke;
        public void Init(role.LogicRole owner, string bundlePath)
        {
            Owner = owner;
            m_bundlePath = bundlePath;
            Initialize();
        }
        protected override bool OnInitialize()
        {
            base.OnInitialize();
            m_parent = Agent.roles.transform;
            if (string.IsNullOrEmpty(m_bundlePath))
            {
                // An empty path makes the base Initialize fall back to a cube.
                return false;
            }
            var ownerName = "ownerless";
            if (Owner != null)
            {
                ownerName = Owner.Session.DisplayName;
            }
            var agent = Agent.Create<Agent>(ManifestType.hero, m_bundlePath, string.Format("Projectile_Asset_{0}", ownerName), m_parent.gameObject, true);
            if (agent == null)
            {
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
            if (Owner != null)
            {
                ownerName = Owner.Session.DisplayName;
            }
            Root.name = string.Format("Projectile_{0}_{1}", ownerName, Root.GetInstanceID());
            Root.transform.SetParent(m_parent, false);
            // Find with a plain name looks only at Root's direct children, so the trail object
            // must be named TailSmoke and sit directly under Root.
            mTailSmoke = Root.transform.Find("TailSmoke").GetComponent<TrailRenderer>();
            if (Owner != null)
            {
                DisplayColorSchema = DALRITRO.App.Module.FindModule<PaintManagerModule>()?.GetColorSchema(Owner.Session.Faction);
            }
            // Set last, after the colouring, so the projectile starts hidden.
            IsActive = false;
        }
        protected override void OnRelese()
        {
            base.OnRelese();
            Owner = null;
            m_parent = null;
            mTailSmoke = null;
        }
        /// <summary>
        /// This override replaces the base handler entirely and applies the position itself.
        /// </summary>
        protected override void OnPropertyChanged(PropertyType flag)
        {
            if (flag.HasFlag(PropertyType.Position))
            {
                Root.transform.position = Position;
            }
            if (flag.HasFlag(PropertyType.MoveForward))
            {
                // A zero direction leaves the previous facing in place instead of assigning a zero
                // forward vector.
                if (MoveForward != Vector2.zero)
                {
                    Root.transform.forward = new Vector3(MoveForward.x, 0, MoveForward.y);
                }
            }
        }
    }
}
