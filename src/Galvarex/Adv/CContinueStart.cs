/*
 * Resumes a suspended session: SceneSetting stores the continue position in a static field and
 * switches to the ContinueStart mode, then Start replays the battle's opening or closing adventure
 * through CPlayCallAdv. If that adventure cannot start, an OK dialog leads to Title; any other
 * position goes straight to Title.
 */
using System.Runtime.CompilerServices;
using Galvarex.Game;
using SelbeDex;
using UnityEngine;

namespace Galvarex.Adv
{
	public class CContinueStart : MonoBehaviour
	{
		public static void SceneSetting(CContinueData.ContinuePosition i_ContPos)
		{
			CContinueStart.m_ContPos = i_ContPos;
			CScene.SetMode("ContinueStart", null, false);
		}
		private void Start()
		{
			if (CContinueStart.m_ContPos == CContinueData.ContinuePosition.BtlStartAdv)
			{
				if (!CPlayCallAdv.BattleStart(CGameWork.m_BattleData.m_BtlID))
				{
					new CDialog(CDialog.EType.OK, "読み込みエラー", "中断データにアドベンチャーパートがありませんでした。\nタイトルへ移動します。", (CDialog dlg) => {
						if (dlg.m_SelectBtn == 0)
						{
							CScene.SetMode("Title", null, false);
						}
					}, "", "", false);
					return;
				}
			}
			else if (CContinueStart.m_ContPos == CContinueData.ContinuePosition.BtlEndAdv)
			{
				if (!CPlayCallAdv.BattleEnd(CGameWork.m_BattleData.m_BtlID, false))
				{
					new CDialog(CDialog.EType.OK, "読み込みエラー", "中断データにアドベンチャーパートがありませんでした。\nタイトルへ移動します。", (CDialog dlg) => {
						if (dlg.m_SelectBtn == 0)
						{
							CScene.SetMode("Title", null, false);
						}
					}, "", "", false);
					return;
				}
			}
			else
			{
				CScene.SetMode("Title", null, false);
				return;
			}
		}
		/// <summary>
		/// Static, so the value set before the mode switch is still there when Start runs.
		/// </summary>
		private static CContinueData.ContinuePosition m_ContPos;
    }
}
