/*
 * Declares an empty internal class that has no fields or methods.
 */
namespace DALRITRO.AbilitySystem.Events {
    class EventType {
    }
}
