/*
 * Holds begin and end progress, level, max-level flag and experience range.
 */
namespace Galvarex.Battle.Result {

public class LeveledProgress
{
	public float	Begin;
	public float	End;
	public int		Level;
	public bool		IsMaxLevel;
	public long		BeginExperience;
	public long		EndExperience;
}
}
