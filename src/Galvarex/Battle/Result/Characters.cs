/*
 * Builds and runs the character experience panel of the battle result screen. Parameter.Init
 * parses the JSON into CharacterIntimacy entries, and SetGameObject attaches a Characters
 * component and calls Initialize, which precomputes one list of per-level gauge segments for each
 * entry. Unity then calls Start, which shows or hides the slot children and may start a gauge
 * sound, and Update builds one slot per frame before idling. In the idle state a tap, or an empty
 * list, finishes every LevelUpProgressBar, stops the sound and reaches End, which Parameter.IsEnd
 * passes on to BattleResult. Each bar calls _OnLevelUp back to update its level text as it crosses
 * levels.
 */
using System.Collections.Generic;
using Galvarex.Game;
using Galvarex.MD;
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using SelbeDex.Json;

namespace Galvarex.Battle.Result
{
	public class Characters : MonoBehaviour
	{
		private enum Sequence
		{
			Prepare,
			Idle,
			End,
		}
		private Sequence mSequence;

		private BattleResult mBattleResult;
		private Parameter mParam;
		private List<List<LeveledProgress>> mExpGainProgress;
		private List<TMPro.TMP_Text> mLevelStrings;
		private List<LevelUpProgressBar> mProgressBars;
		private long mProgressbarSeHandle = -1L;

		public void Initialize(BattleResult parentInstance, Parameter param)
		{
			this.mBattleResult = parentInstance;
			this.mParam = param;

			// One entry per character in list order, so mExpGainProgress[i] pairs with
			// mCharacterIntimacies[i]; the entry is null for heroines and for characters whose exp
			// table is not found, and _SetupUI then shows a static level instead of a gauge.
			this.mExpGainProgress = new List<List<LeveledProgress>>(this.mParam.mCharacterIntimacies.Count);
			foreach (Parameter.CharacterIntimacy character in this.mParam.mCharacterIntimacies)
			{
				DCharacterIntimacyExpData data = null;
				if (character.mIsHeroine == false)
				{
					data = DCharacterIntimacyExp.GetData(DCharacter.GetData(character.mCharacterID).m_sIntExpID);
				}
				if (data == null)
				{
					this.mExpGainProgress.Add(null);
					continue;
				}
				// m_lIntimacyExp[L] is read as the total experience at which level L ends, so the
				// last index is the level cap: a table of four values gives a cap of 3.
				var maximumLevel = data.m_lIntimacyExp.Length - 1;
				var progress = new List<LeveledProgress>();
				// One segment per level from the previous to the current level inclusive, each
				// holding a 0..1 gauge range. Example with table [100, 250, 450, 700], previous
				// level 1 at 175 exp and current level 2 at 350 exp: level 1 spans 100 to 250, so
				// Begin = 75/150 = 0.5 and End stays 1; level 2 spans 250 to 450, so Begin stays 0
				// and End = 100/200 = 0.5.
				for (int level = character.mPreviousLevel; level <= character.mCurrentLevel; level++)
				{
					var p = new LeveledProgress();
					p.Level = level;
					p.IsMaxLevel = level >= maximumLevel;
					p.Begin = 0;
					p.End = 1;
					if (p.IsMaxLevel == false)
					{
						// Level 0 starts at zero experience; any other level starts where the
						// level below ends.
						p.BeginExperience = (level == 0) ? 0 : data.m_lIntimacyExp[level - 1];
						p.EndExperience = data.m_lIntimacyExp[level];
						// Only the first segment starts part-way and only the last ends part-way;
						// levels crossed in between fill the whole bar.
						if (level == character.mPreviousLevel)
						{
							double dividend = character.mPreviousExp - p.BeginExperience;
							double divisor = p.EndExperience - p.BeginExperience;
							p.Begin = (float)(dividend / divisor);
						}
						if (level == character.mCurrentLevel)
						{
							double dividend = character.mCurrentExp - p.BeginExperience;
							double divisor = p.EndExperience - p.BeginExperience;
							p.End = (float)(dividend / divisor);
						}
					}
					else
					{
						// At the cap Begin and End are both 1, so the segment is a full bar with
						// no movement and no experience range is read.
						p.Begin = 1;
					}
					progress.Add(p);
				}
				this.mExpGainProgress.Add(progress);
			}
		}

		public bool IsEnd()
		{
			return (this.mSequence == Sequence.End);
		}

		/// <summary>
		/// Unity runs Start after SetGameObject has already called Initialize, so mParam and
		/// mBattleResult are set by now.
		/// </summary>
		void Start()
		{
			this.mSequence = Sequence.Prepare;
			this.mLevelStrings = new List<TMPro.TMP_Text>();
			this.mProgressBars = new List<LevelUpProgressBar>();

			// リザルトの開始設定
			if (this.mBattleResult.mCurrentResultViewType == BattleResult.ResultViewType.Normal)
			{
				// With no entries every slot is hidden; otherwise each slot is shown with all its
				// direct children hidden, and the per-slot setup in Update reveals the parts each
				// slot needs.
				for (int i = 0; i < transform.childCount; i++)
				{
					if (this.mParam.mCharacterIntimacies.Count == 0)
					{
						transform.GetChild(i).gameObject.SetActive(false);
					}
					else
					{
						transform.GetChild(i).gameObject.SetActive(true);
						for (int count = 0; count < transform.GetChild(i).childCount; count++)
						{
							transform.GetChild(i).GetChild(count).gameObject.SetActive(false);
						}
					}
				}

				// The gauge sound starts only when some character's experience changed; otherwise
				// the handle stays -1 and Update has nothing to stop.
				var exitExpGain = false;
				foreach (Parameter.CharacterIntimacy ci in this.mParam.mCharacterIntimacies)
				{
					if (ci.mPreviousExp != ci.mCurrentExp)
					{
						exitExpGain = true;
						break;
					}
				}
				if (exitExpGain == true)
				{
					this.mProgressbarSeHandle = CSound.PlaySE(10009);
				}
			}
			else
			{
				// For any other view type the panel is hidden and ends at once, so IsEnd reports
				// true before any slot is built.
				for (int i = 0; i < transform.childCount; i++)
				{
					transform.GetChild(i).gameObject.SetActive(false);
				}
				mSequence = Sequence.End;
			}

			this.mUIBuildIndex = 0;
		}

		/// <summary>
		/// Next slot to build in the Prepare state; it runs from 0 up to 6.
		/// </summary>
		private int mUIBuildIndex;

		void Update()
		{
			switch (this.mSequence)
			{
			case Sequence.Prepare:
				{
					// Six slots are built, one per frame, before input is watched.
					if (this.mUIBuildIndex == 6)
					{
						this.mSequence = Sequence.Idle;
					}
					else
					{
						int index = this.mUIBuildIndex;
						// Finds the entry whose mPartyIndex equals this slot. When the list comes
						// from Init those indexes are 0..n-1 in list order, so slot i gets entry i
						// and the label and bar appended here sit at the same list position as
						// paramIndex, which _SetupUI and _OnLevelUp rely on. Slots past the last
						// entry get the blank frame.
						int paramIndex = this.mParam.mCharacterIntimacies.FindIndex(c => c.mPartyIndex == mUIBuildIndex);
						if (paramIndex >= 0)
						{
							this.mLevelStrings.Add(transform.GetChild(index).Find("Base_Exp/Text_Closeness").gameObject.GetComponent<TMPro.TMP_Text>());
							// AddComponent attaches a fresh LevelUpProgressBar to the gauge
							// object; _SetupUI configures it on the next line.
							this.mProgressBars.Add(transform.GetChild(index).Find("Base_Exp/Gauge/gauge").gameObject.AddComponent<LevelUpProgressBar>());
							this._SetupUI(transform.GetChild(index), paramIndex, this.mParam.mCharacterIntimacies[paramIndex]);
						}
						else
						{
							this._SetupBlankUI(transform.GetChild(index));
						}
						++this.mUIBuildIndex;
					}
				}
				break;
			case Sequence.Idle:
				{
					// タップされたら終了
					if (this.mBattleResult.IsTouchNext() || (this.mParam.mCharacterIntimacies.Count == 0))
					{ 
						// A tap jumps every bar to its end; with no entries the panel ends on the
						// first idle frame without waiting for input.
						foreach (var task in this.mProgressBars)
						{
							task.Finish();
						}
						this.mSequence = Sequence.End;

						// The sound is stopped once and the handle reset to -1, so later frames
						// skip the stop.
						if (this.mProgressbarSeHandle != -1)
						{
							CSound.StopSE_Handle(this.mProgressbarSeHandle);
							this.mProgressbarSeHandle = -1L;
						}
					}
					else
					{
						// Without a tap the panel stays idle, but the gauge sound is stopped as
						// soon as no bar reports mIsMoving.
						bool isAllFinish = true;
						foreach (var task in this.mProgressBars)
						{
							if (task.mIsMoving)
							{
								isAllFinish = false;
							}
						}
						if (isAllFinish == true && this.mProgressbarSeHandle != -1)
						{
							CSound.StopSE_Handle(this.mProgressbarSeHandle);
							this.mProgressbarSeHandle = -1L;
						}
					}
				}
				break;
			}
		}

		// ブランクの情報を表示
		private void _SetupBlankUI(Transform t)
		{
			// Hides every part of a filled slot and shows only the blank frame; used for slots
			// with no matching entry.
			t.Find("Base").gameObject.SetActive(false);
			t.Find("Image").gameObject.SetActive(false);
			t.Find("Icon_Class").gameObject.SetActive(false);
			t.Find("Frame").gameObject.SetActive(false);
			t.Find("Frame/Rare").gameObject.SetActive(false);
			t.Find("Base_Exp").gameObject.SetActive(false);

			t.Find("Frame_Blank").gameObject.SetActive(true);
		}

		// 結果の表示処理
		private void _SetupUI(Transform t, int index, Parameter.CharacterIntimacy characterIntimacy)
		{
			// 必要なアセットバンドルを追加で開く必要がある
			this.mBattleResult.OpenCharacterImageAssetBundle(characterIntimacy.mCharacter, CGameDefine.ECharaAssetBundle.Illust);

			t.Find("Base").gameObject.SetActive(true);
			var imageT = t.Find("Image");
			imageT.gameObject.SetActive(true);
			// Passes bustup index 0 explicitly rather than relying on the default of
			// CharacterIntimacy.GetIllustFilename.
			var bustupSprite = CResource.LoadSpriteCreate(characterIntimacy.GetIllustFilename(CGameDefine.EIllust.Result, 0), SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon);
			var bustupUI = imageT.gameObject.GetComponent<Image>();
			bustupUI.sprite = bustupSprite;

			var classIconT = t.Find("Icon_Class");
			classIconT.gameObject.SetActive(true);
			// Class and rarity icons are loaded by file name from the common icon bundle, while
			// the frame sprite comes from the CommonUI atlas under the same kind of name with its
			// .png extension stripped.
			string classIconName = $"{CIconUtility.GetTypeIcon(characterIntimacy.mCharacter)}.png";
			classIconT.gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate($"Class/{classIconName}", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);

			string frameImgName = $"{CIconUtility.GetPreperationFrame(characterIntimacy.mCharacter)}.png";
			var frameT = t.Find("Frame");
			frameT.gameObject.SetActive(true);
			var frame = frameT.gameObject.GetComponent<Image>();
			frame.sprite = CGameWork.GetSpriteAtlasParts("CommonUI", System.IO.Path.GetFileNameWithoutExtension(frameImgName));

			// The star variant depends on the rarity ID and on whether mExRebuild is above zero.
			string rareImgName = $"com_ui_icon_rare_star{CIconUtility.GetRarityStar(characterIntimacy.mRarityID, characterIntimacy.mExRebuild > 0)}.png";
			t.Find("Frame/Rare").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate($"Rarity/{rareImgName}", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);

			var expT = t.Find("Base_Exp");
			// index is the entry's list position, which also indexes mProgressBars and
			// mLevelStrings as built in Update.
			if (this.mExpGainProgress[index] != null)
			{
				expT.gameObject.SetActive(true);
				var gaugeImgT = expT.Find("Gauge/gauge");
				var task = this.mProgressBars[index];
				// The bar animates the precomputed segments and calls _OnLevelUp as it advances;
				// mCookie carries the entry index back to that callback.
				task.Init(this.mExpGainProgress[index], 0.5f, _OnLevelUp);
				task.SetMaxIcon(expT.Find("Gauge/Icon_Max"));
				task.SetSliderImage(gaugeImgT.gameObject.GetComponent<Image>());
				task.mCookie = index;

				var totalOptionExpT = expT.Find("GameObject/Text_Exp_Total");
				// Bonus experience is shown as (+N) only when above zero.
				if (characterIntimacy.mOptionExp > 0)
				{
					totalOptionExpT.gameObject.GetComponent<TMPro.TMP_Text>().text = "(+" + CString.ChangeCommaNumberL(characterIntimacy.mOptionExp) + ")";
				}
				else
				{
					totalOptionExpT.gameObject.SetActive(false);
				}

				var addExpT = expT.Find("GameObject/Text_Exp_Get");
				// Gained experience is shown even when zero, as +0; only a negative gain hides the
				// label.
				if (characterIntimacy.mGetExp >= 0)
				{
					addExpT.gameObject.GetComponent<TMPro.TMP_Text>().text = "+" + CString.ChangeCommaNumberL(characterIntimacy.mGetExp);
				}
				else
				{
					addExpT.gameObject.SetActive(false);
				}

				// 初期表示
				this._OnLevelUp(task, 0);
			}
			else
			{
				// Without gauge segments the slot still shows the experience block, but only the
				// current level as plain text.
				expT.gameObject.SetActive(true);
				expT.Find("Gauge").gameObject.SetActive(false);
				expT.Find("GameObject").gameObject.SetActive(false);
				expT.Find("Text_Closeness").gameObject.GetComponent<TMPro.TMP_Text>().text = $"{characterIntimacy.mCurrentLevel}";
			}

			t.Find("Frame_Blank").gameObject.SetActive(false);
		}

		private void _OnLevelUp(LevelUpProgressBar instance, int progress)
		{
			// progress counts the levels the bar has crossed, so an entry at previous level 3 that
			// has crossed two levels shows 5; _SetupUI calls this with 0 to show the starting
			// level.
			int index = (int)instance.mCookie;
			this.mLevelStrings[index].text = $"{this.mParam.mCharacterIntimacies[index].mPreviousLevel + progress}";
		}

		public class Parameter : BattleResult.ISequenceParameter
		{
			/// <summary>
			/// When set, IsEnd reports true whatever the panel's state, so BattleResult need not
			/// wait for the tap.
			/// </summary>
			public bool mNoWait;
			
			// 実行オブジェクト
			public Characters mUpdateTask;

			// 演出に必要なデータ
			public List<CharacterIntimacy> mCharacterIntimacies;

			BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence() { return BattleResult.Sequence.Character; }
			string BattleResult.ISequenceParameter.GetPrefab() { return "Closeness_Chara.prefab"; }

			void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go)
			{
				// Initialize runs right after AddComponent and before Unity's Start, so the
				// component has its data before its first frame.
				this.mUpdateTask = go.AddComponent<Characters>();
				this.mUpdateTask.Initialize(instance, this);
			}

			bool BattleResult.ISequenceParameter.IsEnd()
			{
				return this.mUpdateTask.IsEnd() || this.mNoWait;
			}

			public static CharacterIntimacy CreateCharacterIntimacy(JsonNode character)
			{
				var ci = new CharacterIntimacy();

				var beforeJson = character["before"];
				var afterJson = character["after"];
				// An entry whose after node lacks character_id yields null, and Init drops it.
				if (afterJson.KeyIsValid("character_id") == false) return null;
				ci.mBeforeJson = beforeJson;
				ci.mAfterJson = afterJson;
				ci.mCharacter = new CCharacters.CParameter(afterJson);
				ci.mPreviousExp = beforeJson["int_exp"].GetLong();
				ci.mCurrentExp = afterJson["int_exp"].GetLong();
				ci.mPreviousLevel = beforeJson["intimacy"].GetInt();
				ci.mCurrentLevel = afterJson["intimacy"].GetInt();
				// Gained experience is the difference of the two totals; bonus_exp is stored
				// separately and not added to it.
				ci.mGetExp = ci.mCurrentExp - ci.mPreviousExp;
				ci.mOptionExp = character["bonus_exp"].GetLong();

				// One inner list per gained level that has any reward. Example: intimacy 2 to 4
				// checks levels 3 and 4 and reads reward slots 2 and 3 of m_sIntReward; a level
				// with no reward group, no flavor and no passive skill adds no list, so the outer
				// count can be below the number of levels gained.
				ci.mIntimacyReward = new List<List<(DItemRewardData, long)>>();
				// 演出は好感度の上がった回数だけ
				for (int level = ci.mPreviousLevel + 1; level <= ci.mCurrentLevel; level++)
				{
					var constantRewards = new List<(DItemRewardData, long)>();

					// 好感度の報酬は「コンスタント報酬」の指定のみで抽選報酬は無視する
					string itemRewardGroup = "";
					// Non-heroines read reward groups from their character data, heroines from
					// their heroine data.
					if (ci.mCharacter.m_Heroine == 0)
					{
						itemRewardGroup = ci.mCharacter.m_Data.m_sIntReward[level - 1];
					}
					else
					{
						itemRewardGroup = ci.mCharacter.m_HeroineData.m_sIntReward[level - 1];
					}
					var mdGroup = DItemRewardGroup.GetData(itemRewardGroup);
					if (mdGroup != null)
					{
						constantRewards.AddRange(mdGroup.GetConstantRewardsAll());
					}

					// A flavor unlock and each passive skill raised at this level are appended as
					// reward entries with a count of 1.
					if (CharacterIntimacyLevelUp.HasFlavorUp(beforeJson, afterJson, level) == true)
					{
						var p = new CCharacterFlavor();
						p.mLevel = level;
						constantRewards.Add((p, 1));
					}

					ISkillUISupport[] skills;
					if (CharacterIntimacyLevelUp.HasPassiveSkillUp(beforeJson, afterJson, level, out skills) == true)
					{
						foreach (var skill in skills)
						{
							var p = new CCharacterPassiveSkill();
							p.mSkill = skill;
							constantRewards.Add((p, 1));
						}
					}
				
					if (constantRewards.Count > 0)
					{
						ci.mIntimacyReward.Add(constantRewards);
					}
				}

				return ci;
			}

			// 初回のフォロワーを取得
			public static CharacterIntimacy InitHeroine(JsonNode json)
			{
				// Returns the heroine's entry only when a non-empty heroine node is present; the
				// result is also null when that node's after part lacks character_id.
				if (json.KeyIsValid("heroine") && json["heroine"].Count > 0)
				{
					return CreateCharacterIntimacy(json["heroine"]);
				}
				return null;
			}

			public void Init(JsonNode json)
			{
				this.mCharacterIntimacies = new List<CharacterIntimacy>();
				{
					// A missing or non-list characters node leaves the list empty, which makes
					// Start hide every slot and Update end on its first idle frame.
					if (json.KeyIsValid("characters") && json["characters"].IsList())
					{
						JsonNode j = json["characters"];
						for (int i = 0, max = j.Count; i < max; i++)
						{
							CharacterIntimacy ci = CreateCharacterIntimacy(j[i]);
							if (ci != null)
							{
								this.mCharacterIntimacies.Add(ci);
							}
						}

						// Party indexes are assigned after null entries are dropped, so they are
						// always 0..n-1 with no gaps.
						for (int i = 0; i < this.mCharacterIntimacies.Count; i++)
						{
							this.mCharacterIntimacies[i].mPartyIndex = i;
						}
					}
				}
			}

			public bool IsExist()	
			{
				// Reports true whatever the JSON holds.
				return true;
			}

			public static string GetIllustFilename(CharacterIntimacy characterIntimacy, CGameDefine.EIllust type, int bustupIndex = 0)
			{
				return characterIntimacy.GetIllustFilename(type, bustupIndex);
			}

			private static int _CheckSupportIndex()
			{
				return CGameWork.m_BattleData.m_SupportIndex;
			}

			/// <summary>
			/// Finds the first non-null, non-guest unit with this character ID and shifts positions
			/// at or after support_index down by one. Example: support_index 2 with a match at slot
			/// 3 gives 2, a match at slot 1 gives 1, and no match gives -1.
			/// </summary>
			private static int _CheckPartyIndex(string chr_id, int support_index)
			{
				for (int i = 0; i < CGameWork.m_BattleData.m_Units.Length; i++)
				{
					CBattleData.CUnit unit = CGameWork.m_BattleData.m_Units[i];
					if (unit == null) continue;
					if (unit.m_bGuest == true) continue;
					if (unit.m_Character == null || chr_id != unit.m_Character.m_strID) continue;

					if (i >= support_index)
					{
						return i - 1;
					}

					return i;
				}

				return -1;
			}

			public class CharacterIntimacy
			{
				public int mPartyIndex;
				public int mPreviousLevel;
				public int mCurrentLevel;
				public long mPreviousExp;
				public long mCurrentExp;
				public long mGetExp;
				public long mOptionExp;
				public List<List<(DItemRewardData, long)>> mIntimacyReward;
				public bool IsLevelUp() { return (this.mCurrentLevel > this.mPreviousLevel); }
				public JsonNode mBeforeJson;
				public JsonNode mAfterJson;
				public CCharacters.CParameter mCharacter;
				public string mCharacterID => mCharacter.m_strID;
				public bool mIsHeroine => mCharacter.m_Heroine != 0;
				public int mCharacterSettingIndex => mCharacter.m_Rebuild;
				public int mExRebuild => mCharacter.m_ExLv;
				/// <summary>
				/// Non-heroines read rarity from their character data; heroines read it from the
				/// heroine setting selected by m_Rebuild.
				/// </summary>
				public string mRarityID
				{ 
					get
					{
						if (mIsHeroine == false)
						{
							return mCharacter.m_Data.m_sRarityID;
						}
						else
						{
							var setting = DHeroineSetting.GetData(mCharacter.m_HeroineData.m_sHeroineSetID[mCharacter.m_Rebuild]);
							return setting.m_sRarityID;
						}
					}
				}

				// 立ち絵を取得
				public string GetIllustFilename(CGameDefine.EIllust type, int bustupIndex = 1)
				{
					return CGameWork.GetCharaIllustFileName(type, this.mCharacter, bustupIndex);
				}
			}
		}
	}
}
