/*
 * Declares the contract each battle state fills in: Initialize and Update.
 */
namespace Galvarex.Battle
{
    public abstract class AbstractBattleState
    {
        public abstract void Initialize();

        public abstract void Update();
    }
}
