/*
 * Keeps the current and previous turn data for one object and notifies subclasses whenever a new
 * current value is assigned.
 */
using DALRITRO.Sync.Data;

namespace DALRITRO.Sync.Controllers
{
    public abstract class AbsSyncTurnDataHandler
    {
        private TurnData mTurnData;

        private TurnData mPreviousTurnData;

        public TurnData TurnData
        {
            get { return mTurnData; }
            set
            {
                // Assigning the same instance twice leaves PreviousTurnData equal to the current
                // value; the PreviousTurnData setter changes only the history and sends no
                // notification.
                mPreviousTurnData = mTurnData;
                mTurnData = value;
                onTurnDataChanged();
            }
        }

        public TurnData PreviousTurnData
        {
            get { return mPreviousTurnData; }
            set { mPreviousTurnData = value; }
        }

        protected abstract void onTurnDataChanged();
    }
}
