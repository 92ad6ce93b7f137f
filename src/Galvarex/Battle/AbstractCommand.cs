/*
 * Base for commands carried out by one acting unit; subclasses set up in Initialize and run as a
 * Process coroutine, optionally reporting hit counts and act results.
 */
namespace Galvarex.Battle
{
	using Galvarex.Unit;
	using System.Collections;

	public abstract class AbstractCommand
    {
        public AbstractUnit m_ActUnit { get; private set; }
        public bool m_bWait { get; set; }
        public bool m_bLast { get; set; }
        protected string m_EventName;
        public AbstractCommand( AbstractUnit i_Unit )
        {
            m_ActUnit = i_Unit;
            m_EventName = "";
            // New commands start waiting; m_bLast stays false and the hit counts default to zero.
            m_bWait = true;
        }
        ~AbstractCommand()
        {
        }
        public abstract void Initialize();
        public virtual int GetHitNum() { return 0; }
        public virtual int GetHitMax() { return 0; }
        public abstract IEnumerator Process();
        public virtual bool IsExistActResult() { return false; }

    }
}
