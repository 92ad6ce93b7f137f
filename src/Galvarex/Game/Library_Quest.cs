/*
 * Holds three quest selection lists, each only a focus index. The constructor fills every slot so
 * none is null.
 */
using SelbeDex;
using Galvarex.Battle;

namespace Galvarex.Game
{
    public class CQuestSelectListData
	{
        public CQuestSelectList[] m_SelectList = new CQuestSelectList[3];

		public CQuestSelectListData()
		{
            for(int n = 0; n < this.m_SelectList.Length; n++)
            {
                this.m_SelectList[n] = new CQuestSelectList();
            }
        }
    }

    public class CQuestSelectList
    {
        public int m_Focus;
    }
}
