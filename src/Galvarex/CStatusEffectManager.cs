/*
 * Keeps the status effects attached to one battle unit and runs them through their lifecycle.
 * Effects are added after an optional duplication check and probability lot, ticked by Update, run
 * by ID or timing through Exec, and removed by ID, mode, category, random pick, timeout or all at
 * once. Each removal path calls the effect's delete callback, takes it out of the list and records
 * the loss in the battle history. A second list caches which pre-action intercept IDs passed their
 * occurrence lot, and most removal paths update it to match the effects that remain. The many
 * Get...Addition methods add up the values of "up" effects and subtract the "down" ones, and in
 * active-only mode they mark each counted effect as Used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvarex.Battle.Skill;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;
using SelbeDex.Json;
namespace Galvarex
{
	namespace Battle
	{
		/// <summary>
		/// One instance belongs to one unit. Other battle code reaches into it for lots, modifier
		/// sums and removals, and GetKillerBonus reads another unit's manager directly.
		/// </summary>
		public class CStatusEffectManager
		{
			/// <summary>
			/// The owning unit. Every lot, history entry, HP change and UI refresh here uses it as
			/// the subject, and only the constructor sets it.
			/// </summary>
			public Galvarex.Unit.AbstractUnit m_Unit { get; private set; }
			
			/// <summary>
			/// Effects are kept in the order they were added. GetData, GetDataLast, the random
			/// removals and the one-per-ID rule in Exec all depend on that order.
			/// </summary>
			private List<CStatusEffect> m_List {get;set;}
			/// <summary>
			/// Add and AddMode both post-increment this value. A new effect receives the current
			/// number and the counter moves up by one, so if it starts at 0 the effects are
			/// numbered 0, 1, 2 and so on.
			/// </summary>
			public int m_Order { get; set; }
			/// <summary>
			/// Running total of extra max HP: AddHpMax adds to it and DelHpMax subtracts from it.
			/// It starts at 0.
			/// </summary>
			public long m_HpMaxAdd {get;set;} = 0;
			/// <summary>
			/// IDs of pre-action intercept effects whose occurrence lot has passed. UpdateTurnStart
			/// rebuilds it at turn start, the removal methods trim and re-roll it, and
			/// IsActInterceptState reads it.
			/// </summary>
			private List<string> m_ActInterceptState = new List<string>();

			public CStatusEffectManager(Galvarex.Unit.AbstractUnit i_Unit)
			{
				// The effect list is created here, so GetData, Update and the other readers can
				// use it as soon as the object exists.
				m_Unit = i_Unit;
				m_List = new List<CStatusEffect>();
			}

			~CStatusEffectManager() {}

			public void ResetStatusEffect()
			{
			}

			/// <summary>
			/// Returns null when the index is at or past the end. A negative index is not caught
			/// here and reaches the List indexer, which throws ArgumentOutOfRangeException.
			/// </summary>
			public CStatusEffect GetData(int i_Index)
			{
				if(i_Index >= m_List.Count )
				{
					return null;
				}

				return m_List[i_Index];
			}

			/// <summary>
			/// Counts back from the end. 0 is the last effect and -1 the one before it; with 5
			/// effects, -2 gives (5 - 1) - 2 = 2. Any result outside 0..Count-1, including a
			/// positive index or an empty list, returns null.
			/// </summary>
			public CStatusEffect GetDataLast(int i_Index)
			{
				int index = (m_List.Count - 1) + i_Index;
				if(index < 0 || index >= m_List.Count )
				{
					return null;
				}

				return m_List[index];
			}

			public IReadOnlyList<CStatusEffect> GetList()
			{
				// Returns the live list behind a read-only interface, so callers see later adds
				// and removals. Removing effects while a caller is enumerating this list makes
				// that enumeration throw.
				return m_List;
			}

			/// <summary>
			/// Builds a snapshot array of the effects the UI should show: those that are not
			/// provisional and have m_bShowIcon set. It returns null instead of an empty array, so
			/// callers must check for null.
			/// </summary>
			public CStatusEffect[] GetUIList()
			{
				var listSe = new List<CStatusEffect>();
				for(int i=0; i<m_List.Count; i++)
				{
					if(!m_List[i].m_bProvisional && m_List[i].m_bShowIcon)
					{
						listSe.Add(m_List[i]);
					}
				}
				if(listSe.Count==0) {
					return null;
				}
				var listData = new CStatusEffect[listSe.Count];
				listSe.CopyTo(listData);
				return listData;
			}

			public int GetCount()
			{
				return m_List.Count;
			}

			public void Update()
			{
				// Removals are collected first and applied afterwards, because removing from
				// m_List inside the foreach over it would throw InvalidOperationException.
				var listDelStatusEffect = new List<CStatusEffect>();
				foreach(CStatusEffect data in m_List)
				{
					// Each effect ticks before its time is checked, so an effect whose tick brings
					// GetTime() to 0 is removed in the same Update.
					data.Update();

					if(data.GetTime() == 0)
					{
						listDelStatusEffect.Add(data);
					}
				}

				if(listDelStatusEffect.Count > 0)
				{
					foreach(CStatusEffect data in listDelStatusEffect)
					{
						// The delete callback runs while the effect is still in m_List, before the
						// history is updated.
						data.m_DeleteFunc?.Invoke();

						m_List.Remove(data);

						//バトル履歴変更
						if(data is CStatusEffectMode)
						{
							// Mode effects are logged under the mode ID from the mode setting
							// table; all other effects are logged under their own skill effect ID.
							DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(data.m_SkillEffect.m_ModeEffectID);
							CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, modeEffect.m_sModeID);
						}
						else
						{
							CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, data.m_SkillEffect.m_SkillEffectID);
						}
					}

					// Icons are refreshed only when at least one effect was removed. Ally units
					// refresh through their rotation panel, and enemy units through the UI slot at
					// their position among the front enemies.
					if(m_Unit is Galvarex.Unit.CAllyUnit)
					{
						(m_Unit as Galvarex.Unit.CAllyUnit).m_RotationPanel.ApplyStatusEffectIcon();
					}
					else if(m_Unit is Galvarex.Unit.CEnemyUnit)
					{

						var battlefieldEnemySide = CUnitManager.m_Instance.m_FrontEnemyUnits;
						// IndexOf gives -1 when the enemy is not among the front units. The
						// null-conditional call below skips the refresh whenever GetEnemyUI
						// returns null.
						int posIdx = battlefieldEnemySide.IndexOf(m_Unit as Galvarex.Unit.CEnemyUnit);
						Galvarex.Battle.UI.CBtlUiSpine.m_Instance.GetEnemyUI(posIdx)?.ApplyStatusEffectIcon();
					}
				}
			}

			/// <summary>
			/// For each "attach_1" effect whose ActiveState is not None, this runs the effect once
			/// and then applies its attach skill effect to every target. The returned dictionary
			/// maps each target to the effects that were actually applied to it.
			/// </summary>
			public Dictionary<Galvarex.Unit.AbstractUnit, List<CStatusEffect>> ExecAttach(IReadOnlyList<Galvarex.Unit.AbstractUnit> i_Targets, List<CStatusEffect> i_DelStatusEffects)
			{
				//アタッチの戻り値を格納する用の辞書
				Dictionary<Galvarex.Unit.AbstractUnit, List<CStatusEffect>> ret = new Dictionary<Galvarex.Unit.AbstractUnit, List<CStatusEffect>>();

				//時間切れで取り除いたステータスを格納する用
				List<CStatusEffect> delStatusEffect = new List<CStatusEffect>();

				// Only effects with this exact ID take part. The query is lazy and reads m_List as
				// the loop advances.
				foreach(CStatusEffect data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == "attach_1"))
				{
					// An ActiveState of None means the last occurrence lot failed, so an attach
					// effect in that state does nothing here.
					if(data.m_ActiveState != CStatusEffect.ActiveState.None )
					{
						// The effect runs once for each attach effect, before and separately from
						// the per-target application below.
						data.Execute();
						foreach(Galvarex.Unit.AbstractUnit unit in i_Targets)
						{
							DSkillEffectDetailData detailData = DSkillEffectDetail.GetData(data.m_AttachID);
							CStatusEffect status = null;
							// Applies with AddParam.Normal, so the usual duplication and
							// probability checks still run. If nothing was applied, status comes
							// back null and is not added to that target's list.
							data.m_SkillEffect.m_AttachSkillEffect.ApplySkillEffect(out status, i_DelStatusEffects, true, unit, CSkillEffect.AddParam.Normal, true);

							//	辞書の配列にまだ作ってなかったらインスタンス化
							if(!ret.ContainsKey(unit))
								ret.Add(unit, new List<CStatusEffect>());

							//	正常にステータスを付与できていれば配列に登録する
							if(status != null)
								ret[unit].Add(status);
						}
					}
				}

				// This block removes the effects in delStatusEffect, the same way Update does:
				// callback, list removal, history entry and icon refresh.
				if(delStatusEffect.Count > 0)
				{
					foreach(CStatusEffect data in delStatusEffect)
					{
						data.m_DeleteFunc?.Invoke();

						m_List.Remove(data);

						//バトル履歴変更
						if(data is CStatusEffectMode)
						{
							DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(data.m_SkillEffect.m_ModeEffectID);
							CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, modeEffect.m_sModeID);
						}
						else
						{
							CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, data.m_SkillEffect.m_SkillEffectID);
						}
					}

					// HPに影響するステータスなのでY座標を変更する必要がある
					if(m_Unit is Galvarex.Unit.CAllyUnit)
					{
						(m_Unit as Galvarex.Unit.CAllyUnit).m_RotationPanel.ApplyStatusEffectIcon();
					}
					else if(m_Unit is Galvarex.Unit.CEnemyUnit)
					{

						var battlefieldEnemySide = CUnitManager.m_Instance.m_FrontEnemyUnits;
						int posIdx = battlefieldEnemySide.IndexOf(m_Unit as Galvarex.Unit.CEnemyUnit);
						Galvarex.Battle.UI.CBtlUiSpine.m_Instance.GetEnemyUI(posIdx)?.ApplyStatusEffectIcon();
					}
				}

				//アタッチの戻り値を返却
				return ret;
			}

			/// <summary>
			/// スキルエフェクトの実行
			/// </summary>
			/// <param name="i_Param">発動するスキル効果パラメーターのID名配列(スキルエフェクトマスタテーブルのスキルエフェクトIDのこと)</param>
			public List<CStatusEffect> Exec(string[] i_EffectIDs)
			{
				// For each ID in i_EffectIDs, only the first matching effect in list order runs.
				// For example, with list [A1, B, A2] and IDs {A, B}, A1 and B run and are
				// returned, and A2 is skipped.
				var Ret = new List<CStatusEffect>();

				foreach(var data in m_List.Where(x => i_EffectIDs.Contains( x.m_SkillEffect.m_SkillEffectID )))
				{
					//	ひとつしか効果が被らないスキル効果、要するに下位持続系はひとつしかかかってないか試す
					if(Ret.Where(x => x.m_SkillEffect.m_SkillEffectID == data.m_SkillEffect.m_SkillEffectID).Count() <= 0)
					{
						// The check above makes this run at most once per skill effect ID in each
						// call.
						data.Execute();
						Ret.Add(data);
					}
				}
				return Ret;
			}

			/// <summary>
			/// スキルエフェクトの実行
			/// </summary>
			/// <param name="i_Param">発動するスキル効果パラメーターのID名</param>
			public List<CStatusEffect> Exec(CStatusEffect.ActiveTiming i_ActivateTiming)
			{
				// Unlike the ID overload, every effect with the given timing runs, including
				// several effects that share an ID, and each is returned in list order.
				var Ret = new List<CStatusEffect>();

				foreach(var data in m_List.Where(x => x.m_ActiveTiming == i_ActivateTiming))
				{
					data.Execute();
					Ret.Add(data);
				}
				return Ret;
			}

			/// <summary>
			/// 	ステータスを付与する
			/// </summary>
			/// <param name="i_Param">付与対象のスキルエフェクト</param>
			/// <param name="i_Prov">仮付与か否か</param>
			/// <param name="i_DelStatusEffects">消したステータスの記録</param>
			/// <param name="i_CountUpTiming">付与したターンに、持続カウントを進めるかどうか</param>
			/// <param name="i_AddParam">付与の種類。ForceOkなら抽選を無視して付与する</param>
			/// <param name="i_LotOccRelationalEffect">ダメージ付与抽選の時に、挑戦者の発生系の抽選を無視するか</param>
			/// <returns></returns>
			public CStatusEffect Add(CSkillEffect i_Param, bool i_Prov, List<CStatusEffect> i_DelStatusEffects, CStatusEffect.CountUpTiming i_CountUpTiming, CSkillEffect.AddParam i_AddParam, bool i_LotOccRelationalEffect)
			{
				// ForceNg and a failed Normal check both return a result-only CStatusEffect that
				// is never added to m_List. So the return value is never null, and callers must
				// tell a real effect from a NoEffect or Miss result.
				if(i_AddParam == CSkillEffect.AddParam.ForceNg)
				{
					return new CStatusEffect(CSkillEffect.AddResult.NoEffect);
				}
				else if(i_AddParam == CSkillEffect.AddParam.Normal)
				{
					//	発動する条件を満たしているかどうか
					//	このターン発動してないかと、同ターンに下位持続系は複数かからないかをチェック
					if(!CSkillDuplication.Check(i_Param.m_SkillEffectID, m_Unit, i_DelStatusEffects))
					{
						// The duplication check failed, for example because the effect already
						// applied this turn. This is reported as NoEffect rather than Miss.
						return new CStatusEffect(CSkillEffect.AddResult.NoEffect);
					}

					//条件の確率を満たしてるか確認
					if(!i_Param.LotGrant(m_Unit, i_LotOccRelationalEffect))
					{
						// The probability lot failed; the result is marked Miss so callers can
						// show a miss instead of "no effect".
						return new CStatusEffect(CSkillEffect.AddResult.Miss);
					}
				}
				
				// Any add parameter other than ForceNg and Normal skips both checks and reaches
				// this point directly. The effect takes the current m_Order value as its sequence
				// number.
				var added = new CStatusEffect(m_Unit, i_Param, i_CountUpTiming, i_Prov, m_Order++);
				
				// Once an effect is in m_List, Update, the removal methods and every modifier
				// getter can see it.
				m_List.Add(added);
				CBattleHistory.m_Instance.AddNewStatusEffect(m_Unit, i_Param.m_SkillEffectID);

				// The skill effect also keeps every instance it created, so the same effect object
				// is now referenced from two lists.
				i_Param.m_AddStatusEffectList.Add(added);

				return added;
			}

			/// <summary>
			/// Differs from Add in three ways: there is no duplication check, a failed lot returns
			/// null instead of a Miss object, and CountUpTiming is always None. Callers therefore
			/// have to handle a NoEffect object, null, and a real mode effect.
			/// </summary>
			public CStatusEffectMode AddMode(CSkillEffect i_Param, bool i_Prov, CSkillEffect.AddParam i_AddParam, bool i_LotOccRelationalEffect)
			{
				if(i_AddParam == CSkillEffect.AddParam.ForceNg)
				{
					return new CStatusEffectMode(CSkillEffect.AddResult.NoEffect);
				}
				else if(i_AddParam == CSkillEffect.AddParam.Normal )
				{
					//条件の確率を満たしてるか確認
					if(!i_Param.LotGrant(m_Unit, i_LotOccRelationalEffect))
					{
						return null;
					}
				}

				// i_AddParam is passed on to the mode effect constructor, while Add does not pass
				// it to its effects.
				var added = new CStatusEffectMode(m_Unit, i_Param, CStatusEffect.CountUpTiming.None, i_Prov, m_Order++, i_AddParam);

				m_List.Add(added);
				// Mode additions go to a separate history entry (AddNewMode), but their removal is
				// logged through AddLostStatusEffect under the mode ID.
				CBattleHistory.m_Instance.AddNewMode(m_Unit, i_Param.m_SkillEffectID);

				i_Param.m_AddStatusEffectList.Add(added);

				return added;
			}

			/// <summary>
			/// Removes every removable effect (m_bNotRepair not set) with the given skill effect
			/// ID, then re-syncs the intercept cache. Only effects marked m_bNotRepair can still
			/// match the ID afterwards.
			/// </summary>
			public List<CStatusEffect> Delete(string i_ID)
			{
				var ret = new List<CStatusEffect>();
				foreach(CStatusEffect data in m_List)
				{
					// Effects with m_bNotRepair survive this method, and they also survive every
					// other removal path except DeleteTimeout.
					if(data.m_SkillEffect.m_bNotRepair)
						continue;
					if(data.m_SkillEffect.m_SkillEffectID != i_ID)
						continue;

					ret.Add(data);
				}

				// Matches are collected in a first loop and removed in this second one, so m_List
				// is never changed while it is being enumerated.
				foreach(CStatusEffect data in ret)
				{
					data.m_DeleteFunc?.Invoke();

					m_List.Remove(data);

					//バトル履歴変更
					if(data is CStatusEffectMode)
					{
						DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(data.m_SkillEffect.m_ModeEffectID);
						CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, modeEffect.m_sModeID);
					}
					else
					{
						CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, data.m_SkillEffect.m_SkillEffectID);
					}

					//行動前イベントの発動確率抽選して済み一覧から削除
					if(IsActInterceptID(data.m_SkillEffect.m_SkillEffectID) && m_ActInterceptState.Contains(data.m_SkillEffect.m_SkillEffectID))
					{
						// The ID is dropped from the cache first; the next loop adds it back only
						// if an effect with that ID that stayed behind passes a fresh lot.
						m_ActInterceptState.Remove(data.m_SkillEffect.m_SkillEffectID);
					}
				}

				//行動前イベントの発動確率抽選
				foreach(CStatusEffect data in ret)
				{
					// If two removed effects share an ID, the Contains check lets only the first
					// one trigger a fresh lot for that ID.
					if(IsActInterceptID(data.m_SkillEffect.m_SkillEffectID) && !m_ActInterceptState.Contains(data.m_SkillEffect.m_SkillEffectID))
					{
						// ToArray runs the whole filter, so LotOccur runs once for each remaining
						// effect with this ID rather than stopping at the first pass. Each call
						// can consume random draws.
						var matchStatus = m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == data.m_SkillEffect.m_SkillEffectID && x.m_SkillEffect.LotOccur(m_Unit, true)).ToArray();
						if(matchStatus.Count() > 0)
						{
							//1つでも抽選通った時
							m_ActInterceptState.Add(data.m_SkillEffect.m_SkillEffectID);
						}
					}
				}

				return ret;
			}

			/// <summary>
			/// Matches effects by the mode ID found in the mode setting table. Effects without a
			/// mode setting (GetData returned null) are skipped, and removable effects with the
			/// given mode ID are removed and returned.
			/// </summary>
			public List<CStatusEffect> DeleteMode(string i_ID)
			{
				var ret = new List<CStatusEffect>();
				foreach(CStatusEffect data in m_List)
				{
					if(data.m_SkillEffect.m_bNotRepair)
						continue;
					// The lookup uses each effect's m_ModeEffectID; a null result marks the effect
					// as a non-mode effect.
					DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(data.m_SkillEffect.m_ModeEffectID);
					if(modeEffect == null)
						continue;
					if(i_ID != modeEffect.m_sModeID)
						continue;
					
					ret.Add(data);
				}

				foreach(CStatusEffect data in ret)
				{
					data.m_DeleteFunc?.Invoke();

					m_List.Remove(data);

					//モードなのでモード履歴変更
					DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(data.m_SkillEffect.m_ModeEffectID);
					// Every effect removed here matched a mode setting in the first loop, so this
					// lookup finds the same mode ID again.
					CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, modeEffect.m_sModeID);

					//行動前イベントの発動確率抽選
					if(m_ActInterceptState.Contains(data.m_SkillEffect.m_SkillEffectID))
					{
						// Unlike Delete(string), the cache entry is removed without checking
						// IsActInterceptID first; the Contains test is enough because only IDs in
						// the cache can be removed.
						m_ActInterceptState.Remove(data.m_SkillEffect.m_SkillEffectID);
					}
				}

				//行動前イベントの発動確率抽選
				foreach(CStatusEffect data in ret)
				{
					// Same re-roll step as in Delete(string): the ID is added back only if an
					// effect left with that ID passes its lot again.
					if(IsActInterceptID(data.m_SkillEffect.m_SkillEffectID) && !m_ActInterceptState.Contains(data.m_SkillEffect.m_SkillEffectID))
					{
						var matchStatus = m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == data.m_SkillEffect.m_SkillEffectID && x.m_SkillEffect.LotOccur(m_Unit, true)).ToArray();
						if(matchStatus.Count() > 0)
						{
							//1つでも抽選通った時
							m_ActInterceptState.Add(data.m_SkillEffect.m_SkillEffectID);
						}
					}
				}

				return ret;
			}

			/// <summary>
			/// Removes one randomly chosen removable effect whose category is a condition and
			/// returns it, or returns null when there is none.
			/// </summary>
			public CStatusEffect DeleteConditionRandom()
			{
				// The query is lazy. Count() and ToArray() below each run it again, which is safe
				// because m_List does not change between them.
				var conditionList = m_List.Where(x => !x.m_SkillEffect.m_bNotRepair && x.GetCategory().IsCondition());

				//コンディションのがない場合
				var conditionListCount = conditionList.Count();
				if(conditionListCount == 0)
				{
					return null;
				}

				//消す候補が複数ある場合は乱数使用して、決める。
				uint randVal = CGameManager.m_BtlRand.Rand((uint)(conditionListCount-1));
				// The value from Rand(count - 1) is used directly as an index into the candidate
				// array. The draw comes from the shared battle RNG, so adding, removing or
				// reordering random draws changes every later result.
				CStatusEffect delete = conditionList.ToArray()[randVal];

				// The chosen effect's callback runs before it is removed, the same order used by
				// all the other removal paths.
				delete.m_DeleteFunc?.Invoke();

				m_List.Remove(delete);

				//バトル履歴変更
				if(delete is CStatusEffectMode)
				{
					DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(delete.m_SkillEffect.m_ModeEffectID);
					CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, modeEffect.m_sModeID);
				}
				else
				{
					CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, delete.m_SkillEffect.m_SkillEffectID);
				}

				//行動前イベントの発動確率抽選
				if(m_ActInterceptState.Contains(delete.m_SkillEffect.m_SkillEffectID))
				{
					// The removed effect's ID stays in the cache only if another effect with that
					// ID is still present and passes a new lot. IDs that were never cached are not
					// rolled at all.
					var matchStatus = m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == delete.m_SkillEffect.m_SkillEffectID && x.m_SkillEffect.LotOccur(m_Unit, true)).ToArray();
					if(matchStatus.Count() == 0)
					{
						//もう消したから付与されているのがなくなる場合
						m_ActInterceptState.Remove(delete.m_SkillEffect.m_SkillEffectID);
					}
				}

				return delete;
			}

			/// <summary>
			/// Same as DeleteConditionRandom, but candidates are removable effects whose category
			/// IsAtkBuff; the random pick and cache handling are the same.
			/// </summary>
			public CStatusEffect DeleteAtkBuffRandom()
			{
				var conditionList = m_List.Where(x => !x.m_SkillEffect.m_bNotRepair && x.GetCategory().IsAtkBuff());

				//バッドステータスのがない場合
				var conditionListCount = conditionList.Count();
				if(conditionListCount == 0)
				{
					return null;
				}

				//消す候補が複数ある場合は乱数使用して、決める。
				uint randVal = CGameManager.m_BtlRand.Rand((uint)(conditionListCount-1));
				// Index taken from the shared battle RNG; see DeleteConditionRandom for how the
				// draw is used.
				CStatusEffect delete = conditionList.ToArray()[randVal];

				delete.m_DeleteFunc?.Invoke();

				m_List.Remove(delete);

				//バトル履歴変更
				if(delete is CStatusEffectMode)
				{
					DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(delete.m_SkillEffect.m_ModeEffectID);
					CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, modeEffect.m_sModeID);
				}
				else
				{
					CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, delete.m_SkillEffect.m_SkillEffectID);
				}

				//行動前イベントの発動確率抽選
				if(m_ActInterceptState.Contains(delete.m_SkillEffect.m_SkillEffectID))
				{
					var matchStatus = m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == delete.m_SkillEffect.m_SkillEffectID && x.m_SkillEffect.LotOccur(m_Unit, true)).ToArray();
					if(matchStatus.Count() == 0)
					{
						//もう消したから付与されているのがなくなる場合
						m_ActInterceptState.Remove(delete.m_SkillEffect.m_SkillEffectID);
					}
				}

				return delete;
			}

			/// <summary>
			/// Same random removal pattern, with candidates limited to removable effects whose
			/// category IsDefBuff.
			/// </summary>
			public CStatusEffect DeleteDefBuffRandom()
			{
				var conditionList = m_List.Where(x => !x.m_SkillEffect.m_bNotRepair && x.GetCategory().IsDefBuff());

				//バッドステータスのがない場合
				var conditionListCount = conditionList.Count();
				if(conditionListCount == 0)
				{
					return null;
				}

				//消す候補が複数ある場合は乱数使用して、決める。
				uint randVal = CGameManager.m_BtlRand.Rand((uint)(conditionListCount-1));
				CStatusEffect delete = conditionList.ToArray()[randVal];

				delete.m_DeleteFunc?.Invoke();

				m_List.Remove(delete);

				//バトル履歴変更
				if(delete is CStatusEffectMode)
				{
					DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(delete.m_SkillEffect.m_ModeEffectID);
					CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, modeEffect.m_sModeID);
				}
				else
				{
					CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, delete.m_SkillEffect.m_SkillEffectID);
				}

				//行動前イベントの発動確率抽選
				if(m_ActInterceptState.Contains(delete.m_SkillEffect.m_SkillEffectID))
				{
					var matchStatus = m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == delete.m_SkillEffect.m_SkillEffectID && x.m_SkillEffect.LotOccur(m_Unit, true)).ToArray();
					if(matchStatus.Count() == 0)
					{
						//もう消したから付与されているのがなくなる場合
						m_ActInterceptState.Remove(delete.m_SkillEffect.m_SkillEffectID);
					}
				}

				return delete;
			}

			/// <summary>
			/// Same random removal pattern, with candidates limited to removable effects whose
			/// category IsBuff.
			/// </summary>
			public CStatusEffect DeleteBuffRandom()
			{
				var conditionList = m_List.Where(x => !x.m_SkillEffect.m_bNotRepair && x.GetCategory().IsBuff());

				//バッドステータスのがない場合
				var conditionListCount = conditionList.Count();
				if(conditionListCount == 0)
				{
					return null;
				}

				//消す候補が複数ある場合は乱数使用して、決める。
				uint randVal = CGameManager.m_BtlRand.Rand((uint)(conditionListCount-1));
				CStatusEffect delete = conditionList.ToArray()[randVal];

				delete.m_DeleteFunc?.Invoke();

				m_List.Remove(delete);

				//バトル履歴変更
				if(delete is CStatusEffectMode)
				{
					DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(delete.m_SkillEffect.m_ModeEffectID);
					CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, modeEffect.m_sModeID);
				}
				else
				{
					CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, delete.m_SkillEffect.m_SkillEffectID);
				}

				//行動前イベントの発動確率抽選
				if(m_ActInterceptState.Contains(delete.m_SkillEffect.m_SkillEffectID))
				{
					var matchStatus = m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == delete.m_SkillEffect.m_SkillEffectID && x.m_SkillEffect.LotOccur(m_Unit, true)).ToArray();
					if(matchStatus.Count() == 0)
					{
						//もう消したから付与されているのがなくなる場合
						m_ActInterceptState.Remove(delete.m_SkillEffect.m_SkillEffectID);
					}
				}

				return delete;
			}

			/// <summary>
			/// Same random removal pattern, with candidates limited to removable effects whose
			/// category IsDebuff.
			/// </summary>
			public CStatusEffect DeleteDebuffRandom()
			{
				var conditionList = m_List.Where(x => !x.m_SkillEffect.m_bNotRepair && x.GetCategory().IsDebuff());

				//バッドステータスのがない場合
				var conditionListCount = conditionList.Count();
				if(conditionListCount == 0)
				{
					return null;
				}

				//消す候補が複数ある場合は乱数使用して、決める。
				uint randVal = CGameManager.m_BtlRand.Rand((uint)(conditionListCount-1));
				CStatusEffect delete = conditionList.ToArray()[randVal];

				delete.m_DeleteFunc?.Invoke();

				m_List.Remove(delete);

				//バトル履歴変更
				if(delete is CStatusEffectMode)
				{
					DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(delete.m_SkillEffect.m_ModeEffectID);
					CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, modeEffect.m_sModeID);
				}
				else
				{
					CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, delete.m_SkillEffect.m_SkillEffectID);
				}

				//行動前イベントの発動確率抽選
				if(m_ActInterceptState.Contains(delete.m_SkillEffect.m_SkillEffectID))
				{
					var matchStatus = m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == delete.m_SkillEffect.m_SkillEffectID && x.m_SkillEffect.LotOccur(m_Unit, true)).ToArray();
					if(matchStatus.Count() == 0)
					{
						//もう消したから付与されているのがなくなる場合
						m_ActInterceptState.Remove(delete.m_SkillEffect.m_SkillEffectID);
					}
				}

				return delete;
			}

			/// <summary>
			/// Removes all removable effects in the "abn" category and returns them; the intercept
			/// cache is then re-synced as in Delete(string).
			/// </summary>
			public List<CStatusEffect> DeleteAllCondition()
			{
				var ret = new List<CStatusEffect>();
				foreach(CStatusEffect data in m_List)
				{
					if(data.m_SkillEffect.m_bNotRepair)
						continue;
					if(!data.GetCategory().IsCategory("abn"))
						continue;

					ret.Add(data);
				}

				foreach(CStatusEffect data in ret)
				{
					data.m_DeleteFunc?.Invoke();

					// Here the history always records the skill effect ID, with no separate
					// mode-ID branch like the other removal paths have.
					m_List.Remove(data);

					//バトル履歴変更
					CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, data.m_SkillEffect.m_SkillEffectID);

					//行動前イベントの発動確率抽選
					if(m_ActInterceptState.Contains(data.m_SkillEffect.m_SkillEffectID))
					{
						m_ActInterceptState.Remove(data.m_SkillEffect.m_SkillEffectID);
					}
				}

				//行動前イベントの発動確率抽選
				foreach(CStatusEffect data in ret)
				{
					if(IsActInterceptID(data.m_SkillEffect.m_SkillEffectID) && !m_ActInterceptState.Contains(data.m_SkillEffect.m_SkillEffectID))
					{
						var matchStatus = m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == data.m_SkillEffect.m_SkillEffectID && x.m_SkillEffect.LotOccur(m_Unit, true)).ToArray();
						if(matchStatus.Count() > 0)
						{
							//1つでも抽選通った時
							m_ActInterceptState.Add(data.m_SkillEffect.m_SkillEffectID);
						}
					}
				}

				return ret;
			}

			//カテゴリ名指定して全消去
			public List<CStatusEffect> DeleteByCategory(string i_CategoryName)
			{
				// Same as DeleteAllCondition, but the category name is chosen by the caller, and
				// mode effects are logged under their mode ID.
				var ret = new List<CStatusEffect>();
				foreach(CStatusEffect data in m_List)
				{
					if(data.m_SkillEffect.m_bNotRepair)
						continue;
					if(!data.GetCategory().IsCategory(i_CategoryName))
						continue;

					ret.Add(data);
				}

				foreach(CStatusEffect data in ret)
				{
					data.m_DeleteFunc?.Invoke();

					m_List.Remove(data);

					//バトル履歴変更
					if(data is CStatusEffectMode)
					{
						DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(data.m_SkillEffect.m_ModeEffectID);
						CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, modeEffect.m_sModeID);
					}
					else
					{
						CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, data.m_SkillEffect.m_SkillEffectID);
					}

					//行動前イベントの発動確率抽選
					if(m_ActInterceptState.Contains(data.m_SkillEffect.m_SkillEffectID))
					{
						m_ActInterceptState.Remove(data.m_SkillEffect.m_SkillEffectID);
					}
				}

				//行動前イベントの発動確率抽選
				foreach(CStatusEffect data in ret)
				{
					if(IsActInterceptID(data.m_SkillEffect.m_SkillEffectID) && !m_ActInterceptState.Contains(data.m_SkillEffect.m_SkillEffectID))
					{
						var matchStatus = m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == data.m_SkillEffect.m_SkillEffectID && x.m_SkillEffect.LotOccur(m_Unit, true)).ToArray();
						if(matchStatus.Count() > 0)
						{
							//1つでも抽選通った時
							m_ActInterceptState.Add(data.m_SkillEffect.m_SkillEffectID);
						}
					}
				}

				return ret;
			}


			/// <summary>
			/// Removes effects whose remaining count is 0. Unlike the other removal paths it does
			/// not skip m_bNotRepair effects, so those expire here too.
			/// </summary>
			public List<CStatusEffect> DeleteTimeout()
			{
				var ret = new List<CStatusEffect>();
				foreach(CStatusEffect data in m_List)
				{
					if(data.GetRemainNum() != 0)
						continue;

					ret.Add(data);
				}

				// Cache updates and the icon refresh run only when something expired, so an empty
				// pass changes neither the cache nor the UI.
				if(ret.Count > 0)
				{
					foreach(CStatusEffect data in ret)
					{
						data.m_DeleteFunc?.Invoke();

						m_List.Remove(data);

						//バトル履歴変更
						if(data is CStatusEffectMode)
						{
							DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(data.m_SkillEffect.m_ModeEffectID);
							CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, modeEffect.m_sModeID);
						}
						else
						{
							CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, data.m_SkillEffect.m_SkillEffectID);
						}

						//行動前イベントの発動確率抽選
						if(m_ActInterceptState.Contains(data.m_SkillEffect.m_SkillEffectID))
						{
							m_ActInterceptState.Remove(data.m_SkillEffect.m_SkillEffectID);
						}
					}

					//行動前イベントの発動確率抽選
					foreach(CStatusEffect data in ret)
					{
						if(IsActInterceptID(data.m_SkillEffect.m_SkillEffectID) && !m_ActInterceptState.Contains(data.m_SkillEffect.m_SkillEffectID))
						{
							var matchStatus = m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == data.m_SkillEffect.m_SkillEffectID && x.m_SkillEffect.LotOccur(m_Unit, true)).ToArray();
							if(matchStatus.Count() > 0)
							{
								//1つでも抽選通った時
								m_ActInterceptState.Add(data.m_SkillEffect.m_SkillEffectID);
							}
						}
					}

					// HPに影響するステータスなのでY座標を変更する必要がある
					if(m_Unit is Galvarex.Unit.CAllyUnit)
					{
						(m_Unit as Galvarex.Unit.CAllyUnit).m_RotationPanel.ApplyStatusEffectIcon();
					}
					else if(m_Unit is Galvarex.Unit.CEnemyUnit)
					{

						var battlefieldEnemySide = CUnitManager.m_Instance.m_FrontEnemyUnits;
						int posIdx = battlefieldEnemySide.IndexOf(m_Unit as Galvarex.Unit.CEnemyUnit);
						Galvarex.Battle.UI.CBtlUiSpine.m_Instance.GetEnemyUI(posIdx)?.ApplyStatusEffectIcon();
					}
				}

				return ret;
			}

			/// <summary>
			/// Removes everything except m_bNotRepair effects and empties the whole intercept
			/// cache. The returned list is the full copy made below, so it also contains the
			/// effects that stayed.
			/// </summary>
			public List<CStatusEffect> Delete()
			{
				
				//このメソッドは
				//保険/致傷回復/食いしばり
				//も消してしまうので、interceptstateは使ってない
				
				
				
				var ret = new List<CStatusEffect>();
				// リストの内容を複製する
				ret.AddRange(m_List);

				// The loop walks the copy, so removing from m_List inside it is allowed.
				foreach(var data in ret)
				{
					if(data.m_SkillEffect.m_bNotRepair) continue;
					data.m_DeleteFunc?.Invoke();

					m_List.Remove(data);

					//バトル履歴変更
					if(data is CStatusEffectMode)
					{
						DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(data.m_SkillEffect.m_ModeEffectID);
						CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, modeEffect.m_sModeID);
					}
					else
					{
						CBattleHistory.m_Instance.AddLostStatusEffect(m_Unit, data.m_SkillEffect.m_SkillEffectID);
					}
				}

				// The cache is cleared as a whole instead of being re-rolled, even when
				// m_bNotRepair intercept effects remain in the list.
				m_ActInterceptState.Clear();

				// ここでIconの更新をする必要はない.
				// バトル終了時に演出を挟まずに強制的に終了するメソッド.
				return ret;
			}

			/// <summary>
			/// Returns true as soon as any effect in the "abn" category is found. Removability,
			/// remaining count and active state are not checked.
			/// </summary>
			public bool IsCondition()
			{
				//	コンディション判定
				//	istatuseffectの中身を全て調べる
				foreach(CStatusEffect data in m_List)
				{
					if(!data.GetCategory().IsCategory("abn"))
						continue;

					//	1項目でも状態異常があったら優先的にその判定を行う
					return true;
				}

				return false;
			}

			/// <summary>
			/// Plain ID search; expired or inactive effects still count as present.
			/// </summary>
			public bool IsExist(string i_ID)
			{
				foreach(CStatusEffect data in m_List)
				{
					if(data.m_SkillEffect.m_SkillEffectID != i_ID)
						continue;
					
					return true;
				}
				return false;
			}

			/// <summary>
			/// Like IsExist(string), but the matching effect must also belong to the given
			/// category.
			/// </summary>
			public bool IsExist(string i_ID, string i_CategoryID )
			{
				//	コンディション判定
				//	istatuseffectの中身を全て調べる
				foreach( CStatusEffect data in m_List )
				{
					if( data.m_SkillEffect.m_SkillEffectID != i_ID )
						continue;
					if( !data.GetCategory().IsCategory( i_CategoryID ) )
						continue;

					return true;
				}

				return false;
			}

			/// <summary>
			/// With the default empty ID, any effect whose category IsBuff makes this true; with an
			/// ID, only effects having that ID are checked.
			/// </summary>
			public bool IsExistBuff(string i_ID="")
			{
				foreach(CStatusEffect data in m_List)
				{
					if(i_ID != "" )
					{
						if(i_ID != data.m_SkillEffect.m_SkillEffectID) continue;
					}

					//	Acc,Eva,または通常ATKDEF強化
					if(data.GetCategory().IsBuff())
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Mirror of IsExistBuff for the debuff category, with the same empty-ID rule.
			/// </summary>
			public bool IsExistDebuff(string i_ID="")
			{
				foreach(CStatusEffect data in m_List)
				{
					if(i_ID != "" )
					{
						if(i_ID != data.m_SkillEffect.m_SkillEffectID) continue;
					}

					//	Acc,Eva,または通常ATKDEF弱体化
					if(data.GetCategory().IsDebuff())
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// An effect counts as a mode when its m_ModeEffectID resolves to a mode setting. With
			/// an ID, that mode's m_sModeID must also equal it.
			/// </summary>
			public bool IsExistMode(string i_ID="")
			{
				foreach(CStatusEffect data in m_List)
				{
					// The mode lookup runs for every effect, even when a non-empty ID could be
					// compared without it.
					DSkillModeEffectSettingData modeEffect = DSkillModeEffectSetting.GetData(data.m_SkillEffect.m_ModeEffectID);
					if(i_ID != "")
					{
						if(modeEffect == null) continue;
						if(i_ID == modeEffect.m_sModeID)
						{
							return true;
						}
					}
					else
					{
						if(modeEffect == null) continue;
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Each of the following checks looks for one fixed skill effect ID and returns on the
			/// first hit; remaining count and active state are ignored.
			/// </summary>
			public bool IsExistMostFixedTarget()
			{
				foreach(CStatusEffect data in m_List)
				{
					// ターゲット固定.
					if(data.m_SkillEffect.m_SkillEffectID == "tgt_ope_10")
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Same single-ID scan as IsExistMostFixedTarget, for a different ID.
			/// </summary>
			public bool IsExistFixedTarget()
			{
				foreach(CStatusEffect data in m_List)
				{
					// ターゲット固定.
					if(data.m_SkillEffect.m_SkillEffectID == "tgt_ope_9")
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Same single-ID scan, for the ID named in the comment inside.
			/// </summary>
			public bool IsExistDodge()
			{
				foreach(CStatusEffect data in m_List)
				{
					// 必中無効.
					if(data.m_SkillEffect.m_SkillEffectID == "exc_60")
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Same single-ID scan, for the ID named in the comment inside.
			/// </summary>
			public bool IsExistSurehit()
			{
				foreach(CStatusEffect data in m_List)
				{
					// 回避無効.
					if(data.m_SkillEffect.m_SkillEffectID == "exc_61")
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Same single-ID scan, for the ID named in the comment inside.
			/// </summary>
			public bool IsExistInvincible()
			{
				foreach(CStatusEffect data in m_List)
				{
					// 無敵.
					if(data.m_SkillEffect.m_SkillEffectID == "exc_62")
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Same single-ID scan, for the ID named in the comment inside.
			/// </summary>
			public bool IsExistInvalidInvincible()
			{
				foreach(CStatusEffect data in m_List)
				{
					// 無敵無効.
					if(data.m_SkillEffect.m_SkillEffectID == "exc_63")
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Rolls occurrence for each live effect and stores Occ or None in ActiveState, which
			/// the Get... methods later read in active-only mode.
			/// </summary>
			public void LotOccur()
			{
				foreach(var data in m_List)
				{
					//transform_bでは「回復補正の復活と封印」は発動しない
					if(CBattle.m_Instance.m_PvESequence.m_State is BackUnitState)
					{
						// While the battle sequence is in BackUnitState, only rcvr_20 and rcvr_21
						// are rolled and every other effect keeps its previous state.
						if(data.m_SkillEffect.m_SkillEffectID != "rcvr_20" && data.m_SkillEffect.m_SkillEffectID != "rcvr_21")
						{
							continue;
						}
					}
					else
					{
						//どっちでもない通常挙動のとき母艦で見ないやつ、とくにトランスフォームBで何体も生成される系のやつ
						if(data.m_SkillEffect.m_SkillEffectID == "rcvr_20" || data.m_SkillEffect.m_SkillEffectID == "rcvr_21")
						{
							// In every other sequence state these two IDs are skipped here;
							// GetBackHealAddition reads them.
							continue;
						}
					}

					//	おそらく残り時間
					if(data.GetRemainNum() == 0 )
					{
						// An effect with 0 remaining is not rolled and keeps whatever ActiveState
						// it had.
						continue;
					}

					if(data.m_SkillEffect.LotOccur(m_Unit, true))
					{
						data.m_ActiveState = CStatusEffect.ActiveState.Occ;
					}
					else
					{
						data.m_ActiveState = CStatusEffect.ActiveState.None;
					}
				}
			}

			/// <summary>
			/// Like LotOccur, but only heal-taken up and down effects are rolled; all others keep
			/// their state.
			/// </summary>
			public void LotOccurAddEffectState()
			{
				foreach(var data in m_List)
				{
					//	遷移系のスキル効果のみ
					if(!Galvarex.Battle.Skill.CSkillEffectID.IsHealTakenUp(data.m_SkillEffect.m_SkillEffectID) &&
					   !Galvarex.Battle.Skill.CSkillEffectID.IsHealTakenDown(data.m_SkillEffect.m_SkillEffectID) )
					{
						continue;
					}

					//	おそらく残り時間
					if(data.GetRemainNum() == 0 )
					{
						continue;
					}

					if(data.m_SkillEffect.LotOccur(m_Unit, true))
					{
						data.m_ActiveState = CStatusEffect.ActiveState.Occ;
					}
					else
					{
						data.m_ActiveState = CStatusEffect.ActiveState.None;
					}
				}
			}

			/// <summary>
			/// 行動前に抽選を行うスキル効果はここで抽選する
			/// </summary>
			/// <param name="i_SkillParam"></param>
			public void LotOccurActBefore(AbstractSkillParam i_SkillParam)
			{
				// Runs the single-effect overload for each effect in list order, so their random
				// draws happen in that order.
				foreach(var data in m_List)
				{
					LotOccurActBefore(i_SkillParam, data);
				}
			}

			/// <summary>
			/// 行動前に抽選を行うスキル効果はここで抽選する
			/// </summary>
			/// <param name="i_SkillParam"></param>
			/// <param name="i_StatusEffect"></param>
			public void LotOccurActBefore(AbstractSkillParam i_SkillParam, CStatusEffect i_StatusEffect)
			{
				//	行動前に抽選を行うスキル効果はここでは抽選を行わない
				if(CSkillEffect.m_AddRelation.ContainsKey(i_StatusEffect.m_SkillEffect.m_SkillEffectID)
					|| i_StatusEffect.m_SkillEffect.m_SkillEffectID == "rcvr_2"
					|| i_StatusEffect.m_SkillEffect.m_SkillEffectID == "rcvr_20"
					|| i_StatusEffect.m_SkillEffect.m_SkillEffectID == "rcvr_21")
				{
					// Effects keyed in m_AddRelation, along with rcvr_2, rcvr_20 and rcvr_21, are
					// not rolled here and keep their current ActiveState.
					return;
				}

				//バフによるダメージ系アップダウンは攻撃者が抽選する
				if(m_Unit != i_SkillParam.m_Unit)
				{
					// When this manager's unit is not the acting unit, dealt-side damage and heal
					// modifiers are left to the attacker; see the existing comments.
					if(Galvarex.Battle.Skill.CSkillEffectID.IsDamageDealtUp(i_StatusEffect.m_SkillEffect.m_SkillEffectID) ||
						Galvarex.Battle.Skill.CSkillEffectID.IsDamageDealtDown(i_StatusEffect.m_SkillEffect.m_SkillEffectID) ||
						Galvarex.Battle.Skill.CSkillEffectID.IsSpecialSkillDmgDealtUp(i_StatusEffect.m_SkillEffect.m_SkillEffectID) ||
						Galvarex.Battle.Skill.CSkillEffectID.IsSpecialSkillDmgDealtDown(i_StatusEffect.m_SkillEffect.m_SkillEffectID) ||
						Galvarex.Battle.Skill.CSkillEffectID.IsSmashDmgDealtUp(i_StatusEffect.m_SkillEffect.m_SkillEffectID ) ||
						Galvarex.Battle.Skill.CSkillEffectID.IsTrueDmgDealtUp(i_StatusEffect.m_SkillEffect.m_SkillEffectID) ||
						Galvarex.Battle.Skill.CSkillEffectID.IsTrueDmgDealtDown(i_StatusEffect.m_SkillEffect.m_SkillEffectID) ||
						Galvarex.Battle.Skill.CSkillEffectID.IsHealDealtUp(i_StatusEffect.m_SkillEffect.m_SkillEffectID) ||
						Galvarex.Battle.Skill.CSkillEffectID.IsHealDealtDown(i_StatusEffect.m_SkillEffect.m_SkillEffectID)
					)
					{
						//	攻撃者が行う
						return;
					}
				}

				//	おそらく残り時間
				if(i_StatusEffect.GetRemainNum() == 0 )
				{
					// As in the other roll methods, an effect with 0 remaining keeps its previous
					// state.
					return;
				}

				if(i_StatusEffect.m_SkillEffect.LotOccur(m_Unit, true))
				{
					i_StatusEffect.m_ActiveState = CStatusEffect.ActiveState.Occ;
				}
				else
				{
					i_StatusEffect.m_ActiveState = CStatusEffect.ActiveState.None;
				}
			}

			public void AddHpMax(CStatusEffect i_StatusEffect)
			{
				// The amount is the flat value plus, when the percent is above 0, the percent of
				// base max HP plus fragment max HP. Example: flat 100, base 5000, fragment 1000,
				// percent 0.1 gives 100 + 600 = 700.
				long value = (long)i_StatusEffect.m_SkillEffect.m_EffectValue;
				float percent = (float)i_StatusEffect.m_SkillEffect.m_EffectPercent;
				if(percent > 0.0f)
				{
					//	固定値分回復
					long baseHpMax = m_Unit.m_Param.GetBaseHpMax();

					// Fragment max HP is included only when the unit has fragment parameters.
					if(m_Unit.m_FragmentParam != null)
					{
						baseHpMax += m_Unit.m_FragmentParam.m_HpMax;
					}

					//	割合回復
					value += (long)(baseHpMax * percent);
				}

				// Extra max HP is raised before the heal, so the unit's maximum already includes
				// it when AddHp runs.
				m_HpMaxAdd += value;

				// Heals by the same amount that was added to max HP.
				m_Unit.AddHp(value);

				//表記上は、回復扱いとして記録する.
				i_StatusEffect.SetValue( i_StatusEffect.GetValue() + value );
				// The gain also counts toward the battle's HP-healed achievement total.
				CBattle.m_Instance.m_Achievement.m_HPHeal += value;
			}

			public void DelHpMax(CStatusEffect i_StatusEffect)
			{
				// Uses the same formula as AddHpMax. The amount is recomputed from the current
				// base and fragment max HP, so it equals what AddHpMax added only if those values
				// are unchanged.
				long value = (long)i_StatusEffect.m_SkillEffect.m_EffectValue;
				float percent = (float)i_StatusEffect.m_SkillEffect.m_EffectPercent;
				if(percent > 0.0f)
				{
					//	固定値分回復
					long baseHpMax = m_Unit.m_Param.GetBaseHpMax();

					if(m_Unit.m_FragmentParam != null)
					{
						baseHpMax += m_Unit.m_FragmentParam.m_HpMax;
					}

					//	割合回復
					value += (long)(baseHpMax * percent);
				}

				// Lowers the running extra max HP by the recomputed amount.
				m_HpMaxAdd -= value;

				// AddHp is called with 0, so no HP is added or taken here.
				m_Unit.AddHp(0);

				// Unlike AddHpMax, which adds to the stored value, this overwrites it with the
				// amount just computed.
				i_StatusEffect.SetValue( value );
			}

			#region キラー取得

			/// <summary>
			/// キラー率を取得
			/// </summary>
			/// <param name="i_Target">対象</param>
			/// <param name="o_ActStatusEffect">影響を受けた状態変化</param>
			public double GetKillerBonus(Galvarex.Unit.AbstractUnit i_Target, out List<CStatusEffect> o_ActStatusEffect)
			{
				// Output list of every effect that contributed, on either side, so callers can
				// show or log them.
				o_ActStatusEffect = new List<CStatusEffect>();

				// Summed over two passes: this unit's own killer triggers against the target, then
				// the target's triggers against this unit. Example: own +0.3, target anti-killer
				// 0.1 and target weak 0.2 give 0.3 - 0.1 + 0.2 = 0.4.
				double ret = 0;
				//	闘志
				foreach(CStatusEffect data in m_List)
				{
					// Effects whose last lot failed (None) or that have 0 remaining are ignored in
					// both passes.
					if(data.m_ActiveState == CStatusEffect.ActiveState.None )
						continue;
					if(data.GetRemainNum() == 0 )
						continue;

					if(data.m_KillerTrigger == null)
						continue;

					//	実際に打撃か呪縛、または発動のみの状態変化効果か
					if(!data.m_KillerTrigger.IsEffTypeAtk() && !data.m_KillerTrigger.IsEffTypeStatusEffect())
						continue;

					//	成立条件を満たしたら.
					if(!data.m_KillerTrigger.IsSuccess(i_Target))
						continue;

					// A successful own trigger adds its value, and the effect is marked Used so
					// that it is consumed.
					ret += data.m_KillerTrigger.m_Value;
					data.m_ActiveState = CStatusEffect.ActiveState.Used;

					o_ActStatusEffect.Add(data);
				}

				//	セルフカウンター
				foreach(CStatusEffect data in i_Target.m_StatusEffectMgr.m_List)
				{
					// Reads the target manager's private list directly, which C# allows within the
					// same class.
					if(data.m_ActiveState == CStatusEffect.ActiveState.None )
						continue;
					if(data.GetRemainNum() == 0 )
						continue;

					if(data.m_KillerTrigger == null)
						continue;

					//	成立条件を満たしたら.
					//(ここでは成立させた側を対象にして判定する)
					if(!data.m_KillerTrigger.IsSuccess(m_Unit))
						continue;

					// Unlike the first pass, the effect type is not filtered first; only
					// anti-killer and weak triggers change the result.
					double val = data.m_KillerTrigger.m_Value;

					//	相手に対して発動したい対象
					if(data.m_KillerTrigger.IsEffTypeAntiKiller())
					{
						// Anti-killer triggers on the target lower this unit's bonus against it,
						// while weak triggers raise it; a trigger of any other type is neither
						// counted nor marked.
						val = -val;//	エフェクトの種類がダウンだったらマイナス値
						ret += val;
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
						o_ActStatusEffect.Add(data);
					}
					else if(data.m_KillerTrigger.IsEffTypeWeak())	//	自身対して発動したい対象
					{
						ret += val;
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
						o_ActStatusEffect.Add(data);
					}
				}

				return ret;
			}
			#endregion

			#region ステータス修正系ステータス効果抽選

			public bool LotOccProbability(string i_ID)
			{
				// unitInfo is built once, before the loop, and reused in each log line.
				string unitID = m_Unit.m_Param.GetParamID();
				string unitInfo = "対象[" + m_Unit.m_Param.m_ID + ":" + m_Unit.m_Param.GetName() + "]";
				foreach(var data in m_List)
				{
					if(data.m_SkillEffect.m_SkillEffectID != i_ID)
						continue;

					//	計算後に蓄積されるブレがあるので、正規化を行う(0～10000を得る)
					int occ = (int)(data.m_SkillEffect.m_OccProb * (100.0f));

					// OccProb is treated as a percent and scaled to hundredths, then clamped to
					// 0..10000. For example, 37.5 gives 3750, and values below 0 or above 100
					// become 0 or 10000.
					if(occ < 0) { occ = 0; }
					if(occ > 10000) { occ = 10000; }

					//	1～10000を得る
					UInt32 lotRes = CGameManager.m_BtlRand.Rand( 1, 10000 );

					//抽選成功かどうか
					bool isSucsess = lotRes <= occ;

					// The log shows occ × 0.01 as a percentage, so 3750 prints as 37.50.
					CBattle.Log(string.Format("{0}抽選 {1} {2} -> {3:F2}(％) : {4:F2}(乱数)",
						data.GetName(),
						unitInfo,
						isSucsess ? "成功" : "失敗",
						( occ ) * ( 100.00d * 0.0001d ),
						lotRes * ( 100.00d * 0.0001d )
						), false );

					// Each effect with the ID gets its own roll until one passes. Two effects at
					// 50 each therefore succeed with a combined chance of 75%.
					if(isSucsess)
					{
						return true;
					}
				}
				
				return false;

			}

			/// <summary>
			/// Adds param_1/3/5/7 and subtracts param_2/4/6/8. i_Buff applies to both groups, so a
			/// "down" effect is subtracted only if its category is a buff.
			/// </summary>
			public Int64 GetBuffHpMax(bool i_ActOnly, bool i_Buff)
			{
				Int64 ret = 0;
				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == "param_1" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_3" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_5" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_7"))
				{
					if(i_Buff)
					{
						if(!data.GetCategory().IsBuff())
						{
							continue;
						}
					}
					// In active-only mode an effect counts only if its ActiveState is not None and
					// it has remaining count. Because Used is not None, a Used effect still counts
					// on later calls.
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (Int64)data.GetValue();

					// Marking Used records that the effect was consumed by this calculation; it
					// has no effect when i_ActOnly is false.
					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}
				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == "param_2" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_4" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_6" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_8"))
				{
					if(i_Buff)
					{
						if(!data.GetCategory().IsBuff())
						{
							continue;
						}
					}
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (Int64)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}

			/// <summary>
			/// 物理攻撃力強化ステータス効果量を取得
			/// </summary>
			/// <param name="i_Buff">バフデバフを分けている</param>
			public float GetPhyAtkAddition(bool i_ActOnly = true, bool i_Buff = false)
			{
				// Physical attack modifier. Adds param_13/15/17/19/21/22/69, subtracts
				// param_14/16/18/20, and uses the same i_Buff and i_ActOnly rules as GetBuffHpMax.
				float ret = 0;
				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == "param_13" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_15" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_17" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_19" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_21" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_22" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_69" ))
				{
					if(i_Buff)
					{
						if(!data.GetCategory().IsBuff())
						{
							continue;
						}
					}
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}
				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == "param_14" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_16" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_18" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_20" ))
				{
					if(i_Buff)
					{
						if(!data.GetCategory().IsBuff())
						{
							continue;
						}
					}
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}

			/// <summary>
			/// 特殊攻撃力強化ステータス効果量を取得
			/// </summary>
			/// <param name="i_Buff">バフデバフを分けている</param>
			public float GetSpeAtkAddition(bool i_ActOnly = true, bool i_Buff = false)
			{
				// Special attack modifier. Adds param_41/43/45/47/49/50, subtracts
				// param_42/44/46/48, with the same filtering and Used marking.
				float ret = 0;
				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == "param_41" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_43" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_45" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_47" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_49" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_50" ))
				{
					if(i_Buff)
					{
						if(!data.GetCategory().IsBuff())
						{
							continue;
						}
					}
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}
				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == "param_42" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_44" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_46" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_48" ))
				{
					if(i_Buff)
					{
						if(!data.GetCategory().IsBuff())
						{
							continue;
						}
					}
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}

			/// <summary>
			/// 物理防御力強化ステータス効果量を取得
			/// </summary>
			/// <param name="i_Buff">バフデバフを分けている</param>
			public float GetPhyDefAddition(bool i_ActOnly = true, bool i_Buff = false)
			{
				// Physical defence modifier. Adds param_27/29/31/33/35/36, subtracts
				// param_28/30/32/34, with the same filtering and Used marking.
				float ret = 0;
				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == "param_27" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_29" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_31" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_33" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_35" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_36" ))
				{
					if(i_Buff)
					{
						if(!data.GetCategory().IsBuff())
						{
							continue;
						}
					}
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}
				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == "param_28" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_30" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_32" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_34" ))
				{
					if(i_Buff)
					{
						if(!data.GetCategory().IsBuff())
						{
							continue;
						}
					}
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}

			/// <summary>
			/// 特殊防御力強化ステータス効果量を取得
			/// </summary>
			/// <param name="i_Buff">バフデバフを分けている</param>
			public float GetSpeDefAddition(bool i_ActOnly = true, bool i_Buff = false)
			{
				// Special defence modifier. Adds param_55/57/59/61/63/64, subtracts
				// param_56/58/60/62, with the same filtering and Used marking.
				float ret = 0;
				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == "param_55" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_57" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_59" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_61" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_63" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_64" ))
				{
					if(i_Buff)
					{
						if(!data.GetCategory().IsBuff())
						{
							continue;
						}
					}
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}
				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == "param_56" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_58" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_60" ||
												 x.m_SkillEffect.m_SkillEffectID == "param_62" ))
				{
					if(i_Buff)
					{
						if(!data.GetCategory().IsBuff())
						{
							continue;
						}
					}
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}

			#region クリ
			/// <summary>
			/// クリティカル発生率補正ステータス効果量を取得
			/// </summary>
			public float GetCriticalIncidenceAddition(bool i_ActOnly = true)
			{
				// Critical incidence from non-passive skill effects only. Together with the
				// passive version, each matching effect is counted by exactly one of the two
				// methods.
				float ret = 0;
				foreach(var data in m_List.Where(x => CSkillEffectID.IsCriticalIncidenceUp(x.m_SkillEffect.m_SkillEffectID) && !(x.m_SkillEffect.m_SkillParam is CPassiveSkillParam)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => CSkillEffectID.IsCriticalIncidenceDown(x.m_SkillEffect.m_SkillEffectID) && !(x.m_SkillEffect.m_SkillParam is CPassiveSkillParam)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}


				return ret;
			}
			/// <summary>
			/// クリティカル発生率補正ステータス効果量を取得(パッシブ用)
			/// </summary>
			public float GetCriticalIncidenceAdditionPassive(bool i_ActOnly = true)
			{
				// The passive counterpart, limited to effects whose skill parameter is a
				// CPassiveSkillParam.
				float ret = 0;
				foreach(var data in m_List.Where(x => CSkillEffectID.IsCriticalIncidenceUp(x.m_SkillEffect.m_SkillEffectID) && (x.m_SkillEffect.m_SkillParam is CPassiveSkillParam)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => CSkillEffectID.IsCriticalIncidenceDown(x.m_SkillEffect.m_SkillEffectID) && (x.m_SkillEffect.m_SkillParam is CPassiveSkillParam)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}


				return ret;
			}

			/// <summary>
			/// クリティカル増幅補正ステータス効果量を取得
			/// </summary>
			public float GetCriticalAmplificationAddition(bool i_ActOnly)
			{
				// Critical amplification has no passive split, and i_ActOnly has no default, so
				// callers must choose.
				float ret = 0;
				foreach(var data in m_List.Where(x => CSkillEffectID.IsCriticalAmplificationUp(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => CSkillEffectID.IsCriticalAmplificationDown(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}


				return ret;
			}

			#endregion

			#region ダメージ系
			/// <summary>
			/// ダメージ与倍率
			/// </summary>
			public float GetDamageDealtAddition(bool i_ActOnly = true)
			{
				// The same up-minus-down pattern, grouped by CSkillEffectID predicates instead of
				// fixed ID lists. For example, up 0.2 and 0.1 with down 0.15 give 0.15.
				float ret = 0;
				foreach(var data in m_List.Where(x => CSkillEffectID.IsDamageDealtUp(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => CSkillEffectID.IsDamageDealtDown(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}
			/// <summary>
			/// ダメージ被倍率
			/// </summary>
			public float GetDamageTakenAddition(bool i_ActOnly = true)
			{
				// Damage-taken counterpart of GetDamageDealtAddition, following the same pattern.
				float ret = 0;
				foreach(var data in m_List.Where(x => CSkillEffectID.IsDamageTakenUp(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => CSkillEffectID.IsDamageTakenDown(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}
			/// <summary>
			/// 特殊技ダメージ与倍率
			/// </summary>
			public float GetSpecialSkillDmgDealtAddition(bool i_ActOnly = true)
			{
				// Special skill damage dealt, with the same up-minus-down pattern.
				float ret = 0;
				foreach(var data in m_List.Where(x => CSkillEffectID.IsSpecialSkillDmgDealtUp(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => CSkillEffectID.IsSpecialSkillDmgDealtDown(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}
			/// <summary>
			/// 中
			/// </summary>
			public float GetSmashDmgDealtAddition(bool i_ActOnly)
			{
				// Only an "up" group is summed here, so the result is never reduced by a down
				// effect.
				float ret = 0;
				foreach(var data in m_List.Where(x => CSkillEffectID.IsSmashDmgDealtUp(x.m_SkillEffect.m_SkillEffectID) ))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}

			/// <summary>
			/// 真
			/// </summary>
			public float GetTrueDmgDealtAddition(bool i_ActOnly)
			{
				// True damage dealt, with the same up-minus-down pattern; i_ActOnly has no
				// default.
				float ret = 0;
				foreach(var data in m_List.Where(x => CSkillEffectID.IsTrueDmgDealtUp(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => CSkillEffectID.IsTrueDmgDealtDown(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}
			/// <summary>
			/// 真被
			/// </summary>
			public float GetTrueDmgTakenAddition(bool i_ActOnly)
			{
				// True damage taken, with the same up-minus-down pattern.
				float ret = 0;
				foreach(var data in m_List.Where(x => CSkillEffectID.IsTrueDmgTakenUp(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => CSkillEffectID.IsTrueDmgTakenDown(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}
			/// <summary>
			/// ヒール与倍率
			/// </summary>
			public List<CStatusEffect> GetHealDealtAddition(bool i_ActOnly)
			{
				// Returns the matching effects themselves instead of a sum, with up effects before
				// down ones, so the caller applies the values.
				List<CStatusEffect> ret = new List<CStatusEffect>();
				var up = m_List.Where(x => CSkillEffectID.IsHealDealtUp(x.m_SkillEffect.m_SkillEffectID));
				if(i_ActOnly)
				{
					// In active-only mode the filtered query runs twice: once to mark Used and
					// once in ToList. Used is not None, so the same effects pass both times.
					// Without i_ActOnly, every matching effect is returned whatever its state.
					up = up.Where( x => x.m_ActiveState != CStatusEffect.ActiveState.None && x.GetRemainNum() != 0 );
					foreach( var data in up )
					{
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
					}
				}

				ret.AddRange( up.ToList() );

				var down = m_List.Where(x => CSkillEffectID.IsHealDealtDown(x.m_SkillEffect.m_SkillEffectID));
				if(i_ActOnly)
				{
					down = down.Where( x => x.m_ActiveState != CStatusEffect.ActiveState.None && x.GetRemainNum() != 0 );
					foreach( var data in down )
					{
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
					}
				}

				ret.AddRange( down.ToList() );

				return ret;
			}

			/// <summary>
			/// ヒール被倍率
			/// </summary>
			/// <param name="i_ActOnly"></param>
			/// <returns></returns>
			public List<CStatusEffect> GetHealTakenAddition(bool i_ActOnly)
			{
				// Heal-taken counterpart of GetHealDealtAddition, returning effects in the same
				// up-then-down order with the same Used marking.
				List<CStatusEffect> ret = new List<CStatusEffect>();
				var up =  m_List.Where(x => CSkillEffectID.IsHealTakenUp(x.m_SkillEffect.m_SkillEffectID));
				if(i_ActOnly)
				{
					up = up.Where( x => x.m_ActiveState != CStatusEffect.ActiveState.None && x.GetRemainNum() != 0 );
					foreach( var data in up )
					{
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
					}
				}

				ret.AddRange( up.ToList() );

				var down = m_List.Where(x => CSkillEffectID.IsHealTakenDown(x.m_SkillEffect.m_SkillEffectID));
				if(i_ActOnly)
				{
					down = down.Where( x => x.m_ActiveState != CStatusEffect.ActiveState.None && x.GetRemainNum() != 0 );
					foreach( var data in down )
					{
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
					}
				}

				ret.AddRange( down.ToList() );

				return ret;
			}

			#endregion

			/// <summary>
			/// SP発生ステータス効果量を取得
			/// </summary>
			public float GetSpGenerateAddition(bool i_ActOnly)
			{
				// SP generation from non-passive effects only; GetSpGenerateAdditionPassive covers
				// the rest.
				float ret = 0;
				foreach(var data in m_List.Where(x => CSkillEffectID.IsSpGenerateUp(x.m_SkillEffect.m_SkillEffectID) && !(x.m_SkillEffect.m_SkillParam is CPassiveSkillParam)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => CSkillEffectID.IsSpGenerateDown(x.m_SkillEffect.m_SkillEffectID) && !(x.m_SkillEffect.m_SkillParam is CPassiveSkillParam)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}
			/// <summary>
			/// SP発生ステータス効果量を取得(パッシブ用)
			/// </summary>
			public float GetSpGenerateAdditionPassive(bool i_ActOnly)
			{
				// Passive-only SP generation, limited to effects whose skill parameter is a
				// CPassiveSkillParam.
				float ret = 0;
				foreach(var data in m_List.Where(x => CSkillEffectID.IsSpGenerateUp(x.m_SkillEffect.m_SkillEffectID) && (x.m_SkillEffect.m_SkillParam is CPassiveSkillParam)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => CSkillEffectID.IsSpGenerateDown(x.m_SkillEffect.m_SkillEffectID) && (x.m_SkillEffect.m_SkillParam is CPassiveSkillParam)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}

			/// <summary>
			/// 対象キャラ指定ダメージ補正率(ダメージ与)
			/// </summary>
			public float GetCorrectCharacterTypeDealtAddition(bool i_ActOnly, string i_TypeID)
			{
				// Returns 0 for a character type not listed in m_CharacterTypeRelation. Otherwise
				// the type's dealt up and down IDs are looked up again for each effect inside the
				// filters.
				if(!CSkillEffectID.m_CharacterTypeRelation.ContainsKey(i_TypeID))
					return 0.0f;

				float ret = 0;
				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == CSkillEffectID.m_CharacterTypeRelation[i_TypeID].m_DealtCorrectUp))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == CSkillEffectID.m_CharacterTypeRelation[i_TypeID].m_DealtCorrectDown))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}

			/// <summary>
			/// 対象キャラ指定ダメージ補正率(ダメージ被)
			/// </summary>
			public float GetCorrectCharacterTypeTakenAddition(bool i_ActOnly, string i_TypeID)
			{
				// Taken-side counterpart, using the relation's taken up and down IDs.
				if(!CSkillEffectID.m_CharacterTypeRelation.ContainsKey(i_TypeID))
					return 0.0f;

				float ret = 0;
				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == CSkillEffectID.m_CharacterTypeRelation[i_TypeID].m_TakenCorrectUp))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == CSkillEffectID.m_CharacterTypeRelation[i_TypeID].m_TakenCorrectDown))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}

			/// <summary>
			/// 退避中の回復量補正
			/// </summary>
			public float GetBackHealAddition(bool i_ActOnly = true)
			{
				// rcvr_20 adds and rcvr_21 subtracts. LotOccur rolls these two only while the
				// sequence is in BackUnitState.
				float ret = 0;
				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == "rcvr_20"))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => x.m_SkillEffect.m_SkillEffectID == "rcvr_21"))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}

			/// <summary>
			/// 回復球生成のアップダウン
			/// </summary>
			public float GetSphereGenerateAddition(bool i_ActOnly)
			{
				// Sphere generation, with the same up-minus-down pattern.
				float ret = 0;
				foreach(var data in m_List.Where(x => CSkillEffectID.IsSphereGenerateUp(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => CSkillEffectID.IsSphereGenerateDown(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}

			/// <summary>
			/// 限界突破時の倍率
			/// </summary>
			public float GetLimitBreakAddition(bool i_ActOnly)
			{
				// Limit break, with the same up-minus-down pattern.
				float ret = 0;
				foreach(var data in m_List.Where(x => CSkillEffectID.IsLimitBreakUp(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret += (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				foreach(var data in m_List.Where(x => CSkillEffectID.IsLimitBreakDown(x.m_SkillEffect.m_SkillEffectID)))
				{
					if(i_ActOnly)
					{
						if(data.m_ActiveState == CStatusEffect.ActiveState.None)
							continue;
						if(data.GetRemainNum() == 0)
							continue;
					}

					ret -= (float)data.GetValue();

					if(i_ActOnly)
						data.m_ActiveState = CStatusEffect.ActiveState.Used;
				}

				return ret;
			}

			#endregion
			
			//	行動前イベント発動確率抽選リスト
			public IReadOnlyList<string> GetActInterceptState()
			{
				// Live view of the cache, which reflects later changes made by the methods here.
				return m_ActInterceptState;
			}

			//	行動前イベント発動確率抽選リスト
			public void SetActInterceptState(JsonNode i_Json)
			{
				// Replaces the cache with the string value of each child node. Entries are not
				// filtered through IsActInterceptID or checked for duplicates.
				m_ActInterceptState.Clear();

				foreach(JsonNode data in i_Json)
				{
					m_ActInterceptState.Add(data.GetString());
				}
			}

			/// <summary>
			/// Clears the cache and rolls each intercept effect once. An ID is added for every
			/// effect that passes, so two passing effects with the same ID add it twice.
			/// </summary>
			public void UpdateTurnStart()
			{
				//行動前イベントの発動確率抽選
				m_ActInterceptState.Clear();
				foreach(var data in m_List.Where(x=>IsActInterceptID(x.m_SkillEffect.m_SkillEffectID) && x.m_SkillEffect.LotOccur(m_Unit, true)))
				{
					// Once an ID is cached, the other SetActInterceptState overload will not roll
					// it again until the cache is cleared.
					m_ActInterceptState.Add(data.m_SkillEffect.m_SkillEffectID);
				}
			}

			/// <summary>
			/// すでに発生確率抽選が済んでいる行動前イベントかチェック
			/// </summary>
			public void SetActInterceptState(CStatusEffect i_StatusEffect)
			{
				//i_StatusEffectがターン行動前かチェック
				if(!IsActInterceptID(i_StatusEffect.m_SkillEffect.m_SkillEffectID))
				{
					// Returns without rolling for effects outside the intercept set, and also for
					// IDs already cached, so each ID gets at most one roll through this overload.
					return;
				}

				//すでに行動前イベントの発動確率抽選が済んでいるかチェック
				if(m_ActInterceptState.Contains(i_StatusEffect.m_SkillEffect.m_SkillEffectID))
				{
					return;
				}

				//行動前イベントのidを発動確率抽選に通過したかチェックする。
				if(!i_StatusEffect.m_SkillEffect.LotOccur(m_Unit, true))
				{
					return;
				}

				//記録
				m_ActInterceptState.Add(i_StatusEffect.m_SkillEffect.m_SkillEffectID);
			}
			/// <summary>
			/// 行動前に発動するスキル効果の抽選に通っているかどうか
			/// </summary>
			public bool IsActInterceptState(string i_SkillEffectID)
			{
				// True only if the ID is in the cache, meaning an effect with it passed a lot
				// since the cache was last cleared or reloaded.
				return m_ActInterceptState.Contains(i_SkillEffectID);
			}

			/// <summary>
			/// The fixed set of 14 skill effect IDs treated as pre-action intercepts; the add,
			/// remove and roll logic for the cache goes through this check.
			/// </summary>
			private bool IsActInterceptID(string i_SkillEffectID)
			{
				return i_SkillEffectID == "abnml_43"
						|| i_SkillEffectID == "abnml_57"
						|| i_SkillEffectID == "abnml_64"
						|| i_SkillEffectID == "abnml_78"
						|| i_SkillEffectID == "abnml_85"
						|| i_SkillEffectID == "abnml_92"
						|| i_SkillEffectID == "abnml_99"
						|| i_SkillEffectID == "abnml_106"
						|| i_SkillEffectID == "abnml_113"
						|| i_SkillEffectID == "abnml_120"
						|| i_SkillEffectID == "abnml_127"
						|| i_SkillEffectID == "abnml_134"
						|| i_SkillEffectID == "abnml_141"
						|| i_SkillEffectID == "abnml_148";
			}
		}
	}
}
