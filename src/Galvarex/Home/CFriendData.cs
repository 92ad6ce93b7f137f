/*
 * Holds one other player's profile for the friend and support lists, and exposes the stats of that
 * player's chosen support character and fragment for display and sorting. Each record keeps ten
 * support slots: slot 0 comes from the "all" entry and slots 1 to 9 from per-category entries. The
 * slots are filled either from a support-user parameter by the constructor or from JSON by Create
 * through CSupportSetting.Create. Every stat getter reads the slot picked by the static
 * mCurrentSupportType, so changing that one value switches what every record reports at once.
 * GetValue and Compare feed these stats to FriendDataList, which sorts records through
 * IGalvarexSortable.
 */
using System;
using Galvarex.Game;
using static Galvarex.Game.CCharacters;
using static Galvarex.Game.CFragments;
using static Galvarex.Game.CSupportGuestUsers;
using Galvarex.MD;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.Home
{
	/// <summary>
	/// Implements IGalvarexSortable so that lists can order records by a CSortDialog.Method, and
	/// Index is the position slot that sorting rewrites.
	/// </summary>
	public class CFriendData : IGalvarexSortable
	{
		/// <summary>
		/// Leaves every support slot null; Create fills all ten slots before it returns a record.
		/// </summary>
		public CFriendData()
		{
		}

		/// <summary>
		/// Gives each of the ten slots a new CSupportSetting first, so no slot is null, then fills
		/// each slot with the character and fragment of the matching category. _object and admin
		/// are stored as given; admin defaults to 0, and both IdForceSkillLevel1 and
		/// FriendDataList's support-mode ordering read it.
		/// </summary>
		public CFriendData(Galvarex.Game.CSupportGuestUsers.CParameter supportUserParam, object _object, int admin = 0)
		{
			for (int i = 0; i < this.mSupportSettings.Length; i++)
			{
				this.mSupportSettings[i] = new CSupportSetting();
			}
			this.mSupportSettings[0].mCharacterParam = supportUserParam.m_All.m_Character;
			this.mSupportSettings[0].mFragmentParam = supportUserParam.m_All.m_Fragment;
			this.mSupportSettings[1].mCharacterParam = supportUserParam.m_Braver.m_Character;
			this.mSupportSettings[1].mFragmentParam = supportUserParam.m_Braver.m_Fragment;
			this.mSupportSettings[2].mCharacterParam = supportUserParam.m_Shooter.m_Character;
			this.mSupportSettings[2].mFragmentParam = supportUserParam.m_Shooter.m_Fragment;
			this.mSupportSettings[3].mCharacterParam = supportUserParam.m_Penetrator.m_Character;
			this.mSupportSettings[3].mFragmentParam = supportUserParam.m_Penetrator.m_Fragment;
			this.mSupportSettings[4].mCharacterParam = supportUserParam.m_Mystic.m_Character;
			this.mSupportSettings[4].mFragmentParam = supportUserParam.m_Mystic.m_Fragment;
			this.mSupportSettings[5].mCharacterParam = supportUserParam.m_Strider.m_Character;
			this.mSupportSettings[5].mFragmentParam = supportUserParam.m_Strider.m_Fragment;
			this.mSupportSettings[6].mCharacterParam = supportUserParam.m_Crusher.m_Character;
			this.mSupportSettings[6].mFragmentParam = supportUserParam.m_Crusher.m_Fragment;
			this.mSupportSettings[7].mCharacterParam = supportUserParam.m_Trickster.m_Character;
			this.mSupportSettings[7].mFragmentParam = supportUserParam.m_Trickster.m_Fragment;
			this.mSupportSettings[8].mCharacterParam = supportUserParam.m_Ignite.m_Character;
			this.mSupportSettings[8].mFragmentParam = supportUserParam.m_Ignite.m_Fragment;
			this.mSupportSettings[9].mCharacterParam = supportUserParam.m_Extend.m_Character;
			this.mSupportSettings[9].mFragmentParam = supportUserParam.m_Extend.m_Fragment;
			this.mHeroRank = supportUserParam.m_HeroRank;
			this.mLastLogin = supportUserParam.m_LoginDate;
			this.mUserName = supportUserParam.m_Name;
			// The numeric short ID becomes text, matching the string that Create builds from
			// short_id.
			this.mUserID = string.Format("{0}", supportUserParam.m_PlayerShortID);
			this.mComment = supportUserParam.m_Comment;
			// Only the kind value "friend" marks a friend; any other kind leaves mIsFriend false.
			this.mIsFriend = (supportUserParam.m_Kind == "friend");
			this.mIsNew = false;
			this.mIndex = supportUserParam.m_Index;
			// mIndex and mUserIndex start equal; FriendDataList.Sort later renumbers mIndex to
			// list positions, while mUserIndex keeps the parameter's index.
			this.mUserIndex = supportUserParam.m_Index;
			this.mObject = _object;
			this.mAdmin = admin;
		}

		/// <summary>
		/// Returns the character of the slot chosen by mCurrentSupportType, or null when that slot
		/// has none; most getters below check for null before reading it.
		/// </summary>
		public Galvarex.Game.CCharacters.CParameter mCharacterParam
		{
			get
			{
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam;
			}
		}

		public Galvarex.Game.CFragments.CParameter mFragmentParam
		{
			get
			{
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam;
			}
		}

		public int mCharacterRebuild
		{
			get
			{
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam == null)
				{
					return 0;
				}
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_Rebuild;
			}
		}

		public int mExRebuild
		{
			get
			{
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam == null)
				{
					return 0;
				}
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_ExLv;
			}
		}

		public int mRotationSkillLevel
		{
			get
			{
				// Returns 0 when either the character or its rotation skill is missing.
				if (((this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam != null) ? this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_RSkill : null) == null)
				{
					return 0;
				}
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_RSkill.m_Lv;
			}
		}

		public DFragmentData mFragmentData
		{
			get
			{
				Galvarex.Game.CFragments.CParameter cparameter = this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam;
				if (cparameter == null)
				{
					return null;
				}
				return cparameter.m_Data;
			}
		}

		public bool mFragmentRebuilt
		{
			get
			{
				// True only when a fragment exists and its m_Release equals m_ReleaseMax; a
				// missing fragment counts as not rebuilt.
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam != null && this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam.m_Release == this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam.m_ReleaseMax;
			}
		}

		public int mLevel
		{
			get
			{
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam == null)
				{
					return 0;
				}
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_Lv;
			}
		}

		/// <summary>
		/// Total HP is the character's current max, plus its enhancement and intimacy bonuses, plus
		/// the fragment's HP, with the fragment part taken as 0 when absent. For example, 1000 + 50
		/// + 20 + 30 gives 1100. The attack and defence getters below add the same four parts for
		/// their own stat.
		/// </summary>
		public int mHp
		{
			get
			{
				// A missing character yields 0 even when a fragment is set, so a fragment-only
				// slot reports no stats.
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam == null)
				{
					return 0;
				}
				int num = 0;
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam != null)
				{
					num = this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam.m_Hp;
				}
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_CurrentHpMax + this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_EnhancedHp + this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_IntimacyHp + num;
			}
		}

		public int mPhysicalAttack
		{
			get
			{
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam == null)
				{
					return 0;
				}
				int num = 0;
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam != null)
				{
					num = this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam.m_PhyAtk;
				}
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_CurrentPhyAtkMax + this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_EnhancedPhyAtk + this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_IntimacyPhyAtk + num;
			}
		}

		public int mPhysicalDefence
		{
			get
			{
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam == null)
				{
					return 0;
				}
				int num = 0;
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam != null)
				{
					num = this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam.m_PhyDef;
				}
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_CurrentPhyDefMax + this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_EnhancedPhyDef + this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_IntimacyPhyDef + num;
			}
		}

		public int mSpecialAttack
		{
			get
			{
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam == null)
				{
					return 0;
				}
				int num = 0;
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam != null)
				{
					num = this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam.m_SpeAtk;
				}
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_CurrentSpeAtkMax + this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_EnhancedSpeAtk + this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_IntimacySpeAtk + num;
			}
		}

		public int mSpecialDefence
		{
			get
			{
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam == null)
				{
					return 0;
				}
				int num = 0;
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam != null)
				{
					num = this.mSupportSettings[CFriendData.mCurrentSupportType].mFragmentParam.m_SpeDef;
				}
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_CurrentSpeDefMax + this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_EnhancedSpeDef + this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_IntimacySpeDef + num;
			}
		}

		public string mRotationSkillID
		{
			get
			{
				if (((this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam != null) ? this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_RSkill : null) == null)
				{
					return "";
				}
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_RSkill.m_strSkillID;
			}
		}

		public long mExperience
		{
			get
			{
				if (this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam == null)
				{
					return 0L;
				}
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_Exp;
			}
		}

		/// <summary>
		/// Chooses the heroine data when m_Heroine is non-zero and the base character data
		/// otherwise. It reads mCharacterParam without a null check, so Compare tests for a
		/// character before calling it.
		/// </summary>
		public string mBookID
		{
			get
			{
				if (this.mCharacterParam.m_Heroine == 0)
				{
					return this.mCharacterParam.m_Data.m_sBookID;
				}
				return this.mCharacterParam.m_HeroineData.m_sBookID;
			}
		}

		/// <summary>
		/// Looks up the special skill's display name at its current level and wraps it in a
		/// rich-text color tag. The tag's colour changes when any enhancement value of the skill is
		/// positive. Any missing piece (character, level 0, skill ID, level group or skill setting)
		/// returns an empty string instead.
		/// </summary>
		public string GetSpSkillName()
		{
			if (this.mCharacterParam == null)
			{
				return "";
			}
			if (this.mSpecialSkillLevel == 0)
			{
				return "";
			}
			if (((this.mCharacterParam != null) ? this.mCharacterParam.m_SSkill.m_strSkillID : null) == null)
			{
				return "";
			}
			DSkillSpecialLevelGroupData data = DSkillSpecialLevelGroup.GetData(this.mCharacterParam.m_SSkill.m_strSkillID);
			if (data == null)
			{
				return "";
			}
			// Levels are 1-based: level 3 needs at least three entries and reads m_Lv[2].
			if (data.m_Lv.Length < this.mSpecialSkillLevel)
			{
				return "";
			}
			DSkillSettingData data2 = DSkillSetting.GetData(data.m_Lv[this.mSpecialSkillLevel - 1].m_sID);
			if (data2 == null)
			{
				return "";
			}
			string str = "#FFFFFF";
			if (this.IsSpecialSkillEnhanced())
			{
				str = "#FDE249";
			}
			return "<color=" + str + ">" + data2.m_sName + "</color>";
		}

		public int mSpecialSkillLevel
		{
			get
			{
				if (((this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam != null) ? this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_SSkill : null) == null)
				{
					return 0;
				}
				return this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_SSkill.m_Lv;
			}
		}

		/// <summary>
		/// Makes the same heroine-or-base choice as mBookID, but returns an empty string when the
		/// slot has no character.
		/// </summary>
		public string GetAttackCategory()
		{
			if (this.mCharacterParam == null)
			{
				return "";
			}
			if (this.mCharacterParam.m_Heroine != 0)
			{
				return this.mCharacterParam.m_HeroineData.m_sAtkCat;
			}
			return this.mCharacterParam.m_Data.m_sAtkCat;
		}

		/// <summary>
		/// Returns the level of the index-th action skill. It returns 0 when there is no character
		/// or skill list, when the index is outside the list, or when that skill is not released.
		/// </summary>
		public int GetActionSuportSkillLevel(int index)
		{
			if (this.mCharacterParam == null)
			{
				return 0;
			}
			if (((this.mCharacterParam != null) ? this.mCharacterParam.m_lstASkill : null) == null)
			{
				return 0;
			}
			if (index < 0 || index >= this.mCharacterParam.m_lstASkill.Count)
			{
				return 0;
			}
			if (!this.mCharacterParam.m_lstASkill[index].m_bReleased)
			{
				return 0;
			}
			return this.mCharacterParam.m_lstASkill[index].m_Lv;
		}

		/// <summary>
		/// Maps a sort method to one comparable number, with Login using the tick count. Any method
		/// not listed, such as ID, gives 0, which is why Compare handles ID separately.
		/// </summary>
		public long GetValue(CSortDialog.Method method)
		{
			switch (method)
			{
			case CSortDialog.Method.Level:
				return this.mLevel;
			case CSortDialog.Method.Hp:
				return this.mHp;
			case CSortDialog.Method.PhysicalAttack:
				return this.mPhysicalAttack;
			case CSortDialog.Method.PhysicalDefence:
				return this.mPhysicalDefence;
			case CSortDialog.Method.SpecialAttack:
				return this.mSpecialAttack;
			case CSortDialog.Method.SpecialDefence:
				return this.mSpecialDefence;
			case CSortDialog.Method.HeroRank:
				return this.mHeroRank;
			case CSortDialog.Method.SpecialSkillLevel:
				return this.mSpecialSkillLevel;
			case CSortDialog.Method.Login:
				return this.mLastLogin.Ticks;
			case CSortDialog.Method.Experience:
				return this.mExperience;
			default:
				return 0L;
			}
		}

		/// <summary>
		/// FriendDataList.Sort writes the record's position after sorting into this.
		/// </summary>
		public int Index
		{
			get
			{
				return this.mIndex;
			}
			set
			{
				this.mIndex = value;
			}
		}

		/// <summary>
		/// Expects other to be a CFriendData. Login compares the dates directly, and ID compares
		/// book IDs as strings. Every other method compares GetValue results by sign, so that
		/// branch returns only -1, 0 or 1.
		/// </summary>
		public int Compare(CSortDialog.Method method, IGalvarexSortable other)
		{
			CFriendData csortable = other as CFriendData;
			switch (method)
			{
			case CSortDialog.Method.Login:
				return DateTime.Compare(this.mLastLogin, csortable.mLastLogin);
			case CSortDialog.Method.ID:
			{
				// Records without a character all use the same fixed fallback string instead of
				// reading mBookID, so they compare equal to each other.
				string strX = (this.mCharacterParam != null) ? this.mBookID : "辞書順なし";
				string strY = (csortable.mCharacterParam != null) ? csortable.mBookID : "辞書順なし";
				return string.Compare(strX, strY);
			}
			default:
				return Math.Sign(this.GetValue(method) - csortable.GetValue(method));
			}
		}

		/// <summary>
		/// True only for a non-admin (mAdmin 0), non-friend record while mSupportMode is set.
		/// </summary>
		public bool IdForceSkillLevel1()
		{
			return this.mAdmin == 0 && !this.mIsFriend && this.mSupportMode;
		}

		/// <summary>
		/// True when any entry of the special skill's m_Enh array is positive; it expects the slot
		/// to have a character with a special skill.
		/// </summary>
		public bool IsSpecialSkillEnhanced()
		{
			return Array.FindIndex<int>(this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_SSkill.m_Enh, (int e) => e > 0) >= 0;
		}

		/// <summary>
		/// Here any non-zero enhancement counts. Any failure, such as a missing character or an
		/// out-of-range index, yields false instead of throwing.
		/// </summary>
		public bool IsActiveSupportSkillEnhanced(int index)
		{
			bool result;
			try
			{
				result = (Array.FindIndex<int>(this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_lstASkill[index].m_Enh, (int e) => e != 0) >= 0);
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Uses the same non-zero test for the rotation skill but without the guard, so the slot
		/// must have a character with a rotation skill.
		/// </summary>
		public bool IsRotationSkillEnhanced()
		{
			return Array.FindIndex<int>(this.mSupportSettings[CFriendData.mCurrentSupportType].mCharacterParam.m_RSkill.m_Enh, (int e) => e != 0) >= 0;
		}

		/// <summary>
		/// Builds a record from a JSON object; an empty object gives null. Any exception while
		/// reading the fields also gives null, so the caller gets either a complete record or
		/// nothing. The nodes under "characters" fill the ten slots in the same order as the
		/// constructor.
		/// </summary>
		public static CFriendData Create(JsonNode json)
		{
			if (json.Count == 0)
			{
				return null;
			}
			CFriendData cfriendData = new CFriendData();
			try
			{
				cfriendData.mUserName = json["name"].GetString();
				cfriendData.mComment = json["comment"].GetString();
				cfriendData.mIsFriend = (json["kind"].GetString() == "friend");
				cfriendData.mHeroRank = json["herorank"].GetInt();
				// The new-marker and the episode flag both start false for records built here.
				cfriendData.mIsNew = false;
				// The login text is parsed by CTime.GetDate, with DateTime.MinValue passed as its
				// default.
				cfriendData.mLastLogin = CTime.GetDate(json["login_dt"].GetString(), DateTime.MinValue);
				cfriendData.mUserID = json["short_id"].GetLong().ToString();
				cfriendData.mIsEpisodeCleared = false;
				JsonNode jsonNode = json["characters"];
				cfriendData.mSupportSettings[0] = CSupportSetting.Create(jsonNode["all"]);
				cfriendData.mSupportSettings[1] = CSupportSetting.Create(jsonNode["braver"]);
				cfriendData.mSupportSettings[2] = CSupportSetting.Create(jsonNode["shooter"]);
				cfriendData.mSupportSettings[3] = CSupportSetting.Create(jsonNode["penetrator"]);
				cfriendData.mSupportSettings[4] = CSupportSetting.Create(jsonNode["mystic"]);
				cfriendData.mSupportSettings[5] = CSupportSetting.Create(jsonNode["strider"]);
				cfriendData.mSupportSettings[6] = CSupportSetting.Create(jsonNode["crusher"]);
				cfriendData.mSupportSettings[7] = CSupportSetting.Create(jsonNode["trickstar"]);
				cfriendData.mSupportSettings[8] = CSupportSetting.Create(jsonNode["ignite"]);
				cfriendData.mSupportSettings[9] = CSupportSetting.Create(jsonNode["extend"]);
			}
			catch (Exception)
			{
				cfriendData = null;
			}
			return cfriendData;
		}

		/// <summary>
		/// Stays -1 until the parameter constructor sets it; Create leaves it at -1.
		/// </summary>
		public int mUserIndex = -1;

		public int mHeroRank;

		public DateTime mLastLogin;

		public string mUserName;

		public string mUserID;

		public string mComment;

		public bool mIsFriend;

		public bool mIsNew;

		/// <summary>
		/// Neither constructor nor Create sets this field; IdForceSkillLevel1 reads it.
		/// </summary>
		public bool mSupportMode;

		public bool mIsEpisodeCleared;

		public int mIndex;

		/// <summary>
		/// Holds the object handed to the constructor, stored unchanged.
		/// </summary>
		public object mObject;

		public int mAdmin;

		/// <summary>
		/// Ten slots indexed 0 to 9 by support category; mCurrentSupportType must stay within that
		/// range.
		/// </summary>
		public CSupportSetting[] mSupportSettings = new CSupportSetting[10];

		/// <summary>
		/// Static, so every CFriendData shares it; it defaults to 0, the "all" slot.
		/// </summary>
		public static int mCurrentSupportType;
	}
}
