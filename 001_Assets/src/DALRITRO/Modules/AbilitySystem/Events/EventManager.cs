/*
 * Holds a death event for one owning role. Subscribers attach to OnUnitDead, and NotifyUnitDead
 * passes the dead unit to each of them; it does nothing when none are subscribed.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Modifiers;

namespace DALRITRO.AbilitySystem.Events {
    public class EventManager {
        #region Public Types

        public delegate void UnitDeadEventHandler( LogicRole unit );

        #endregion

        #region Public Properties

        public LogicRole Owner { get; private set; }

        #endregion

        #region Public Constructors

        public EventManager( LogicRole owner ) {
            this.Owner = owner;
        }

        #endregion

        #region Public Events
        public event UnitDeadEventHandler OnUnitDead;

        #endregion

        #region Public Methods

        public void NotifyUnitDead( LogicRole unit ) {
            // The null check skips raising the event when no handler is attached.
            if(OnUnitDead != null)
            {
                OnUnitDead( unit );
            };
        }

        #endregion

        #region Nonpublic Members

        #endregion
    }
}
