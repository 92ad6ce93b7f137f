/*
 * Turns one support-category JSON node into a character and fragment pair, leaving either one null
 * when its key is missing or empty.
 */
using System;
using Galvarex.Game;
using static Galvarex.Game.CCharacters;
using static Galvarex.Game.CFragments;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.Home
{
	public class CSupportSetting
	{
		/// <summary>
		/// Never returns null: a parsing failure is swallowed, and the setting keeps whatever was
		/// assigned before the failure.
		/// </summary>
		public static CSupportSetting Create(JsonNode json)
		{
			CSupportSetting csupportSetting = new CSupportSetting();
			try
			{
				if (json.KeyIsValid("character") && json["character"].Count > 0)
				{
					csupportSetting.mCharacterParam = new Galvarex.Game.CCharacters.CParameter(json["character"]);
					// When the graphic rebuild option is on, the three graphic fields are set to
					// 0.
					if (CGameWork.m_OptionData.m_bGraphicRebuild)
					{
						csupportSetting.mCharacterParam.m_BattleCharacter = 0;
						csupportSetting.mCharacterParam.m_CharacterPanel = 0;
						csupportSetting.mCharacterParam.m_CharacterThumbnail = 0;
					}
				}
				if (json.KeyIsValid("fragment") && json["fragment"].Count > 0)
				{
					csupportSetting.mFragmentParam = new Galvarex.Game.CFragments.CParameter(json["fragment"]);
					if (csupportSetting.mFragmentParam != null)
					{
						// Every fragment read here gets m_PrtcFlag set to 0.
						csupportSetting.mFragmentParam.m_PrtcFlag = 0;
					}
				}
			}
			catch (Exception)
			{
			}
			return csupportSetting;
		}

		public Galvarex.Game.CCharacters.CParameter mCharacterParam;

		public Galvarex.Game.CFragments.CParameter mFragmentParam;
	}
}
