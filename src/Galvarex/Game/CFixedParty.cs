/*
 * Holds fixed-party data as static state: Set clears m_ListParam and refills it with one
 * CParameter per element of a JSON array, while Add appends a single entry without clearing. Each
 * CParameter wraps character data and optional fragment data parsed from the same node. CFormation
 * classifies a slot by comparing its frame type with quest constants. CInformation groups the
 * formations with the hero-fragment selection and resolves the fragment from the player's owned
 * list each time it is read.
 */
using SelbeDex;
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.Game
{
//--------------------------------------------------------------------------
public class CFixedParty
{
    /// <summary>
    /// Shared by every caller. Set and Reset clear this same list object, so any reference taken
    /// earlier is emptied too.
    /// </summary>
    public static List<CParameter> m_ListParam	= new List<CParameter> ();	//固定パーティ編成のパラメータリスト
	public static CInformation m_Info;                                      //情報

	//--------------------------------------------------------------------------
	public class CInformation
	{
		public CFormation[]	m_Formation;				//フォーメーション配列
		public bool m_bHeroFragmentEquip;				//英雄の欠片の装備
		public string m_HeroFragmentID = "";			//英雄の欠片のID
		/// <summary>
		/// Searched on every read, not cached: returns the first owned fragment whose possession ID
		/// equals m_HeroFragmentID, or null when none matches.
		/// </summary>
		public CHeroFragment m_HeroFragment				//英雄の欠片
		{ get { return CGameWork.m_HeroFragments.Find(fragment => fragment.m_PossessionID == m_HeroFragmentID); } }
	}

	//--------------------------------------------------------------------------
	public class CFormation
	{
		public string m_FrameType;					//枠の種類
		public CParameter m_Parameter;              //パラメータ
		//--------------------------------------------------------------------------
		/// <summary>固定出撃キャラかを判定</summary>
		public bool IsFixSortie()
		{
			// True for three frame types. FIX_FRAME_USER_ENDE also counts as a possession slot,
			// while FIX_FRAME_CBS_FRAME is a possession slot that is not a fixed sortie.
			if ((m_FrameType == Galvarex.MD.DQuestDefine.FIX_FRAME_ADD_CHARA)
			||  (m_FrameType == Galvarex.MD.DQuestDefine.FIX_FRAME_USER_ENDE)
			||  (m_FrameType == Galvarex.MD.DQuestDefine.FIX_FRAME_BON_INSERT))
			{
				return true;
			}
			return false;
		}
		//--------------------------------------------------------------------------
		/// <summary>出現キャラかを判定</summary>
		public bool IsDummyChara()
		{
			if((m_FrameType == Galvarex.MD.DQuestDefine.FIX_FRAME_ADD_CHARA) || (m_FrameType == Galvarex.MD.DQuestDefine.FIX_FRAME_BON_INSERT))
			{
				return true;
			}
			return false;
		}
		//--------------------------------------------------------------------------
		/// <summary>自キャラかを判定</summary>
		public bool IsPossessionChara()
		{
			if ((m_FrameType == Galvarex.MD.DQuestDefine.FIX_FRAME_USER_ENDE)
			||	(m_FrameType == Galvarex.MD.DQuestDefine.FIX_FRAME_CBS_FRAME))
			{
				return true;
			}
			return false;
		}
	}

	//--------------------------------------------------------------------------
	public class CParameter
	{
		public CCharacters.CParameter m_Character;  //キャラクター情報
        public CFragments.CParameter m_Fragment;    //欠片情報
		//--------------------------------------------------------------------------
		public CParameter(){}
		//--------------------------------------------------------------------------
		public CParameter(JsonNode i_Json)
		{
			m_Character = new CCharacters.CParameter(i_Json["character"]);
			// A fragment node with Count 0 leaves m_Fragment null, so readers must check it before
			// use.
			m_Fragment = i_Json["fragment"].Count == 0 ? null : new CFragments.CParameter(i_Json["fragment"]);
		}
	}

	//--------------------------------------------------------------------------
	public static void Set(JsonNode i_Json)
	{
		Reset ();
		foreach(var element in i_Json)
		{
			// A null element ends the whole loop: entries parsed before it stay in the list and
			// later ones are skipped.
			if(element == null)
			{	return;				}
			CParameter Param = new CParameter (element);
			m_ListParam.Add(Param);
		}
	}

	//--------------------------------------------------------------------------
	public static void Add(JsonNode i_Json)
	{
		CParameter Param = new CParameter (i_Json);
		m_ListParam.Add (Param);
	}

	//--------------------------------------------------------------------------
	public static void Reset()
	{
		m_ListParam.Clear ();
	}
}
}
