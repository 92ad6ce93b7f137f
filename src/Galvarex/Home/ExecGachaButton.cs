/*
 * Captures which gacha and which of its buttons was chosen, copying the parent ID and
 * ticket-exchange flag from a CGachaButton.
 */
namespace Galvarex.Home
{
    public class ExecGachaButton
    {
        public string mGachaCommonID;
        public int mButtonIndex;
        public bool mIsChangeTicket;

        public ExecGachaButton(CGachaButton button, int index)
        {
            mGachaCommonID = button.mParentData.m_sID;
            mButtonIndex = index;
            mIsChangeTicket = button.mChangeTicket;
        }
    }
}
