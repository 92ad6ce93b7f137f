/*
 * Reports whether a password and a TORVATRA account are already registered.
 */
namespace Galvarex.Home
{
    public interface IRegisteredState
    {
        bool IsAlreadyRegisteredPassword();
        bool IsAlreadyRegisteredTORVATRAAccount();
    }
}
