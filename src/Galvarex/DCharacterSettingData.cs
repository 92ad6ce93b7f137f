/*
 * Holds one character setting row as DCharacterSetting.DataInit reads it: names, image and sound
 * pack IDs, offsets and a scale.
 */
#define _EXCEPTION



namespace Galvarex
{
	namespace MD
	{
		public class DCharacterSettingData : CMasterDataBase
		{
			public string m_sName;
			public string m_sNickName;
			public string m_sNameSort;
			public string m_sCharaImg;
			public string m_sSsAniID;
			public string m_sNorAtkID;
			public string m_sUsuEffID;
			public string m_sSePackID;
			public string m_sVoPackID;
			public string[] m_sAddVoPackID;
			public string[] m_sVoActID;
			public string m_sIllustratorID;
			/// <summary>
			/// Read with GetPercent from avatar_scale.
			/// </summary>
			public float m_pAvatarScale;
			public string m_ModeSlct;
			public string m_ChangeBone;
			public string m_ChangeImg;
			/// <summary>
			/// Both offsets are read as ints from offset_x and offset_y.
			/// </summary>
			public int m_OffsetX;
			public int m_OffsetY;
			public int m_iSkinRebPh;

		}
	}
}
