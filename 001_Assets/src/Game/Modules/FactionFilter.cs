/*
 * Delegate for a predicate over one byte value that returns true when the value passes.
 */
namespace Assets.Target.App.Game.Modules
{
	public delegate bool FactionFilter( byte value );
}
