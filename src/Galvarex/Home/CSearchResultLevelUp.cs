/*
 * Shows a character's level-up result. Open fills five stat rows with before and after values and
 * starts a level-up or level-max scene through CAdv. It also plays a sound and sets both state
 * machines to IN. Each Update, the main machine plays the shared search animation and waits at
 * least two seconds, then for that animation and the CAdv scene. It then shows the touch prompt,
 * and a touch starts the exit animation. A second machine plays the information title's in, stay
 * and out clips. IsEnd turns true once the exit animation and CAdv have both stopped. Init must
 * run before Open.
 */
namespace Galvarex.Home
{
	using UnityEngine;

	using TMPro;

	using SelbeDex;	

	using Galvarex.Game;
	using Galvarex.Adv;

	using Game = Galvarex.Game.CGameDefine;

	public class CSearchResultLevelUp : MonoBehaviour
	{
		enum MODE
		{
			NONE,
			IN,
			STAY,
			OUT,
			END,
		}

		MODE			m_Mode;
		MODE			m_CharMode;
		MODE			m_InfoMode;
		CAnimation 		m_Anm;
		CAnimation 		m_CharAnm;
		CAnimation 		m_InfoAnm;
		CInput			m_Input;
		GameObject		m_TouchText;
		CCharacters.CParameter	m_Param;
		/// <summary>
		/// True only when both level and extra level are at their maximum; OUT then waits on the
		/// voice handle before it reads touches.
		/// </summary>
		bool			m_bSkipBan;
		/// <summary>
		/// Millisecond timestamp taken on leaving IN; STAY measures its two-second wait from it.
		/// </summary>
		uint			m_Time;
		bool			m_bEnd	 = false;

		public bool IsEnd()
		{
			return m_bEnd;
		}

		public void Init( Transform Object_Search_Act )
		{
			m_TouchText = Object_Search_Act.Find("Text_Touch").gameObject;
			m_Anm		= CSearch.m_Instance.GetAnm();
			m_CharAnm 	= new SelbeDex.CAnimation( transform.Find("Characters").gameObject.GetComponent<Animator>(), false);
			m_CharAnm.SetIndex(0,"res_left_contents_chara_single_in");
			m_CharAnm.SetIndex(1,"res_left_contents_chara_single_stay");

			m_InfoAnm	= new SelbeDex.CAnimation( transform.Find("Information").gameObject.GetComponent<Animator>(), false);
			m_InfoAnm.SetIndex(0,"res_param_up_title_in");
			m_InfoAnm.SetIndex(1,"res_param_up_title_stay");
			m_InfoAnm.SetIndex(2,"res_param_up_title_out");

		}
		

		public void Open( CCharacters.CParameter before_param, CCharacters.CParameter after_param )
		{
			gameObject.SetActive(true);

			string FileName = CGameWork.GetCharaIllustFileName( Game.EIllust.Bustup, before_param.m_strID, before_param.m_Rebuild, 1 );
			transform.Find("Characters/single/Image_Chara").gameObject.SetActive(false);
			
			// Reaching the level cap picks the level-max category; any other level picks level-up.
			if(after_param.m_Lv == after_param.m_LvMax)
			{
				// MAXになったかどうかチェック
				CAdv.SceneSettingCharaEnhance(0,after_param,CGameVoice.Category.chara_level_max);
			}
			else
			{
				CAdv.SceneSettingCharaEnhance(0,after_param,CGameVoice.Category.chara_level_up);
			}

			Transform param_object = transform.Find("Information/Information01/Status");
			SetParam(param_object.Find("Hp"),	before_param.m_CurrentHpMax,		after_param.m_CurrentHpMax);
			SetParam(param_object.Find("Atk"),	before_param.m_CurrentPhyAtkMax,	after_param.m_CurrentPhyAtkMax);
			SetParam(param_object.Find("Mgc"),	before_param.m_CurrentSpeAtkMax,	after_param.m_CurrentSpeAtkMax);
			SetParam(param_object.Find("Df"),	before_param.m_CurrentPhyDefMax,	after_param.m_CurrentPhyDefMax);
			SetParam(param_object.Find("Mgdf"),	before_param.m_CurrentSpeDefMax,	after_param.m_CurrentSpeDefMax);

			// Override sorting lets the information block draw at DL_UI priority independently of
			// its parent canvas order.
			Canvas canvas = transform.Find("Information").gameObject.AddComponent<Canvas>();
            if(canvas != null) 
			{
                canvas.overrideSorting = true;
				CCanvasOrder.SetPriority(canvas, CCanvasOrder.EPriority.DL_UI);
			}

			CSound.PlaySE(10024);

			m_Param		= after_param;
			// All modes restart at IN, so reopening replays the whole sequence.
			m_Mode		= m_CharMode = m_InfoMode = MODE.IN;
			m_bEnd		= false;
		}

		void SetParam( Transform param_t, int before, int after )
		{
			param_t.Find("Text_Base_Num")		.gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(before);			
			param_t.Find("Total_Num/Text_Total_Num")	.gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(after);			
			// The plus text is the difference with ")" appended; before 1200 and after 1350 give
			// "150)".
			param_t.Find("Total_Num/Text_Plus_Num")	.gameObject.GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL(after-before) + ")";			
		}

		public void Close()
		{
			gameObject.SetActive(false);
		}

		void Start () 
		{
			m_Input = new SelbeDex.CInput();				
		}

		private long m_VoiceHandle = -1L;
		
		// Update is called once per frame
		void Update ()
		{

			switch( m_Mode )
			{
				case MODE.IN:
					m_Anm.PlayIndex(6);
					if(m_Param.m_ExLv == m_Param.m_ExLvMax && m_Param.m_Lv == m_Param.m_LvMax)
					{
						m_bSkipBan = true;
					}
					else
					{
						m_bSkipBan = false;
					}

					m_Time = SelbeDex.CTime.GetTimeMillis();
					m_Mode = MODE.STAY;
					break;

                case MODE.STAY:
					// At 1,500 ms nothing happens; from 2,000 ms it also needs the animation
					// stopped and the CAdv scene either not playing or its enhance part ended.
					if(CTime.GetTimeMillis()-m_Time >= 2000 )
                    {
                        if( m_Anm.IsPlaying() == false )
                        {
                            if(CAdv.IsPlaying() == false || CAdv.IsEnhanceAdvEnd() == true )
                            {
                                m_Anm.PlayIndex(7);
                                m_TouchText.SetActive(true);
                                m_Mode = MODE.OUT;
                            }
                        }
                    }
				break;

				case MODE.OUT:

					// While skipping is banned, no touch is read until the voice for m_VoiceHandle
					// stops; after that the ban clears.
					if( m_bSkipBan == true )
					{
						if( CGameVoice.IsPlaying( m_VoiceHandle ) == true )
						break;

						m_VoiceHandle = -1L;
						m_bSkipBan = false;
					}

					if(m_Input.IsTouchStart())
					{
						if( m_VoiceHandle != -1L )
						{
							CGameVoice.Stop(m_VoiceHandle);
						}

						m_TouchText.SetActive(false);
						m_Anm.PlayIndex(8);
						
						// Ending a running CAdv scene lets END finish, because END waits for CAdv
						// to stop.
						if( CAdv.IsPlaying() )
                    	{
                    	    CAdv.SetEnd(0);
                    	}
						// Setting the information machine to END here makes it play its out clip
						// in this same frame.
						m_InfoMode = MODE.END;
						m_Mode = MODE.END;
					}
					break;

				case MODE.END:
					if(m_Anm.IsPlaying() == false )
					{
						if( CAdv.IsPlaying() == false )
						{
							m_bEnd = true;
						}
					}
					break;
			}

			switch(m_InfoMode)
			{
				case MODE.IN:
				m_InfoAnm.PlayIndex(0);
				m_InfoMode = MODE.STAY;
				break;

				case MODE.STAY:
				// In STAY the stay clip restarts whenever it finishes, except on a frame that has
				// a touch.
				if(!m_InfoAnm.IsPlaying() && !m_Input.IsTouchStart())
				{
					m_InfoAnm.PlayIndex(1);
				}
				break;

				case MODE.END:
				m_InfoAnm.PlayIndex(2);
				break;
			}
		}
	};
}
