/*
 * Defines item possession limits, the item setting master and the item reward master, plus
 * reward-row helpers that resolve a reward to its icon, name, owned count, cap and result-screen
 * order. DItemReward.Initialize turns each JSON element into a DItemRewardData, records its array
 * position and derives its RewardType from whichever ID field is filled. Each helper then switches
 * on that type and fetches the linked row from the matching master (item settings, characters,
 * fragments, illusion stones, quests, missions). Those masters must already be loaded, because the
 * helpers look rows up at call time rather than caching them.
 */
namespace Galvarex.MD
{
	public static class DItemDefine 
	{
		//報酬画像種類
		public static readonly string REWARD_DISP_TC 	= "tc";		//トレジャーチェスト
		public static readonly string REWARD_DISP_UNIT 	= "reward_unit";	//汎用リザルト画像

		/// <summary>
		/// アイテムカテゴリー別の所持上限数を返す
		/// </summary>
		/// <param name="str_category_select">アイテムカテゴリー(セレクト)</param>
		/// <returns>所持上限数</returns>
		public static long GetLimit(string str_category_select)
		{
			// Each known category picks a constant-table key and a fallback value handed to
			// GetInteger; for "skin" the key is player_skin_possession_max with fallback 1. An
			// unlisted category keeps lDefault at 0.
			string strKey = "";
			long lDefault = 0;
			switch (str_category_select)
			{
				case "chara_exp":
					strKey = "player_exp_item_possession_max";
					lDefault = 99999;
					break;
				case "para_rfc":
					strKey = "player_para_item_possession_max";
					lDefault = 99999;
					break;
				case "enh_reb":
					strKey = "player_material_possession_max";
					lDefault = 99999;
					break;
				case "ex_reb":
					strKey = "player_ex_material_possession_max";
					lDefault = 99999;
					break;
				case "ex_epuip_matl":
					strKey = "player_ue_material_possession_max";
					lDefault = 99999;
					break;
				case "ap_rcvr":
					strKey = "player_ap_item_possession_max";
					lDefault = 99999;
					break;
				case "event_matl":
					strKey = "player_ev_material_possession_max";
					lDefault = 999999999;
					break;
				case "gacha_ticket":
					strKey = "player_analysis_ticket_possession_max";
					lDefault = 9999;
					break;
				case "skin":
					strKey = "player_skin_possession_max";
					lDefault = 1;
					break;
				case "exchg_ticket":
					strKey = "player_exchg_possession_max";
					lDefault = 999999;
					break;
				case "quest_item":
					strKey = "player_quest_possession_max";
					lDefault = 99999;
					break;
				case "search_item":
					strKey = "player_search_possession_max";
					lDefault = 99999;
					break;
				case "rel_item":
					strKey = "player_rel_possession_max";
					lDefault = 2;
					break;
				case "op":
					strKey = "player_op_possession_max";
					lDefault = 999999999999;
					break;
				case "fp":
					strKey = "player_fp_possession_max";
					lDefault = 999999999;
					break;
			}
			// If no constant row is found, the result is 0 rather than lDefault, so the fallback
			// only comes into play once a row exists.
			DConstDefData constData = DConstDef.GetData(strKey);
			if (constData != null)
				return constData.GetInteger(lDefault);
			return 0;
		}
	}

	/// <summary>
	/// アイテム設定マスターデータ
	/// </summary>
	public class DItemSettingData : CMasterDataBase
	{
		public string		m_sName				;	// アイテム表示名
		public string		m_sInfo				;	// アイテム説明
		public string		m_sIcon			;	// アイテム画像
		public string		m_sIconTypeSelect		;	// アイテム画像種別(セレクト)
		public string		m_sRarityID			;	// アイテムレアリティID
		public string		m_sCategorySelect		;	// アイテムカテゴリー(セレクト)
		public string		m_sCharaTypeSelect	;	// アイテム従者カテゴリー(セレクト)
		public string		m_sApplyParamSelect	;	// 強化素材カテゴリー(セレクト)
		public int			m_iQty				;	// 所持枠使用量
		public float		m_pPct				;	// 上昇ボーナス効率UP（％）
		public int			m_iMinUse			;	// 最低使用数
		public int			m_iMaxUse			;	// 一度に使用できる最大数
		public string		m_sSkinSetID			;	// スキン設定ID
		public int			m_iExpirationDays		;	// 交換チケットの有効期間（日） ※-1は無期限
		public string 		m_sExpirationDate 	;	// 有効期間（特定の日付で切れる場合はここに入れこみ）
		public string		m_sDispSD				;	// 配布開始日時
		public string		m_sDispED				;	// 配布終了日時
	};

	/// <summary>
	/// アイテム設定マスター
	/// </summary>
	public class DItemSetting : CMasterRoot
	{
		/// <summary>
		/// データ格納データベース
		/// </summary>
		private	System.Collections.Generic.Dictionary<string , DItemSettingData>	m_Data	= new System.Collections.Generic.Dictionary<string , DItemSettingData>();

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="i_JsonNode">Json情報.</param>
		public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
		{
			// データ書き出し
			m_Data.Clear();
			for (int num = i_JsonNode.Count,i =0; i < num; ++i)
			{
				DItemSettingData data = DataInit(i_JsonNode[i]);
				// Add throws on a repeated m_sID, leaving the rows read before it in place.
				m_Data.Add(data.m_sID, data);
			}
		}
		
		/// <summary>
		/// アイテム設定マスターデータ情報初期化処理
		/// </summary>
		/// <returns>初期化データ情報</returns>
		/// <param name="i_JsonNode">Json情報.</param>
		private DItemSettingData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
		{
			DItemSettingData data 		= new DItemSettingData();
			SelbeDex.Json.JsonNode jsonNode 	= i_JsonNode;

			data.LoadBase(jsonNode);
			data.m_sName				= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "item_name");
			data.m_sInfo				= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "item_info");
			data.m_sIcon			= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "item_icon");
			data.m_sIconTypeSelect			= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "item_icon_type_slct");
			data.m_sRarityID			= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "item_rarity_id");
			// This category string is what GetMax and GetResultSortRank switch on for item
			// rewards.
			data.m_sCategorySelect			= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "item_cat_slct");
			data.m_sCharaTypeSelect		= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "chara_type_slct");
			data.m_sApplyParamSelect		= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "apply_param_slct");
			data.m_iQty					= SelbeDex.CJsonNodeCtr.GetInt(jsonNode	, "qty");
			data.m_pPct					= SelbeDex.CJsonNodeCtr.GetPercent(jsonNode	, "pct");
			data.m_iMinUse				= SelbeDex.CJsonNodeCtr.GetInt(jsonNode	, "mini_use");
			data.m_iMaxUse				= SelbeDex.CJsonNodeCtr.GetInt(jsonNode	, "max_use");
			data.m_sSkinSetID				= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "skin_set_id");
			data.m_iExpirationDays		= SelbeDex.CJsonNodeCtr.GetInt(jsonNode	, "expiration_days");
			data.m_sExpirationDate		= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "expiration_date");
			data.m_sDispSD				= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "disp_sd");
			data.m_sDispED				= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "disp_ed");

			return data;			
		}

		/// <summary>
		/// アイテム設定マスターデータ情報取得値
		/// </summary>
		/// <returns>アイテム設定マスターデータ情報</returns>
		/// <param name="i_ID">ID</param>
		public static DItemSettingData GetData(string i_ID)
		{
			if (m_Instance == null)
				return null;

			DItemSettingData data;
			m_Instance.m_Data.TryGetValue(i_ID, out data);

			return data;
		}

		//============================================================
		// 静的メンバ
		//============================================================
		public static	DItemSetting	m_Instance = new DItemSetting();
	};

	/// <summary>
	/// アイテム報酬一覧マスターデータ
	/// </summary>
	public class DItemRewardData : CMasterDataBase
	{
		/// <summary>
		/// Unknown is last and is the starting value of m_eRewardType; SetupRewardType replaces it
		/// once an ID field is filled.
		/// </summary>
		public enum RewardType
		{
			Item = 0,
			ParameterBonus,
			Character,
			Fragment,
			IllusionStone,
			QuestGroup,
			Quest,
			MissionGroup,
			Mission,
			LoginBonus,
			Unknown
		}

		/// <summary>
		/// Set by DItemReward.Initialize to the element's position in the JSON array, not read from
		/// JSON.
		/// </summary>
		public int			m_iIndex			;	// 自分のデータベース上の位置
		public int			m_iItemLv			;	// アイテム取得レベル制限
		public string		m_sDropImg		;	// ドロップ画像
		public bool			m_bLoseFlag		;	// 落選フラグ
		public string		m_sType			;	// アイコン種別(セレクト)
		
		public string		m_sItemID			;	// アイテムID
		public string		m_sParmBonus		;	// 補正パラメータ指定
		public string		m_sCharaID		;	// 従者
		public string		m_sFragmentID		;	// マスタフラグメント
		public string		m_sIllsStnID		;
		/// <summary>
		/// These five start as empty strings, and DataInit also writes "" when their JSON key is
		/// absent, so SetupRewardType compares them against "".
		/// </summary>
		public string		m_sQuestGroupID	= "";
		public string		m_sQuestID		= "";
		public string		m_sMissionGroupID	= "";
		public string		m_sMissionID		= "";
		public string		m_sLoginBonusID	= "";

		public RewardType	m_eRewardType		= RewardType.Unknown;	// 報酬種別

		/// <summary>
		/// Chooses the type from the first non-empty ID in a fixed order, item first and login
		/// bonus last; with only character_id and quest_id set, the type becomes Character. It acts
		/// only while the type is Unknown, so a second call keeps the first result, and if no ID is
		/// set the type stays Unknown.
		/// </summary>
		public void SetupRewardType()
		{
			if (m_eRewardType == RewardType.Unknown)
			{
				if (m_sItemID != "")
					m_eRewardType = RewardType.Item;
				else if (m_sParmBonus != "")
					m_eRewardType = RewardType.ParameterBonus;
				else if (m_sCharaID != "")
					m_eRewardType = RewardType.Character;
				else if (m_sFragmentID != "")
					m_eRewardType = RewardType.Fragment;
				else if (m_sIllsStnID != "")
					m_eRewardType = RewardType.IllusionStone;
				else if (m_sQuestGroupID != "")
					m_eRewardType = RewardType.QuestGroup;
				else if (m_sQuestID != "")
					m_eRewardType = RewardType.Quest;
				else if (m_sMissionGroupID != "")
					m_eRewardType = RewardType.MissionGroup;
				else if (m_sMissionID != "")
					m_eRewardType = RewardType.Mission;
				else if (m_sLoginBonusID != "")
					m_eRewardType = RewardType.LoginBonus;
			}
		}

		/// <summary>
		/// アイコン画像名を返す
		/// </summary>
		/// <param name="assetBundleType">アセットバンドルの種別</param>
		/// <returns>アイコン画像名</returns>
		public string GetIconFilename(out SelbeDex.UtDefine.EAssetBundleType assetBundleType)
		{
			// The out parameter is assigned on every path, as C# requires. Types not listed here
			// (parameter bonus, mission group, mission, login bonus, Unknown) get the common icon
			// bundle and an empty name.
			switch (m_eRewardType)
			{
				case RewardType.Item:
				{
					assetBundleType = SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon;
					DItemSettingData itemdata = DItemSetting.GetData(m_sItemID);
					if (itemdata == null)
						return "";
					// An item icon resolves to a path of the form Item/<icon>.png inside the
					// common icon bundle.
					return "Item/" + itemdata.m_sIcon + ".png";
				}
				case RewardType.Character:
				{
					assetBundleType = SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon;
					DCharacterData chardata = DCharacter.GetData(m_sCharaID);
					if (chardata == null)
						return "";
					// Uses only the first entry of the character's setting ID array.
					DCharacterSettingData setdata = DCharacterSetting.GetData(chardata.m_sCharaSetID[0]);
					if (setdata == null)
						return "";
					string str = setdata.m_sCharaImg;
					// The image name is used twice: a setting image of ab gives ab/ab_icon.png.
					return str + "/" + str + "_icon.png";
				}
				case RewardType.Fragment:
				{
					assetBundleType = SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon;
					DFragmentData fragmentdata = DFragment.GetData(m_sFragmentID);
					// Unlike items, fragment, quest group and quest icon names get no Item/
					// prefix, only the .png suffix.
					return fragmentdata.m_sImage + ".png";
				}
				case RewardType.IllusionStone:
				{
					assetBundleType = SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon;
					DItemIllusionStoneData stonedata = DItemIllusionStone.GetData(m_sIllsStnID);
					return "Item/" + stonedata.m_sIconImg + ".png";
				}
				case RewardType.QuestGroup:
				{
					assetBundleType = SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon;
					DQuestGroupData questgroupdata = DQuestGroup.GetData(m_sQuestGroupID);
					return questgroupdata.m_sBannerImg + ".png";
				}
				case RewardType.Quest:
				{
					assetBundleType = SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon;
					DQuestData questdata = DQuest.GetData(m_sQuestID);
					return questdata.m_sBannerImg2 + ".png";
				}
				default:
				{
					assetBundleType = SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon;
					return "";
				}
			}
		}

		/// <summary>
		/// 名称文字列とツールチップ用の表示文字列を返す。
		/// </summary>
		/// <param name="detail">ツールチップ用の文字列を返すための変数</param>
		/// <param name="b_no_detail">ツールチップ用の文字列を返さない場合はtrue</param>
		/// <returns>名称文字列</returns>
		public string GetNameAndDetail(out string detail , bool b_no_detail = false)
		{
			// Cleared up front so every branch, including those that never set it, hands back an
			// empty detail.
			detail = "";
			switch (m_eRewardType)
			{
				case RewardType.Item:
				{
					DItemSettingData itemdata = DItemSetting.GetData(m_sItemID);
					if (itemdata == null)
						return "";
					//タッチによる詳細表示を行う場合
					if (b_no_detail == false){
						detail = itemdata.m_sInfo;
					}
					return itemdata.m_sName;
				}
				case RewardType.Character:
				{
					DCharacterData chardata = DCharacter.GetData(m_sCharaID);
					if (chardata == null)
						return "";
					DCharacterSettingData setdata = DCharacterSetting.GetData(chardata.m_sCharaSetID[0]);
					if (setdata == null)
						return "";
					return setdata.m_sName;
				}
				case RewardType.Fragment:
				{
					DFragmentData fragmentdata = DFragment.GetData(m_sFragmentID);
					if (fragmentdata == null)
						return "";
					//タッチによる詳細表示を行う場合
					if (b_no_detail == false){
						detail = fragmentdata.m_sWldInfo;
					}
					return fragmentdata.m_sName;
				}
				case RewardType.IllusionStone:
				{
					DItemIllusionStoneData stonedata = DItemIllusionStone.GetData(m_sIllsStnID);
					//タッチによる詳細表示を行う場合
					if (b_no_detail == false){
						detail = stonedata.m_sInfo;
					}
					return stonedata.m_sName;
				}
				case RewardType.QuestGroup:
				{
					DQuestGroupData questgroupdata = DQuestGroup.GetData(m_sQuestGroupID);
					return questgroupdata.m_sName;
				}
				case RewardType.Quest:
				{
					DQuestData questdata = DQuest.GetData(m_sQuestID);
					return questdata.m_sQuestTitle;
				}
				case RewardType.MissionGroup:
				{
					DMissionGroupData missiongroupdata = DMissionGroup.GetData(m_sMissionGroupID);
					return missiongroupdata.m_sName;
				}
				case RewardType.Mission:
				{
					DMissionSettingData missiondata = DMissionSetting.GetData(m_sMissionID);
					//タッチによる詳細表示を行う場合
					if (b_no_detail == false){
						detail = missiondata.m_sMisTxt;
					}
					// A mission reward gives no name here; its text comes back only through
					// detail.
					return "";
				}
				case RewardType.ParameterBonus:
				{
					DItemCharaAddParamData paramdata = DItemCharaAddParam.GetData(m_sParmBonus);
					// Parameter bonus rewards build their name through GetName on the bonus row
					// and leave detail empty.
					return paramdata.GetName();
				}
				default:
				{
					return "";
				}
			}
		}

		/// <summary>
		/// 所持数を返す
		/// </summary>
		/// <returns>所持数</returns>
		public long GetCurrentPossession()
		{
			switch (m_eRewardType)
			{
				case RewardType.Item:
				{
					// Items are counted by the game-side item store; characters and fragments
					// below are counted by scanning the owned lists.
					return Galvarex.Game.CGameWork.GetItemCount(m_sItemID);
				}
				case RewardType.Character:
				{
					long result = 0;
					// Counts every owned entry with this character ID, so two copies give 2.
					Galvarex.Game.CCharacters.m_lstParam.ForEach((a) => { if (a.m_strID == m_sCharaID) result++; });
					return result;
				}
				case RewardType.Fragment:
				{
					long result = 0;
					Galvarex.Game.CFragments.m_ListParam.ForEach((a) => { if (a.m_Data.m_sID == m_sFragmentID) result++; });
					return result;
				}
				case RewardType.IllusionStone:
				{
					// Maps three fixed stone IDs to the player's game, paid and extra stone
					// balances; any other stone ID reports 0, as does any reward type not handled
					// above.
					switch (m_sIllsStnID)
					{
						case "f_stn_01":
						{
							return Galvarex.Game.CGameWork.m_PlayerData.m_GameStones;
						}
						case "f_stn_02":
						{
							return Galvarex.Game.CGameWork.m_PlayerData.m_PaidStones;
						}
						case "f_stn_03":
						{
							return Galvarex.Game.CGameWork.m_PlayerData.m_ExtraStones;
						}
						default:
						{
							return 0;
						}
					}
				}
				default:
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// 所持限界数を返す
		/// </summary>
		/// <returns>所持限界数</returns>
		public long GetMax()
		{
			// Items take their cap from the constant table by category, with rel_item fixed at 2
			// and unlisted categories at 99999; event_point shares the event-material cap. Unlike
			// DItemDefine.GetLimit, no fallback value is passed to GetInteger here.
			switch (m_eRewardType)
			{
				case RewardType.Item:
				{
					DItemSettingData data = DItemSetting.GetData(m_sItemID);
					if (data != null)
					{
						switch (data.m_sCategorySelect)
						{
							case "op":
							{
								return DConstDef.GetInteger("player_op_possession_max");
							}
							case "fp":
							{
								return DConstDef.GetInteger("player_fp_possession_max");
							}
							case "exchg_ticket":
							{
								return DConstDef.GetInteger("player_exchg_possession_max");
							}
							case "gacha_ticket":
							{
								return DConstDef.GetInteger("player_analysis_ticket_possession_max");
							}
							case "event_matl":
							{
								return DConstDef.GetInteger("player_ev_material_possession_max");
							}
							case "event_point":
							{
								return DConstDef.GetInteger("player_ev_material_possession_max");
							}
							case "skin":
							{
								return DConstDef.GetInteger("player_skin_possession_max");
							}
							case "rel_item":
							{
								return 2;// 従者アイテムの上限数は2で固定
							}
							default:
							{
								return 99999;
							}
						}
					}
					// Reached only when the item setting row is missing; it leaves the switch and
					// the method returns 99999.
					break;
				}
				case RewardType.IllusionStone:
				{
					return DConstDef.GetInteger("player_fs_possession_max");
				}
				default:
				{
					return 99999;
				}
			}
			return 99999;
		}

		/// <summary>
		/// 獲得したときのトレジャーチェストの画像名を返す
		/// </summary>
		/// <param name="rarity">トレジャーチェストのレア度を返すための引数</param>
		/// <returns>トレジャーチェストの画像名</returns>
		public string GetTreasureChestFilename(out int rarity)
		{
			// -1 marks that no chest image was found. It stays -1, with an empty name, for missing
			// rows and for reward types other than item, character and fragment.
			rarity = -1;
			switch (m_eRewardType)
			{
				case RewardType.Item:
				{
					DItemSettingData itemdata = DItemSetting.GetData(m_sItemID);
					if (itemdata == null)
						break;
					DItemRarityData raritydata = DItemRarity.GetData(itemdata.m_sRarityID);
					// The rarity is the character count of the rarity name, so a three-character
					// name gives 3.
					rarity = raritydata.m_sName.Length;
					return "Item/" + raritydata.m_sTcImg + ".png";
				}
				case RewardType.Character:
				{
					DCharacterData chardata = DCharacter.GetData(m_sCharaID);
					if (chardata == null)
						break;
					// Characters use the item rarity master, keyed by the character's own rarity
					// ID, and the same chest image path form as items.
					DItemRarityData raritydata = DItemRarity.GetData(chardata.m_sRarityID);
					rarity = raritydata.m_sName.Length;
					return "Item/" + raritydata.m_sTcImg + ".png";
				}
				case RewardType.Fragment:
				{
					DFragmentData fragmentdata = DFragment.GetData(m_sFragmentID);
					if (fragmentdata == null)
						break;
					// Fragments use their own rarity master, and the rarity comes from the length
					// of its m_sRarityName.
					DFragmentRarityData raritydata = DFragmentRarity.GetData(fragmentdata.m_sRarity);
					rarity = raritydata.m_sRarityName.Length;
					return "Item/" + raritydata.m_sTcImg + ".png";
				}
			}
			return "";
		}

		/// <summary>
		/// トレジャーチェスト表示時のソート順序を返す
		/// </summary>
		/// <returns>ソート順の位置(左から数えた位置)</returns>
		public int GetResultSortRank()
		{
			// Lower numbers sort further left: characters 0, fragments 1, items 2 to 7 by
			// category, illusion stones 8. Items whose setting row is missing, and every other
			// reward type, get 1000, which places them after all known ones.
			switch (m_eRewardType)
			{
				case RewardType.Character:
					return 0;
				case RewardType.Fragment:
					return 1;
				case RewardType.Item:
				{
					DItemSettingData itemdata = DItemSetting.GetData(m_sItemID);
					if (itemdata == null)
						return 1000;
					switch (itemdata.m_sCategorySelect)
					{
						case "enh_reb":
							return 2;
						case "chara_exp":
							return 3;
						case "para_rfc":
							return 4;
						case "event_matl":
							return 5;
						case "exchg_ticket":
							return 6;
						// Item categories not listed share rank 7.
						default:
							return 7;
					}
				}
				case RewardType.IllusionStone:
					return 8;
			}

			return 1000;
		}
	}

	/// <summary>
	/// アイテム報酬一覧マスター
	/// </summary>
	public class DItemReward : CMasterRoot
	{
		/// <summary>
		/// データ格納データベース
		/// </summary>
		private  System.Collections.Generic.Dictionary<string , DItemRewardData> m_Data = new  System.Collections.Generic.Dictionary<string , DItemRewardData>();

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="i_JsonNode">Json情報.</param>
		public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
		{
			// アイテム報酬一覧マスター
			m_Data.Clear();
			for (int num = i_JsonNode.Count,i =0; i < num; ++i)
			{
				DItemRewardData data = DataInit(i_JsonNode[i]);
				// The index is the element's position in the JSON array, assigned after DataInit
				// returns.
				data.m_iIndex = i;
				m_Data.Add(data.m_sID, data);
			}
		}
		
		/// <summary>
		/// アイテム報酬一覧マスターデータ情報初期化処理
		/// </summary>
		/// <returns>初期化データ情報</returns>
		/// <param name="i_JsonNode">Json情報.</param>
		private DItemRewardData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
		{
			DItemRewardData data = new DItemRewardData();
			SelbeDex.Json.JsonNode jsonNode = i_JsonNode;

			data.LoadBase(jsonNode);
			data.m_iItemLv		= SelbeDex.CJsonNodeCtr.GetInt(jsonNode	, "item_lv");
			data.m_sDropImg	= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "drop_img");
			data.m_bLoseFlag	= SelbeDex.CJsonNodeCtr.GetBool(jsonNode	, "lose_flag");
			data.m_sType		= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "type");
			// These ID fields are read without a presence check; the quest, mission and login
			// bonus IDs below are optional.
			data.m_sItemID	= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "item_id");
			data.m_sParmBonus	= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "param_bonus");
			data.m_sCharaID	= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "character_id");
			data.m_sFragmentID	= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "fragment_id");
			data.m_sIllsStnID	= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "illusion_stone_id");
			// KeyIsValid guards each optional key so that a row without it gets "" explicitly.
			if (jsonNode.KeyIsValid("quest_gr_id")){
				data.m_sQuestGroupID	= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "quest_gr_id");
			}else{
				data.m_sQuestGroupID	= "";
			}
			if (jsonNode.KeyIsValid("quest_id")){
				data.m_sQuestID	= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "quest_id");
			}else{
				data.m_sQuestID	= "";
			}
			if (jsonNode.KeyIsValid("mission_gr_id")){
				data.m_sMissionGroupID	= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "mission_gr_id");
			}else{
				data.m_sMissionGroupID	= "";
			}
			if (jsonNode.KeyIsValid("mission_id")){
				data.m_sMissionID	= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "mission_id");
			}else{
				data.m_sMissionID	= "";
			}
			if (jsonNode.KeyIsValid("login_bonus_id")){
				data.m_sLoginBonusID	= SelbeDex.CJsonNodeCtr.GetString(jsonNode	, "login_bonus_id");
			}else{
				data.m_sLoginBonusID	= "";
			}

			// Must come after every ID field is assigned, because the type is derived from which
			// of them is non-empty.
			data.SetupRewardType();

			return data;			
		}

		/// <summary>
		/// アイテム報酬一覧マスターデータ情報取得値
		/// </summary>
		/// <returns>アイテム報酬一覧マスターデータ情報</returns>
		/// <param name="i_ID">ID</param>
		public static DItemRewardData GetData(string i_ID)
		{
			// Returns null for an unknown ID as well as when no instance exists.
			if (null == m_Instance)
				return null;

			DItemRewardData data;
			m_Instance.m_Data.TryGetValue(i_ID, out data);

			return data;
		}

		//============================================================
		// 静的メンバ
		//============================================================
		public static DItemReward	m_Instance = new DItemReward();
	};
}
