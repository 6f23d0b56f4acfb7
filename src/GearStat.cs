/*
 * Gear states passed to Limits.overGear: settled positions and movements.
 */
namespace galvovia
{
	public enum GearStat 
	{ 
		Retracted = 0,
		Extended = 1,
		Extension = 2,
		Retraction = 3		// убираются
	}
}
