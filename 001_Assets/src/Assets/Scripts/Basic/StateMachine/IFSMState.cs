/*
 * A state-machine state with enter and exit hooks and a switch check.
 */
namespace DALRITRO.Basic.StateMachine {
    public interface IFSMState {
        void OnEnter(IFSMState previousState);
        void OnExit(IFSMState nextState);
        bool SwitchCheck(IFSMState newState);
    }
}
