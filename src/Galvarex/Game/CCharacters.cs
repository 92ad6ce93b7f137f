/*
 * Keeps the player's owned characters in one shared static list of CParameter records and resolves
 * each record's master-data IDs into the rows, names, voices, skins and skills that other code
 * reads. A record is built either from a server JSON node or from a master ID plus a heroine flag;
 * both constructors then branch on m_Heroine into HeroineParameter or CharacterParameter, which
 * pick master rows for the current rebuild step. The level and stat helpers read those resolved
 * rows, so resolution has to run first. Get writes a record back under the keys the JSON
 * constructor reads, and the static methods fill, search and replace list entries.
 */
using System.Collections.Generic;
using System.Linq;
using Galvarex.MD;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.Game
{
	/// <summary>
	/// Static container: every static member works on the same m_lstParam list, so all callers see
	/// one shared collection of records.
	/// </summary>
	public class CCharacters
	{
		/// <summary>
		/// Shared record list. Set clears and refills it, Add replaces an entry that has the same
		/// possession ID or appends a new one, and the ID lookups return the first match in list
		/// order.
		/// </summary>
		public static List<CParameter> m_lstParam = new List<CParameter>();

		//--------------		Parameter class		------------------------------------------------
		public class CParameter
		{
			//---------		Common			--------
			// [Important] unit Param
			public string m_strID;
			/// <summary>
			/// Server ID of this owned copy. UpdateParameter, Add and Get_ByPossID match on it, so
			/// two records with an equal value count as the same entry.
			/// </summary>
			public string m_PossessionID;
			public string m_PlayerID;
			/// <summary>
			/// Zero selects the character tables and any other value selects the heroine tables.
			/// GetNextLevelExp and GetNowLevelExp test for exactly 1, so a value other than 0 or 1
			/// takes the character exp branch there.
			/// </summary>
			public int m_Heroine;
			public int m_Obtain;
			public int m_Lv;
			/// <summary>
			/// Level cap. GetNextLevelExp returns 0 when the level equals it, and the JSON
			/// constructor refreshes m_NextExp only while m_Lv is below it.
			/// </summary>
			public int m_LvMax;
			public long m_Exp;
			public long m_NextExp;
			/// <summary>
			/// Rebuild step, used as the index into the master set-ID arrays to choose the setting
			/// row. It must hold its final value before the Parameter methods run.
			/// </summary>
			public int m_Rebuild;
			/// <summary>
			/// GetExRebuildCount treats m_Rebuild equal to this value as the fully rebuilt state.
			/// </summary>
			public int m_RebuildMax;
			public int m_RebuildCost;
			/// <summary>
			/// CalcParam adds the EX growth term only while this is above zero.
			/// </summary>
			public int m_ExLv;
			public int m_ExLvMax;
			public string m_strRebuildExMaterial;
			public int m_RebuildExCost;
			/// <summary>
			/// The five current stat caps. CalcParam overwrites them from the growth curves, and
			/// the JSON constructor reads them from the current_* keys.
			/// </summary>
			public int m_CurrentHpMax;
			public int m_CurrentPhyAtkMax;
			public int m_CurrentPhyDefMax;
			public int m_CurrentSpeAtkMax;
			public int m_CurrentSpeDefMax;
			public int m_EnhancedHp;
			public int m_EnhancedPhyAtk;
			public int m_EnhancedPhyDef;
			public int m_EnhancedSpeAtk;
			public int m_EnhancedSpeDef;
			public int m_IntimacyHp;
			public int m_IntimacyPhyAtk;
			public int m_IntimacyPhyDef;
			public int m_IntimacySpeAtk;
			public int m_IntimacySpeDef;
			public int m_IntExp;
			public int m_Intimacy;
			/// <summary>
			/// A DateTime read from book_datetime and written back unchanged by Get.
			/// </summary>
			public System.DateTime m_strBookDatetime;
			public int m_BattleCharacter;
			public int m_CharacterPanel;
			public int m_CharacterThumbnail;
			public bool m_bOfficialMember;
			/// <summary>
			/// One flag per entry of the JSON flavor array, taken from that entry's released value.
			/// The list is empty when the key is absent.
			/// </summary>
			public List<bool> m_lstFlavor;
			public List<bool> m_lstRole;
			/// <summary>
			/// These four IDs are copied from whichever master row was resolved, so callers can
			/// read them without testing m_Heroine first.
			/// </summary>
			public string m_strTypeID;
			public string m_strAtkCat;
			public string m_strRarityID;
			public string m_strOpusCatID;
			/// <summary>
			/// Item setting rows for the skins named in master data; IDs with no row are dropped.
			/// GetSkinInfo pairs each row with an ownership flag.
			/// </summary>
			List<DItemSettingData> m_lstSkinData;
			/// <summary>
			/// Set to the length of the resolved row's set-ID array, not to the number of skins.
			/// </summary>
			public int m_SkinBaseIndex;
			
			/// <summary>
			/// Single skill records. They stay null when the JSON lacks their key; Get writes an
			/// empty dictionary for rs or ss in that case.
			/// </summary>
			public CRotateSkill m_RSkill;
			public CSpecialSkill m_SSkill;
			public CCombinationSkill m_CSkill;

			// [Important] data
			public DHeroineData m_HeroineData;
			public DHeroineSettingData m_HeroineSettingData;
			/// <summary>
			/// Filled only on the character path; GetNextLevelExp, GetNowLevelExp and CreateParam
			/// read it for characters.
			/// </summary>
			public DCharacterData m_Data;
			/// <summary>
			/// Setting row for the current rebuild step. It stays null when the set-ID array is
			/// missing or m_Rebuild is past its end.
			/// </summary>
			public DCharacterSettingData m_SettingData;
			/// <summary>
			/// Both resolution paths set this. CreateParam and GetExRebuildCount read its
			/// rebuild-level table.
			/// </summary>
			public DCharacterRarityData m_RarityData;
			public DCharacterTypeData m_TypeData;
			public DCharacterKindData m_KindData;
			public DCharacterSexData m_SexData;

			// [Important] data for detail
			public string[] m_strPecNames;
			/// <summary>
			/// One entry per master alignment. Main and sub are each resolved to an attribute and a
			/// group, with empty strings where no row is found.
			/// </summary>
			public Alignment[] m_Alignments;
			public string m_strBookRelCond;
			public string m_strOpusIntroduction;
			public string m_strOpusCategory;
			/// <summary>
			/// Character path only. It comes from the first author ID of the book registration row.
			/// </summary>
			public string m_strAuthor;
			public string m_strIllName;
			/// <summary>
			/// Voice actor names from the setting row, in ID order, without missing rows or empty
			/// names.
			/// </summary>
			public List<string> m_lstVoiceActor;
			/// <summary>
			/// Character path only. The release conditions are copied into value structs.
			/// </summary>
			public Role[] m_Roles;
			public List<CVoiceRelease> m_lstVoiceRelease = new List<CVoiceRelease>();
			/// <summary>
			/// Voice pack IDs found for the current setting row: the main pack first, then the
			/// additional packs in their listed order.
			/// </summary>
			public List<string> m_lstVoicePackID = new List<string>();
			/// <summary>
			/// Distinct voice IDs from those packs, kept only when the voice table has a row for
			/// them.
			/// </summary>
			public List<string> m_lstVoiceID = new List<string>();
			public string m_DebugSkin = "";
			/// <summary>
			/// Skill lists. The JSON constructor and CreateParam both replace them with new lists.
			/// </summary>
			public List<CPassiveSkill> m_lstPSkill = new List<CPassiveSkill>();
			public List<CActiveSkill> m_lstASkill = new List<CActiveSkill>();
			
			
			// ----------------

			public CParameter(string str_id, int heroine)
			{
				m_strID = str_id;
				m_Heroine = heroine;

				if (m_Heroine == 0)
				{
					CharacterParameter();
				}
				else
				{
					HeroineParameter();
				}
			}

			/// <summary>
			/// Progress fields are read first because the Parameter methods called near the end
			/// index master arrays by m_Rebuild, and GetNextLevelExp reads m_Lv and m_LvMax.
			/// </summary>
			public CParameter(JsonNode json)
			{
				m_PlayerID				= json.GetString("player_id");
				m_PossessionID			= json.GetString("possession_id");
				m_strID					= json.GetString("character_id");
				m_Heroine				= json.GetInt("heroine");
				m_Exp					= json.GetInt("exp");
				m_IntExp				= json.GetInt("int_exp");
				m_Obtain				= json.GetInt("obtain");
				m_EnhancedHp			= json.GetInt("enhanced_hp");
				m_EnhancedPhyAtk		= json.GetInt("enhanced_phy_atk");
				m_EnhancedPhyDef		= json.GetInt("enhanced_phy_def");
				m_EnhancedSpeAtk		= json.GetInt("enhanced_spe_atk");
				m_EnhancedSpeDef		= json.GetInt("enhanced_spe_def");
				m_IntimacyHp			= json.GetInt("intimacy_hp");
				m_IntimacyPhyAtk		= json.GetInt("intimacy_phy_atk");
				m_IntimacyPhyDef		= json.GetInt("intimacy_phy_def");
				m_IntimacySpeAtk		= json.GetInt("intimacy_spe_atk");
				m_IntimacySpeDef		= json.GetInt("intimacy_spe_def");
				m_strBookDatetime		= json.GetDateTime("book_datetime");
				m_Lv					= json.GetInt("lv");
				m_LvMax					= json.GetInt("lv_max");
				m_NextExp				= json.GetInt("next_exp");
				m_Rebuild				= json.GetInt("rebuild");
				m_RebuildMax			= json.GetInt("rebuild_max");
				m_RebuildCost			= json.GetInt("rebuild_cost");
				m_ExLv					= json.GetInt("ex_lv");
				m_ExLvMax				= json.GetInt("ex_lv_max");
				m_strRebuildExMaterial	= json.GetString("rebuild_ex_material");
				m_RebuildExCost			= json.GetInt("rebuild_ex_cost");
				m_Intimacy				= json.GetInt("intimacy");
				m_CurrentHpMax			= json.GetInt("current_hp_max");
				// The current_phy_atk key fills the ...Max field, and Get writes it back under the
				// same key, so the two sides stay in step.
				m_CurrentPhyAtkMax		= json.GetInt("current_phy_atk");
				m_CurrentPhyDefMax		= json.GetInt("current_phy_def");
				m_CurrentSpeAtkMax		= json.GetInt("current_spe_atk");
				m_CurrentSpeDefMax		= json.GetInt("current_spe_def");
				m_BattleCharacter		= json.GetInt("battle_image");
				m_CharacterPanel		= json.GetInt("panel_image");
				m_CharacterThumbnail	= json.GetInt("thumbnail_image");
				m_bOfficialMember		= json.GetBool("official_member");

				// Each element of ps becomes one CPassiveSkill in array order; as is handled the
				// same way below.
				int pskill_count = json.GetListCount("ps");
				m_lstPSkill = new List<CPassiveSkill>();
				for (int i = 0; i < pskill_count; i++)
				{
					m_lstPSkill.Add(new CPassiveSkill(json["ps"][i]));
				}

				int askill_count = json.GetListCount("as");
				m_lstASkill = new List<CActiveSkill>();
				for (int i = 0; i < askill_count; i++)
				{
					m_lstASkill.Add(new CActiveSkill(json["as"][i]));
				}

				// A single skill object is created only when its key is valid; otherwise the field
				// keeps its default null.
				if (json.KeyIsValid("rs"))
				{
					m_RSkill = new CRotateSkill(json["rs"]);
				}

				if (json.KeyIsValid("ss"))
				{
					m_SSkill = new CSpecialSkill(json["ss"]);
				}

				if (json.KeyIsValid("cs"))
				{
					m_CSkill = new CCombinationSkill(json["cs"]);
				}

				// The list is created before the key check so that a missing key leaves it empty
				// rather than null.
				m_lstFlavor = new List<bool>();
				if (json.KeyIsValid("flavor"))
				{
					JsonNode flavor_json = json["flavor"];
					int index_num = flavor_json.GetListCount();
					
					for(int i = 0; i < index_num; i++)
					{
						// Only the released value of each entry is kept, so a flag's index here is
						// the entry's position in the JSON array.
						m_lstFlavor.Add( flavor_json[i]["released"].GetBool() );
					}
				}
				
				m_lstRole = new List<bool>();
				if (json.KeyIsValid("role"))
				{
					JsonNode role_json = json["role"];
					int index_num = role_json.GetListCount();
					
					for(int i = 0; i < index_num; i++)
					{
						m_lstRole.Add( role_json[i]["released"].GetBool() );
					}
				}

				// Master resolution runs after every JSON field is set, since m_Rebuild chooses
				// the setting row.
				if (m_Heroine == 0)
				{
					CharacterParameter();
				}
				else
				{
					HeroineParameter();
				}

				// Exp is recomputed only below the cap. With lv 5, lv_max 40, exp 1200 and
				// next_exp 1000, the test 1000 <= 1200 holds, so GetNextLevelExp() replaces it
				// with the table value. At the cap the server value is kept.
				if (m_Lv < m_LvMax)
				{
					if (m_NextExp == 0 || m_NextExp <= m_Exp)
					{
						m_NextExp = GetNextLevelExp();
					}
				}
			}

			// --------------------------------
			// Param attach
			void HeroineParameter()
			{
				//---------		Data			--------
				m_HeroineData = DHeroine.GetData(m_strID);
				if (null == m_HeroineData)
				{
					return;
				}
				// The setting row is looked up only when m_Rebuild is a valid index. With three
				// set IDs, m_Rebuild 2 picks the third, and m_Rebuild 3 skips the lookup.
				if (null != m_HeroineData.m_sHeroineSetID && m_Rebuild < m_HeroineData.m_sHeroineSetID.Length)
				{
					m_HeroineSettingData = DHeroineSetting.GetData(m_HeroineData.m_sHeroineSetID[m_Rebuild]);
				}
				m_strTypeID = m_HeroineData.m_sTypeID;
				m_strAtkCat = m_HeroineData.m_sAtkCat;
				// For heroines, rarity comes from the setting row, so it can vary with the rebuild
				// step; the character path reads rarity from the base row.
				m_strRarityID = m_HeroineSettingData.m_sRarityID;
				m_strOpusCatID = m_HeroineData.m_sOpusCatID;
				
				m_RarityData = DCharacterRarity.GetData(m_strRarityID);

				if (null != m_HeroineData.m_Align)
				{
					m_Alignments = new Alignment[m_HeroineData.m_Align.Length];
					for (int i = 0; i < m_Alignments.Length; ++i)
					{
						// Heroine alignments read m_sMain and m_sSub; the character path reads
						// m_sID and m_sSubID instead.
						DCharacterAlignmentData align_data = DCharacterAlignment.GetData(m_HeroineData.m_Align[i].m_sMain);
						Alignment align = new Alignment();
						if (null == align_data)
						{
							// A missing alignment row yields empty strings for both fields rather
							// than nulls.
							align.m_Align.m_strAlignAttr = align.m_Align.m_strAttrGr = "";
						}
						else
						{
							align.m_Align.m_strAlignAttr = align_data.m_sAlignAttr;
							align.m_Align.m_strAttrGr = align_data.m_sAttrGroup;
						}
						align_data = DCharacterAlignment.GetData(m_HeroineData.m_Align[i].m_sSub);
						if (null == align_data)
						{
							align.m_SubAlign.m_strAlignAttr = align.m_SubAlign.m_strAttrGr = "";
						}
						else
						{
							align.m_SubAlign.m_strAlignAttr = align_data.m_sAlignAttr;
							align.m_SubAlign.m_strAttrGr = align_data.m_sAttrGroup;
						}
						m_Alignments[i] = align;
					}
				}

				DOpusCategoryData opus_category_data = DOpusCategory.GetData(m_HeroineData.m_sOpusCatID);
				m_strOpusCategory = (null == opus_category_data) ? "" : opus_category_data.m_sOpusCategory;

				DOpusBookRegistrationData opus_book_data = DOpusBookRegistration.GetData(m_HeroineData.m_sBookID);
				m_strOpusIntroduction = (null == opus_book_data) ? "" : opus_book_data.m_sOpusIntroduction;

				DIllustratorData illustrator_data = DIllustrator.GetData(m_HeroineSettingData.m_sIllustratorID);
				m_strIllName = (null == illustrator_data) ? "" : illustrator_data.m_sIllName;

				m_lstVoiceActor = new List<string>();
				// Order follows m_sVoActID. Missing rows and empty names are skipped, so the list
				// can be shorter than the ID array.
				for (int i = 0; i < m_HeroineSettingData.m_sVoActID.Length; ++i)
				{
					DVoiceActorData voice_actor_data = DVoiceActor.GetData(m_HeroineSettingData.m_sVoActID[i]);
					if (null != voice_actor_data && "" != voice_actor_data.m_sVoiceActor)
					{
						m_lstVoiceActor.Add(voice_actor_data.m_sVoiceActor);
					}
				}
				
				// Cleared because this list is created once with the record, while the other lists
				// here are replaced with new ones.
				m_lstVoicePackID.Clear();
				var packDataList = new List<DCharacterVoicePackData>();
				//DCharacterSettingData.m_sVoPackID推し武器ボイスパックを取得
				if (!string.IsNullOrEmpty(m_HeroineSettingData.m_sVoPackID))
				{
					// A pack ID without a row is skipped. packDataList and m_lstVoicePackID
					// therefore hold the same found packs in the same order.
					DCharacterVoicePackData pack = DCharacterVoicePack.GetData(m_HeroineSettingData.m_sVoPackID);
					if (pack != null)
					{
						packDataList.Add(pack);
						m_lstVoicePackID.Add(pack.m_sID);
					}
				}
				
				//DCharacterSettingData.m_sAddVoPackID追加のボイスパックを取得
				foreach (string packId in m_HeroineSettingData.m_sAddVoPackID)
				{
					if(string.IsNullOrEmpty(packId)) continue;
					DCharacterVoicePackData pack = DCharacterVoicePack.GetData(packId);
					if (pack != null)
					{
						packDataList.Add(pack);
						m_lstVoicePackID.Add(pack.m_sID);
					}
				}
				
				//全てのDCharacterVoicePackDataに記載された音声IDをm_lstVoiceIDに格納
				var voiceIdSet = new HashSet<string>();
				// The set drops voice IDs that appear in several packs and IDs that have no voice
				// row.
				foreach (var pack in packDataList)
				{
					if (pack == null) continue;
					foreach (string voiceId in pack.m_sVoiceID)
					{
						if (DCharacterVoice.GetData(voiceId) != null)
						{
							voiceIdSet.Add(voiceId);
						}
					}
				}
				// Converting a HashSet to a list gives no guaranteed order.
				m_lstVoiceID = voiceIdSet.ToList();

				m_lstSkinData = new List<DItemSettingData>();
				foreach (string skin in m_HeroineData.m_sSkin)
				{
					DItemSettingData skin_data = DItemSetting.GetData(skin);
					if (null != skin_data)
					{
						m_lstSkinData.Add(skin_data);
					}
				}
				// Stores the count of set IDs, not the count of skins that were found.
				m_SkinBaseIndex = m_HeroineData.m_sHeroineSetID.Length;
			}

			/// <summary>
			/// Character-table counterpart of HeroineParameter. Rarity, type, kind and sex come
			/// from the base row; illustrator, voice actors and voice packs come from the setting
			/// row for m_Rebuild. It also fills peculiar names, book release condition, author and
			/// roles.
			/// </summary>
			void CharacterParameter()
			{
				//---------		Data			--------
				m_Data = DCharacter.GetData(m_strID);
				if (null == m_Data)
				{
					return;
				}
				if (null != m_Data.m_sCharaSetID && m_Rebuild < m_Data.m_sCharaSetID.Length)
				{
					m_SettingData = DCharacterSetting.GetData(m_Data.m_sCharaSetID[m_Rebuild]);
				}
				
				m_RarityData = DCharacterRarity.GetData(m_Data.m_sRarityID);
				m_TypeData = DCharacterType.GetData(m_Data.m_sTypeID);
				m_KindData = DCharacterKind.GetData(m_Data.m_sKindID);
				m_SexData = DCharacterSex.GetData(m_Data.m_sSexID);

				m_strTypeID = m_Data.m_sTypeID;
				m_strAtkCat = m_Data.m_sAtkCat;
				m_strRarityID = m_Data.m_sRarityID;
				// The category ID is taken from the row's m_sOpusCutID field.
				m_strOpusCatID = m_Data.m_sOpusCutID;

				if (null != m_Data.m_sPecID)
				{
					m_strPecNames = new string[m_Data.m_sPecID.Length];
					for (int i = 0; i < m_strPecNames.Length; ++i)
					{
						DCharacterPeculiarData peculiar_data = DCharacterPeculiar.GetData(m_Data.m_sPecID[i]);
						m_strPecNames[i] = (null != peculiar_data) ? peculiar_data.m_sPecName : "";
					}
				}

				if (null != m_Data.m_Align)
				{
					m_Alignments = new Alignment[m_Data.m_Align.Length];
					for (int i = 0; i < m_Alignments.Length; ++i)
					{
						DCharacterAlignmentData align_data = DCharacterAlignment.GetData(m_Data.m_Align[i].m_sID);
						Alignment align = new Alignment();
						if (null == align_data)
						{
							align.m_Align.m_strAlignAttr = align.m_Align.m_strAttrGr = "";
						}
						else
						{
							align.m_Align.m_strAlignAttr = align_data.m_sAlignAttr;
							align.m_Align.m_strAttrGr = align_data.m_sAttrGroup;
						}
						align_data = DCharacterAlignment.GetData(m_Data.m_Align[i].m_sSubID);
						if (null == align_data)
						{
							align.m_SubAlign.m_strAlignAttr = align.m_SubAlign.m_strAttrGr = "";
						}
						else
						{
							align.m_SubAlign.m_strAlignAttr = align_data.m_sAlignAttr;
							align.m_SubAlign.m_strAttrGr = align_data.m_sAttrGroup;
						}
						m_Alignments[i] = align;
					}
				}

				// The same book registration ID is looked up three times, for release condition,
				// introduction and author, and each lookup handles a missing row on its own.
				DOpusBookRegistrationData book_regist_data = DOpusBookRegistration.GetData(m_Data.m_sBookID);
				m_strBookRelCond = (null == book_regist_data) ? "" : book_regist_data.m_sBookRelCond;
				DOpusCategoryData opus_category_data = DOpusCategory.GetData(m_Data.m_sOpusCutID);
				m_strOpusCategory = (null == opus_category_data) ? "" : opus_category_data.m_sOpusCategory;
				DOpusBookRegistrationData opus_book_data = DOpusBookRegistration.GetData(m_Data.m_sBookID);
				m_strOpusIntroduction = (null == opus_book_data) ? "" : opus_book_data.m_sOpusIntroduction;
				DOpusBookRegistrationData author_regist_data = DOpusBookRegistration.GetData(m_Data.m_sBookID);
				if (null != author_regist_data)
				{
					// Only the first entry of m_sAuthorIDs is used.
					DAuthourData author_data = DAuthour.GetData(author_regist_data.m_sAuthorIDs[0]);
					m_strAuthor = (null == author_data) ? "" : author_data.m_sAuthor;
				}
				else
				{
					m_strAuthor = "";
				}
				
				DIllustratorData illustrator_data = DIllustrator.GetData(m_SettingData.m_sIllustratorID);
				m_strIllName = (null == illustrator_data) ? "" : illustrator_data.m_sIllName;

				m_lstVoiceActor = new List<string>();
				for (int i = 0; i < m_SettingData.m_sVoActID.Length; ++i)
				{
					DVoiceActorData voice_actor_data = DVoiceActor.GetData(m_SettingData.m_sVoActID[i]);
					if (null != voice_actor_data && "" != voice_actor_data.m_sVoiceActor)
					{
						m_lstVoiceActor.Add(voice_actor_data.m_sVoiceActor);
					}
				}

				if (null != m_Data.m_Role)
				{
					m_Roles = new Role[m_Data.m_Role.Length];
					for (int i = 0; i < m_Roles.Length; ++i)
					{
						// The role name falls back to an empty string when the role row is
						// missing.
						DCharacterRoleData role_data = DCharacterRole.GetData(m_Data.m_Role[i].m_ID);
						Role role;
						role.m_strRoleName = (null == role_data) ? "" : role_data.m_sRoleName;

						DCharacterReleaseConditionData cond = DCharacterReleaseCondition.GetData(m_Data.m_Role[i].m_RelCond);
						// With no condition row, the table still gets one zeroed point with empty
						// strings, so element 0 exists and the total is 0.
						if (null == cond)
						{
							role.m_RoleCond.m_TotalPoint = 0;
							role.m_RoleCond.m_PointTable = new Role.RoleCond.Point[1];
							for (int j = 0; j < role.m_RoleCond.m_PointTable.Length; ++j)
							{
								Role.RoleCond.Point p;
								p.m_Point = 0;
								p.m_strType = "";
								p.m_strValidate = "";
								p.m_strArg1 = "";
								p.m_strArg2 = "";
								p.m_strArg3 = "";
								p.m_strArg4 = "";
								role.m_RoleCond.m_PointTable[j] = p;
							}
						}
						else
						{
							// Otherwise each condition entry is copied field by field into a
							// Point, in the row's order.
							role.m_RoleCond.m_TotalPoint = cond.m_iTotalPoint;
							role.m_RoleCond.m_PointTable = new Role.RoleCond.Point[cond.m_Cond.Length];
							for (int j = 0; j < role.m_RoleCond.m_PointTable.Length; ++j)
							{
								DCharacterReleaseConditionData.CCond cond_point = cond.m_Cond[j];
								Role.RoleCond.Point p;
								p.m_Point = cond_point.m_iPoint;
								p.m_strType = cond_point.m_sType;
								p.m_strValidate = cond_point.m_sValidate;
								p.m_strArg1 = cond_point.m_sArg1;
								p.m_strArg2 = cond_point.m_sArg2;
								p.m_strArg3 = cond_point.m_sArg3;
								p.m_strArg4 = cond_point.m_sArg4;
								role.m_RoleCond.m_PointTable[j] = p;
							}
						}

						m_Roles[i] = role;
					}
				}
				
				m_lstVoicePackID.Clear();
				var packDataList = new List<DCharacterVoicePackData>();
				//DCharacterSettingData.m_sVoPackID推し武器ボイスパックを取得
				if (!string.IsNullOrEmpty(m_SettingData.m_sVoPackID))
				{
					DCharacterVoicePackData pack = DCharacterVoicePack.GetData(m_SettingData.m_sVoPackID);
					if (pack != null)
					{
						packDataList.Add(pack);
						m_lstVoicePackID.Add(pack.m_sID);
					}
				}
				
				//DCharacterSettingData.m_sAddVoPackID追加のボイスパックを取得
				foreach (string packId in m_SettingData.m_sAddVoPackID)
				{
					if(string.IsNullOrEmpty(packId)) continue;
					DCharacterVoicePackData pack = DCharacterVoicePack.GetData(packId);
					if (pack != null)
					{
						packDataList.Add(pack);
						m_lstVoicePackID.Add(pack.m_sID);
					}
				}
				
				//全てのDCharacterVoicePackDataに記載された音声IDをm_lstVoiceIDに格納
				var voiceIdSet = new HashSet<string>();
				foreach (var pack in packDataList)
				{
					// Every pack in this list was found in the table, since misses were never
					// added.
					foreach (string voiceId in pack.m_sVoiceID)
					{
						if (DCharacterVoice.GetData(voiceId) != null)
						{
							voiceIdSet.Add(voiceId);
						}
					}
				}
				m_lstVoiceID = voiceIdSet.ToList();

				m_lstSkinData = new List<DItemSettingData>();
				foreach (string skin in m_Data.m_sSkin)
				{
					DItemSettingData skin_data = DItemSetting.GetData(skin);
					if (null != skin_data)
					{
						m_lstSkinData.Add(skin_data);
					}
				}
				// The set-ID count, matching the heroine path's use of m_sHeroineSetID.
				m_SkinBaseIndex = m_Data.m_sCharaSetID.Length;
				
			}

			
			/// <summary>
			/// Returns the five base caps in the order HP, physical attack, physical defense,
			/// special attack, special defense. CalcParam pairs these by index with GetExMaxParamF
			/// and the m_Current fields.
			/// </summary>
			public float[] GetMaxParamF()
			{
				if (0 != m_Heroine)
				{
					return new float[] {m_HeroineData.m_iHpMax,
						m_HeroineData.m_iPhyAtkMax, m_HeroineData.m_iPhyDefMax,
						m_HeroineData.m_iSpeAtkMax, m_HeroineData.m_iSpeDefMax};
				}
				return new float[] {m_Data.m_iHpMax,
					m_Data.m_iPhyAtkMax, m_Data.m_iPhyDefMax,
					m_Data.m_iSpeAtkMax, m_Data.m_iSpeDefMax};
			}
			/// <summary>
			/// Heroines get five zeros here; characters get their EX caps in the same stat order.
			/// </summary>
			public float[] GetExMaxParamF()
			{
				if (0 != m_Heroine)
				{
					return new float[] { 0, 0, 0, 0, 0 };
				}
				return new float[] {m_Data.m_iExHpMax,
					m_Data.m_iExPhyAtkMax, m_Data.m_iExPhyDefMax,
					m_Data.m_iExSpeAtkMax, m_Data.m_iExSpeDefMax};
			}

			/// <summary>
			/// 各種パラメーターを計算する。
			/// </summary>
			public void CalcParam()
			{
				int ex_lv = m_ExLv;
				float[] pa_max = GetExMaxParamF();
				float[] param_max = GetMaxParamF();
				float[] param = new float[5];
				
				// The curve ID comes from m_sGrowtCrv for heroines and from m_sGrowtCrvID for
				// characters. The EX curve is the one the base curve names.
				DCharacterGrowthCurveData growtcrv_data	= DCharacterGrowthCurve.GetData((m_Heroine != 0) ? m_HeroineData.m_sGrowtCrv : m_Data.m_sGrowtCrvID);
				DCharacterGrowthCurveData ex_growtcrv_data = DCharacterGrowthCurve.GetData(growtcrv_data.m_sExGrowtCrvID);

				// m_Lv counts from 1, so level 1 reads element 0. m_Lv must be at least 1 and no
				// greater than the curve length.
				float growth = growtcrv_data.m_pGrowthCurve[m_Lv - 1];
				// While m_ExLv is zero the EX term is 0, leaving only max * growth.
				float ex = 0 < ex_lv ? ex_growtcrv_data.m_pGrowthCurve[m_Lv - 1] : 0;

				for( int i = 0; i < param.Length; ++i )
				{	//	EXパラメータに上限値を設ける。
					param[i] = ( pa_max[i] - param_max[i] ) * ex + param_max[i] * growth;
				}

				m_CurrentHpMax		= ( int )param[ 0 ];
				m_CurrentPhyAtkMax	= ( int )param[ 1 ];
				m_CurrentPhyDefMax	= ( int )param[ 2 ];
				m_CurrentSpeAtkMax	= ( int )param[ 3 ];
				m_CurrentSpeDefMax	= ( int )param[ 4 ];
			}

			/// <summary>
			/// EX強化回数
			/// </summary>
			public int GetExRebuildCount()
			{
				int ex_rebuild_count = 0;

				//	限界突破が満開状態（最大限界突破状態）かどうか
				if( m_Rebuild == m_RebuildMax )
				{
					// The last element of m_iRebuildMaxLevel is the cap after the final rebuild.
					int		max_rebuild_lv	= m_RarityData.m_iRebuildMaxLevel[ m_RarityData.m_iRebuildMaxLevel.Length - 1 ];

					//	開花状態の時、限界突破上限から開花状態でレベル上げした数の半分から再計算する。
					ex_rebuild_count = ( m_Lv - max_rebuild_lv ) / 2;
					if( ex_rebuild_count < 0 )
					{
						ex_rebuild_count = 0;
					}
				}

				return ex_rebuild_count;
			}


			/// <summary>
			/// 与えられた現在のレベルからその次のレベルまで上げるのに必要なExp
			/// 与えられていない場合は、自身の現在のレベルから
			/// </summary>
			public long GetNextLevelExp(int now_level = -1)
			{
				if (-1 == now_level)
				{
					now_level = m_Lv;
				}
				if (m_LvMax == now_level)
				{
					return 0;
				}

				if (1 == m_Heroine)
				{
					DHeroineLevelData heroine_level_data = DHeroineLevel.GetData((now_level + 1).ToString());
					if (null != heroine_level_data)
					{
						return heroine_level_data.m_lReqExp;
					}
					return 0;
				}
				else
				{
					DCharacterExpData exp_data = DCharacterExp.GetData(m_Data.m_sCharaExpID);
					if (exp_data.m_lExp.Length <= now_level)	{	return 0;	}

					return exp_data.m_lExp[now_level];
				}
			}

			/// <summary>
			/// 与えられたレベルに行くまでに必要だったCalc
			/// </summary>
			public long GetNowLevelExp(int now_level = -1)
			{
				if( -1 == now_level )
				{	now_level = m_Lv;   }

				if (1 == m_Heroine)
				{
					DHeroineLevelData heroine_level_data = DHeroineLevel.GetData(now_level.ToString());
					if (null != heroine_level_data)
					{
						return heroine_level_data.m_lReqExp;
					}
					return 0;
				}
				else
				{
					DCharacterExpData exp_data = DCharacterExp.GetData(m_Data.m_sCharaExpID);
					if (now_level <= 0 || exp_data.m_lExp.Length < now_level) { return 0; }

					return exp_data.m_lExp[now_level - 1];
				}
			}
			
			/// <summary>
			/// Pairs each resolved skin row with whether the global possession list holds an item
			/// of the same ID, found by a linear search per skin.
			/// </summary>
			public List<CSkinInfo> GetSkinInfo()
			{
				List<CSkinInfo> skin_info = new List<CSkinInfo>();

				foreach (DItemSettingData skin_data in m_lstSkinData)
				{
					CPossessionItem item = CGameWork.m_PossessionItems.Find(a => a.m_Data.m_sID == skin_data.m_sID);
					skin_info.Add(new CSkinInfo(skin_data, (null != item)));
				}

				return skin_info;
			}
			
			/// <summary>
			/// Writes the keys the JSON constructor reads, so the result can be parsed back. Skill
			/// lists go through each skill's own Get, and rs and ss become empty dictionaries when
			/// null.
			/// </summary>
			public Dictionary<string, object> Get()
			{
				Dictionary<string, object> json = new Dictionary<string, object>();
				json.Add("player_id"				, m_PlayerID);
				json.Add("possession_id"			, m_PossessionID);
				json.Add("character_id"				, m_strID);
				json.Add("heroine"					, m_Heroine);
				json.Add("exp"						, m_Exp);
				json.Add("int_exp"					, m_IntExp);
				json.Add("obtain"					, m_Obtain);
				json.Add("enhanced_hp"				, m_EnhancedHp);
				json.Add("enhanced_phy_atk"			, m_EnhancedPhyAtk);
				json.Add("enhanced_phy_def"			, m_EnhancedPhyDef);
				json.Add("enhanced_spe_atk"			, m_EnhancedSpeAtk);
				json.Add("enhanced_spe_def"			, m_EnhancedSpeDef);
				json.Add("intimacy_hp"				, m_IntimacyHp);
				json.Add("intimacy_phy_atk"			, m_IntimacyPhyAtk);
				json.Add("intimacy_phy_def"			, m_IntimacyPhyDef);
				json.Add("intimacy_spe_atk"			, m_IntimacySpeAtk);
				json.Add("intimacy_spe_def"			, m_IntimacySpeDef);
				json.Add("book_datetime"			, m_strBookDatetime);
				json.Add("lv"						, m_Lv);
				json.Add("lv_max"					, m_LvMax);
				json.Add("next_exp"					, m_NextExp);
				json.Add("rebuild"					, m_Rebuild);
				json.Add("rebuild_max"				, m_RebuildMax);
				json.Add("rebuild_cost"				, m_RebuildCost);
				json.Add("ex_lv"					, m_ExLv);
				json.Add("ex_lv_max"				, m_ExLvMax);
				json.Add("rebuild_ex_material"		, m_strRebuildExMaterial);
				json.Add("rebuild_ex_cost"			, m_RebuildExCost);
				json.Add("intimacy"					, m_Intimacy);
				json.Add("current_hp_max"			, m_CurrentHpMax);
				json.Add("current_phy_atk"			, m_CurrentPhyAtkMax);
				json.Add("current_phy_def"			, m_CurrentPhyDefMax);
				json.Add("current_spe_atk"			, m_CurrentSpeAtkMax);
				json.Add("current_spe_def"			, m_CurrentSpeDefMax);
				json.Add("battle_image"				, m_BattleCharacter);
				json.Add("panel_image"				, m_CharacterPanel);
				json.Add("thumbnail_image"			, m_CharacterThumbnail);
				json.Add("official_member"			, m_bOfficialMember);

				List<object> ps_list = new List<object>();
				json.Add("ps", ps_list);
				foreach (CPassiveSkill pskill in m_lstPSkill)
				{
					ps_list.Add(pskill.Get());
				}

				List<object> as_list = new List<object>();
				json.Add("as", as_list);
				foreach (CActiveSkill askill in m_lstASkill)
				{
					as_list.Add(askill.Get());
				}

				if( null == m_RSkill )
				{
					json.Add( "rs", new Dictionary<string, object>() );
				}
				else
				{
					json.Add( "rs", m_RSkill.Get() );
				}

				if( null == m_SSkill )
				{
					json.Add( "ss", new Dictionary<string, object>() );
				}
				else
				{
					json.Add( "ss", m_SSkill.Get() );
				}

				return json;
			}

			/// <summary>
			/// ボイスのリリース状態
			/// </summary>
			public class CVoiceRelease
			{
				public string m_strID;
				public bool m_bRelease;
				public DCharacterVoiceData m_Data;
				public int m_CategoryPriority;

				public CVoiceRelease(JsonNode i_Json)
				{
					m_strID = i_Json.GetString("voice_id");
					m_bRelease = i_Json.GetBool("released");
					m_Data = DCharacterVoice.GetData(m_strID);
					var categoryList = (m_Data != null) ? DCharacterVoiceCategoryList.GetData(m_Data.m_sCategory) : null;
					m_CategoryPriority = (categoryList != null ? categoryList.m_iDispPriority : 999);
				}

				/// <summary>
				/// Each Is* check compares m_Data.m_sDispCategory with a fixed literal, so it needs
				/// a voice row to exist.
				/// </summary>
				public bool IsHome()
				{
					return m_Data.m_sDispCategory == "ホーム";
				}		

				public bool IsBattle()
				{
					return m_Data.m_sDispCategory == "バトル";
				}

				public bool IsEnhance()
				{
					return m_Data.m_sDispCategory == "強化";
				}

				public bool IsOther()
				{
					return m_Data.m_sDispCategory == "その他";
				}
			}
			
			/// <summary>
			/// A skin's item setting row together with whether the player owns that item.
			/// </summary>
			public class CSkinInfo
			{
				public DItemSettingData m_Data;
				public bool m_bPossession;

				public CSkinInfo(DItemSettingData data, bool b_possession)
				{
					m_Data = data;
					m_bPossession = b_possession;
				}
			}
			
			/// <summary>
			/// Server info class
			/// </summary>
			public class CPassiveSkill
			{
				public string m_strSkillID;
				public int[] m_Enh;
				public string[] m_SkillCandidates;
				public bool m_bReleased;
				public bool m_bVisible;
				public DSkillSettingData m_Data;

				public CPassiveSkill(JsonNode json)
				{
					m_strSkillID = json.GetString("skill_group_id");
					// When the enh node's GetType reports Int64, the value is wrapped in a
					// one-element array; otherwise the node is read as a list.
					if (json["enh"].GetType() == typeof(System.Int64))
					{
						m_Enh = new int[1];
						m_Enh[0] =json["enh"].GetInt();
					}
					else
					{
						m_Enh = new int[json.GetListCount("enh")];
						JsonNode enh_node = json["enh"];
						for (int i = 0; i < m_Enh.Length; ++i)
						{
							m_Enh[i] = enh_node[i].GetInt();
						}
					}
					// Candidate IDs keep their JSON order. IsOverWrite uses one index into both
					// this array and m_Enh.
					m_SkillCandidates = new string[json.GetListCount("skill_candidate")];
					JsonNode sc_node = json["skill_candidate"];
					for (int i = 0; i < m_SkillCandidates.Length; ++i)
					{
						m_SkillCandidates[i] = sc_node[i].GetString();
					}
					m_bReleased = json.GetBool("released");
					m_bVisible = json.GetBool("visible");
					m_Data = DSkillSetting.GetData(m_strSkillID);
				}

				/// <summary>
				/// Constructor used by CreateParam from master data. It leaves m_Enh and
				/// m_SkillCandidates null and m_bVisible false.
				/// </summary>
				public CPassiveSkill(string str_skill_id, bool b_released)
				{
					m_strSkillID = str_skill_id;
					m_Enh = null;
					m_SkillCandidates = null;
					m_bReleased = b_released;
					m_bVisible = false;
					m_Data = DSkillSetting.GetData(m_strSkillID);
				}

				/// <summary>
				/// Returns true when the candidate at i_Index has a setting row and either that row
				/// names an overwrite ID or the enhancement count at that index is above zero. With
				/// no candidates or no row it returns false. i_Index must be valid for both arrays.
				/// </summary>
				public bool IsOverWrite(int i_Index = 0)
				{
					if (0 == m_SkillCandidates.Length) { return false; }

					DSkillSettingData data = DSkillSetting.GetData(m_SkillCandidates[i_Index]);
					if (null != data)
					{
						if (!string.IsNullOrEmpty(data.m_sOverWriteID) || m_Enh[i_Index] > 0)
						{
							return true;
						}
					}

					return false;
				}

				/// <summary>
				/// The arrays are copied into lists under the same keys the constructor reads.
				/// </summary>
				public Dictionary<string, object> Get()
				{
					Dictionary<string, object> json = new Dictionary<string, object>();
					json.Add("skill_group_id", m_strSkillID);
					List<int> l_enh = new List<int>();
					json.Add("enh", l_enh);
					foreach (int ie in m_Enh)
					{
						l_enh.Add(ie);
					}
					List<string> l_sc = new List<string>();
					json.Add("skill_candidate", l_sc);
					foreach (string ssc in m_SkillCandidates)
					{
						l_sc.Add(ssc);
					}
					json.Add("released", m_bReleased);
					json.Add("visible", m_bVisible);

					return json;
				}
			}

			public class CActiveSkill
			{
				public string m_strSkillID;
				public int m_Lv;
				public int[] m_Enh;
				public string[] m_SkillCandidates;
				public bool m_bReleased;
				public DSkillSettingData m_Data;

				public CActiveSkill(JsonNode json)
				{
					m_strSkillID = json.GetString("skill_group_id");
					m_Lv = json.GetInt("lv");
					if (json["enh"].GetType() == typeof(System.Int64))
					{
						m_Enh = new int[1];
						m_Enh[0] =json["enh"].GetInt();
					}
					else
					{
						m_Enh = new int[json.GetListCount("enh")];
						JsonNode enh_node = json["enh"];
						for (int i = 0; i < m_Enh.Length; ++i)
						{
							m_Enh[i] = enh_node[i].GetInt();
						}
					}
					m_SkillCandidates = new string[json.GetListCount("skill_candidate")];
					JsonNode sc_node = json["skill_candidate"];
					for (int i = 0; i < m_SkillCandidates.Length; ++i)
					{
						m_SkillCandidates[i] = sc_node[i].GetString();
					}
					m_bReleased = json.GetBool("released");
					// The setting key is the group ID plus _lv and the level padded to two digits,
					// so group X at level 3 becomes X_lv03.
					m_Data = DSkillSetting.GetData(m_strSkillID + "_lv" + m_Lv.ToString("00"));
				}

				public CActiveSkill(string str_skill_id, bool b_released)
				{
					m_strSkillID = str_skill_id;
					m_Lv = 1;
					m_Enh = null;
					m_SkillCandidates = null;
					m_bReleased = b_released;
					m_Data = DSkillSetting.GetData(m_strSkillID + "_lv" + m_Lv.ToString("00"));
				}

				public bool IsOverWrite(int i_Index = 0)
				{
					if (0 == m_SkillCandidates.Length) { return false; }

					DSkillSettingData data = DSkillSetting.GetData(m_SkillCandidates[i_Index]);
					if (null != data)
					{
						if (!string.IsNullOrEmpty(data.m_sOverWriteID) || m_Enh[i_Index] > 0)
						{
							return true;
						}
					}

					return false;
				}

				public Dictionary<string, object> Get()
				{
					Dictionary<string, object> json = new Dictionary<string, object>();
					json.Add("skill_group_id", m_strSkillID);
					json.Add("lv", m_Lv);
					List<int> l_enh = new List<int>();
					json.Add("enh", l_enh);
					foreach (int ie in m_Enh)
					{
						l_enh.Add(ie);
					}
					List<string> l_sc = new List<string>();
					json.Add("skill_candidate", l_sc);
					foreach (string ssc in m_SkillCandidates)
					{
						l_sc.Add(ssc);
					}
					json.Add("released", m_bReleased);

					return json;
				}
			}

			/// <summary>
			/// // 回転スキル。
			///  rotation skill class
			/// </summary>
			public class CRotateSkill
			{
				public string m_strSkillID;
				public int m_Lv;
				public int[] m_Enh;
				public string[] m_SkillCandidates;
				public DSkillSettingData m_Data;

				public CRotateSkill(JsonNode json)
				{
					m_strSkillID = json.GetString("skill_group_id");
					m_Lv = json.GetInt("lv");
					if (json["enh"].GetType() == typeof(System.Int64))
					{
						m_Enh = new int[1];
						m_Enh[0] =json["enh"].GetInt();
					}
					else
					{
						m_Enh = new int[json.GetListCount("enh")];
						JsonNode enh_node = json["enh"];
						for (int i = 0; i < m_Enh.Length; ++i)
						{
							m_Enh[i] = enh_node[i].GetInt();
						}
					}
					m_SkillCandidates = new string[json.GetListCount("skill_candidate")];
					JsonNode sc_node = json["skill_candidate"];
					for (int i = 0; i < m_SkillCandidates.Length; ++i)
					{
						m_SkillCandidates[i] = sc_node[i].GetString();
					}
					m_Data = DSkillSetting.GetData(m_strSkillID + "_lv" + m_Lv.ToString("00"));
				}

				public CRotateSkill(string str_skill_id)
				{
					m_strSkillID = str_skill_id;
					m_Lv = 1;
					m_Enh = null;
					m_SkillCandidates = null;
					m_Data = DSkillSetting.GetData(m_strSkillID + "_lv" + m_Lv.ToString("00"));
				}

				public bool IsOverWrite(int i_Index = 0)
				{
					// Same rule as the passive version; here the empty case is written as a length
					// below one.
					if (m_SkillCandidates.Length < 1) { return false; }

					DSkillSettingData data = DSkillSetting.GetData(m_SkillCandidates[i_Index]);
					if (null != data)
					{
						if (!string.IsNullOrEmpty(data.m_sOverWriteID) || m_Enh[i_Index] > 0)
						{
							return true;
						}
					}

					return false;
				}

				public Dictionary<string, object> Get()
				{
					Dictionary<string, object> json = new Dictionary<string, object>();
					json.Add("skill_group_id", m_strSkillID);
					json.Add("lv", m_Lv);
					List<int> l_enh = new List<int>();
					json.Add("enh", l_enh);
					foreach (int ie in m_Enh)
					{
						l_enh.Add(ie);
					}
					List<string> l_sc = new List<string>();
					json.Add("skill_candidate", l_sc);
					foreach (string ssc in m_SkillCandidates)
					{
						l_sc.Add(ssc);
					}

					return json;
				}
			}

			/// <summary>
			/// Special skill class
			/// </summary>
			public class CSpecialSkill
			{
				public string m_strSkillID;
				public int m_Lv;
				public int[] m_Enh;
				public string[] m_SkillCandidates;
				public int m_SpCharge;
				public DSkillSettingData m_Data;

				public CSpecialSkill(JsonNode json)
				{
					m_strSkillID = json.GetString("skill_group_id");
					m_Lv = json.GetInt("lv");
					if (json["enh"].GetType() == typeof(System.Int64))
					{
						m_Enh = new int[1];
						m_Enh[0] =json["enh"].GetInt();
					}
					else
					{
						m_Enh = new int[json.GetListCount("enh")];
						JsonNode enh_node = json["enh"];
						for (int i = 0; i < m_Enh.Length; ++i)
						{
							m_Enh[i] = enh_node[i].GetInt();
						}
					}
					m_SkillCandidates = new string[json.GetListCount("skill_candidate")];
					JsonNode sc_node = json["skill_candidate"];
					for (int i = 0; i < m_SkillCandidates.Length; ++i)
					{
						m_SkillCandidates[i] = sc_node[i].GetString();
					}
					m_Data = DSkillSetting.GetData(m_strSkillID + "_lv" + m_Lv.ToString("00"));
					// The SP charge comes from the level row and is 0 when that row is missing.
					m_SpCharge = (null == m_Data) ? 0 : m_Data.m_iSP;
				}

				public CSpecialSkill(string str_skill_id)
				{
					m_strSkillID = str_skill_id;
					m_Lv = 1;
					m_Enh = null;
					m_SkillCandidates = null;
					m_Data = DSkillSetting.GetData(m_strSkillID + "_lv" + m_Lv.ToString("00"));
					m_SpCharge = (null == m_Data) ? 0 : m_Data.m_iSP;
				}

				public bool IsOverWrite(int i_Index = 0)
				{
					if (0 == m_SkillCandidates.Length) { return false; }

					DSkillSettingData data = DSkillSetting.GetData(m_SkillCandidates[i_Index]);
					if (null != data)
					{
						if (!string.IsNullOrEmpty(data.m_sOverWriteID) || m_Enh[i_Index] > 0)
						{
							return true;
						}
					}

					return false;
				}

				public Dictionary<string, object> Get()
				{
					Dictionary<string, object> json = new Dictionary<string, object>();
					json.Add("skill_group_id", m_strSkillID);
					json.Add("lv", m_Lv);
					List<int> l_enh = new List<int>();
					json.Add("enh", l_enh);
					foreach (int ie in m_Enh)
					{
						l_enh.Add(ie);
					}
					List<string> l_sc = new List<string>();
					json.Add("skill_candidate", l_sc);
					foreach (string ssc in m_SkillCandidates)
					{
						l_sc.Add(ssc);
					}

					return json;
				}
			}

			/// <summary>
			/// コンビネーションスキル。
			/// </summary>
			public class CCombinationSkill
			{
				public string[] m_strSkillID;
				public DSkillCombinationLevelGroupData[] m_Data;

				/// <summary>
				/// Expects an array of IDs. An empty array leaves both fields null rather than
				/// empty; otherwise each ID is resolved to a level-group row at the same index.
				/// </summary>
				public CCombinationSkill( JsonNode json )
				{
					int length = json.Count;
					m_strSkillID = ( 0 == length ) ? null : new string[ length ];
					m_Data = ( 0 == length ) ? null : new DSkillCombinationLevelGroupData[ length ];

					for( int i = 0; i < length; ++i )
					{
						m_strSkillID[ i ] = json[ i ].GetString();
						m_Data[ i ] = DSkillCombinationLevelGroup.GetData( m_strSkillID[ i ] );
					}
				}	//	CCombinationSkill( JsonNode json )
			}	//	public class CCombinationSkill

			// [Skill::End]
			// --------------------------------

			//		----------------
			// [Common::End]
			//----------------
			//		----------------
			//	[Character]
			//----------------

			/// <summary>
			/// 適正ネーム１つ分
			/// </summary>
			public struct Alignment
			{
				public Align m_Align;
				public Align m_SubAlign;

				public struct Align
				{
					public string m_strAlignAttr;
					public string m_strAttrGr;
				}
			}

			/// <summary>
			/// Role data struct
			/// </summary>
			public struct Role
			{
				public string m_strRoleName;
				public RoleCond m_RoleCond;

				public struct RoleCond
				{
					public int m_TotalPoint;
					public Point[] m_PointTable;

					public struct Point
					{
						public int m_Point;
						public string m_strType;
						public string m_strValidate;
						public string m_strArg1;
						public string m_strArg2;
						public string m_strArg3;
						public string m_strArg4;
					}
				}
			}
			// [Character::End]
		}

		//--------------		Parameters		------------------------------------------------
		public static void Set(JsonNode json_characters)
		{
			m_lstParam.Clear();

			// Param set
			foreach (JsonNode character_node in json_characters)
			{
				if (null == character_node)
				{
					return;
				}

				// Parameter class new & set
				CParameter prm = new CParameter(character_node);
				m_lstParam.Add(prm);
			}
		}

		/// <summary>
		/// Parses one node and passes it to Add(CParameter), so the replace-or-append rule applies.
		/// </summary>
		public static void Add(JsonNode json_characters)
		{
			Add(new CParameter(json_characters));
		}
		/// <summary>
		/// An entry with the same possession ID is replaced in place and keeps its position; the
		/// record is appended only when nothing matches.
		/// </summary>
		public static void Add(CParameter param)
		{
			if (!UpdateParameter(param))
			{
				m_lstParam.Add(param);
			}
		}

		// Parameter get from master char id
		public static CParameter Get(string str_id)
		{
			foreach (CParameter param in m_lstParam)
			{
				if (param.m_strID == str_id)
				{
					return param;
				}
			}

			return null;
		}

		// Parameter get from possession id
		public static CParameter Get_ByPossID(string poss_id)
		{
			foreach (CParameter param in m_lstParam)
			{
				if (param.m_PossessionID == poss_id)
				{
					return param;
				}
			}

			return null;
		}

		// Parameter get from index number
		public static CParameter Get(int index)
		{
			if (m_lstParam.Count > index)
			{
				return m_lstParam[index];
			}
			return null;
		}

		/// <summary>
		/// Returns the first record whose m_Heroine is nonzero, or null if there is none.
		/// </summary>
		public static CParameter GetHeroine()
		{
			return m_lstParam.Find(a => a.m_Heroine != 0);
		}

		// Parameter update
		public static bool UpdateParameter(CParameter new_param)
		{
			bool b_update = false;
			for (int i = 0; i < m_lstParam.Count; ++i)
			{
				var param = m_lstParam[i];
				if (param.m_PossessionID == new_param.m_PossessionID)
				{
					param = new_param;
					m_lstParam[i] = param;
					b_update = true;
					break;
				}
			}
			return b_update;
		}

		/// <summary>
		/// Builds a fresh level-1, rebuild-0 record. m_Lv, m_Rebuild and m_LvMax are set before
		/// GetNextLevelExp and CalcParam because both read them. Skills are then taken from the
		/// master lists.
		/// </summary>
		public static CParameter CreateParam(string str_id, int heroine = 0)
		{
			CParameter param = new CParameter(str_id, heroine);
			
			param.m_Lv = 1;
			param.m_Rebuild = 0;
			// The first rebuild cap becomes the starting level cap: m_iRebuildMaxLevel {20, 40,
			// 60} gives 20.
			param.m_LvMax = param.m_RarityData.m_iRebuildMaxLevel[param.m_Rebuild];
			param.m_Exp = 0;
			param.m_NextExp = param.GetNextLevelExp();
			// Three set IDs give m_RebuildMax 2, the highest index that m_Rebuild can use into
			// that array.
			param.m_RebuildMax = param.m_Data.m_sCharaSetID.Length - 1;
			param.m_ExLv = 0;
			param.CalcParam();
			param.m_EnhancedSpeDef = param.m_EnhancedSpeAtk = param.m_EnhancedPhyDef = param.m_EnhancedPhyAtk = param.m_EnhancedHp = 0;
			param.m_IntExp		= 0;
			param.m_Intimacy	= 0;
			
			param.m_lstPSkill = new List<CParameter.CPassiveSkill>();
			foreach (var pskill in param.m_Data.m_PSkill)
			{
				// Entries with an empty ID are skipped. A skill starts released when its
				// release-condition string is empty.
				if (pskill.m_ID.Length == 0)
				{
					continue;
				}

				param.m_lstPSkill.Add(new CParameter.CPassiveSkill(pskill.m_ID, 0 == pskill.m_RelCond.Length));
			}
			param.m_lstASkill = new List<CParameter.CActiveSkill>();
			foreach (var askill in param.m_Data.m_ASkill)
			{
				if (askill.m_ID.Length == 0)
				{
					continue;
				}
				param.m_lstASkill.Add(new CParameter.CActiveSkill(askill.m_ID, 0 == askill.m_RelCond.Length));
			}
			// Rotate and special skills start at level 1 with the _lv01 setting row.
			param.m_RSkill = new CParameter.CRotateSkill(param.m_Data.m_sRSkillID);
			param.m_SSkill = new CParameter.CSpecialSkill(param.m_Data.m_sSpSkillID);
			
			return param;
		}
	}
}
