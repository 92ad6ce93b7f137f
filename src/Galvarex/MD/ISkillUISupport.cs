/*
 * Read-only skill values for display: name and its ruby reading, info, icon, genre, charge time,
 * cool time, SP and limit.
 */
namespace Galvarex.MD
{
    public interface ISkillUISupport
    {
        string Name { get; }
        string NameRuby { get; }
        string Info { get; }
        string Icon { get; }
        string Genre { get; }
        int ChargeTime { get; }
        int CoolTime { get; }
        int Sp { get; }
        int Limit { get; }
    }
}
