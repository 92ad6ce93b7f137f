/*
 * Exposes a skill ID and a random skill ID as read-only strings.
 */
namespace Galvarex.MD
{
    public interface ILeveledSkillOrRandomSkill
    {
        string SkillID { get; }
        string RandomSkillID { get; }
    }
}
