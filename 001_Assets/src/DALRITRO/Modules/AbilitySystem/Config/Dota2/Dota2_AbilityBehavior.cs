/*
 * Declares an empty internal class that has no fields or methods.
 */
namespace DALRITRO.AbilitySystem.Dota2 {
    class Dota2_AbilityBehavior {
    }
}
