/*
 * Contracts for ability parts ticked with fixed-point deltas, and for named entries.
 */
namespace DALRITRO.AbilitySystem.Base
{
	public interface IAbilityRunnable
	{
		bool IsRunning { get; }
		void Attach();
		void Dettach();
		void Tick(Basic.FixNum.Fix delta);
	}

	public interface INamedEntry
	{
		string Name { get; }
	}
}
