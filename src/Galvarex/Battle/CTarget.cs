/*
 * Picks which ally an enemy attacks, and checks which enemy the player may mark. SetCorrectVallue
 * reads the acting enemy's correction IDs from master data and keeps only the units that pass
 * every condition of an entry. The entry's value is added to each unit that remains.
 * GetCorrectTarget runs that first, then turns the stored corrections and targeting status effects
 * into weights. It returns a guaranteed target, a fixed target or a weighted random pick.
 * SetTargetMarker enforces the same fixed-target rules for the player's marker, stores the choice
 * in the static m_MarkingUnit, and updates each ally's type-compatibility display.
 */
using System.Collections.Generic;
using System.Linq;
using Galvarex.Battle.UI;
using Galvarex.MD;
using Galvarex.Unit;
using static Galvarex.Game.CGameManager;
namespace Galvarex.Battle {
	/// <summary>
	/// Holds only static members, so m_MarkingUnit is one shared value for the whole battle rather
	/// than per instance.
	/// </summary>
	public class CTarget {
		/// <summary>補正値の条件カテゴリ：マスターデータの"correct"</summary>
		private enum CorrectCategory {
			Type,//英雄：属性
			Sex,//英雄：性別
			Align,//英雄：属性
			Pec,//英雄：特質
			Role,//英雄：役職
			OpusCat,//英雄：作品種別
			CharaKindId,//英雄：キャラ
			SpMostAcm,//味方：SP最大
			SsReady,//味方：SS可能
			HiHp,//比較対象：HP高
			LowHp,//比較対象：HP低
			HiPhyAtk,//比較対象：物攻高
			HiSpeAtk,//比較対象：特攻高
			HiPhyDef,//比較対象：物防低
			HiSpeDef,//比較対象：特防低
			AbnorCond,//状態：異常状態
			NorCond,//状態：通常状態
			AddEff,//状態：追加効果
			NoEff,//状態：追加効果
			AddWeakEff,//状態：追加効果
			NoWeakEff,//状態：追加効果
			Param,//状態：パラメータ
			Cnt,//状態：常時
			Crt,//状態：クリティカル
			DmgQty,//状態：ダメ量
			TgtOpe,//状態：狙い操作
			Abnml,//状態：状態異常
			InstantDeath,//状態：即死
			Kil,//状態：KIL
			DefThru,//状態：防無視
			Exc,//状態：Exc
			Rcvr,//状態：回復
			DirDmg,//状態：直接ダメ
			ResultRwd,//状態：リザルト報酬
		}
		/// <summary>"correct"のContext</summary>
		public struct CorrectContext {
			/// <summary>
			/// Compared against lowercase literals such as "type" or "hi_hp" in SetCorrectVallue;
			/// an unmatched string selects no unit.
			/// </summary>
			public string m_Category;
			/// <summary>
			/// Depending on the category, this is compared with a unit ID field or passed to
			/// IsExist on the status-effect manager; comparison categories ignore it.
			/// </summary>
			public string m_Detail;
		}
		/// <summary>一時計算保存用のデータ構造</summary>
		public struct TargetCorrectionData {
			public string m_ID;
			public CorrectContext[] m_Contexts;
			public int m_Value;
		}
		/// <summary>マーキング中の敵</summary>
		public static AbstractUnit m_MarkingUnit { get; private set; }
		/// <summary>
		/// Rebuilds the acting enemy's per-unit correction values. Each correction ID is one master
		/// entry whose contexts are ANDed together; every unit passing all of them gets the entry's
		/// value.
		/// </summary>
		private static void SetCorrectVallue(CEnemyUnit i_ActUnit, IReadOnlyList<AbstractUnit> i_Units) {
			// Returns before the clear, so an empty list leaves the previous correction values in
			// place.
			if(i_Units.Count == 0) {
				return;
			}
			// Snapshot scanned by every context; the extreme-value categories compare across this
			// whole array, not across the current survivors.
			AbstractUnit[] units = i_Units.ToArray();
			CEnemyParam param = i_ActUnit.m_Param as CEnemyParam;
			// Must run before the loop so values from an earlier call do not carry over.
			param.ClearTargetCorrectionValue();
			foreach(string id in param.m_TargetCorrectID) {
				if(string.IsNullOrEmpty(id)) {
					continue;
				}
				//#マスタ：solg_battle_enemy_tgt_pr
				DQuestBattleEnemyTgtPrData data = DQuestBattleEnemyTgtPr.GetData(id);
				// Candidates start as the whole list, null or dead entries included; only the
				// contexts below remove them.
				List<AbstractUnit> targets = new List<AbstractUnit>();
				targets.AddRange(units);
				//#マスタ：solg_battle_enemy_tgt_pr.correct(検索リストとしてはContextベース)
				foreach(DQuestBattleEnemyTgtPrData.CInfo context in data.m_Info ?? Enumerable.Empty<DQuestBattleEnemyTgtPrData.CInfo>()) {
					CorrectContext c = new CorrectContext() { m_Category = context.m_sCategory, m_Detail = context.m_sDetail };
					// Units matching only this context; it is rebuilt for each context and then
					// intersected with targets.
					List<AbstractUnit> temp = new List<AbstractUnit>();
					//成功したTargetを格納
					if(c.m_Category == "type") {
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_Param.m_TypeID == c.m_Detail) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "sex") {
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_Param.m_SexID == c.m_Detail) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "align") {
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								foreach(CCommonParam.Alignment align in unit.m_Param.m_AlignmentID ?? Enumerable.Empty<CCommonParam.Alignment>()) {
									// Either the main or the sub alignment ID may match; the break
									// keeps a unit from being added twice when several alignments
									// match.
									if(align.m_MainID == c.m_Detail || align.m_SubID == c.m_Detail) {
										temp.Add(unit);
										break;
									}
								}
							}
						}
					} else if(c.m_Category == "pec") {
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								foreach(string peculiar in unit.m_Param.m_PeculiarID ?? Enumerable.Empty<string>()) {
									if(peculiar == c.m_Detail) {
										temp.Add(unit);
										break;
									}
								}
							}
						}
					} else if(c.m_Category == "role") {
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								foreach(string roleid in unit.m_Param.m_RoleID ?? Enumerable.Empty<string>()) {
									if(roleid == c.m_Detail) {
										temp.Add(unit);
										break;
									}
								}
							}
						}
					} else if(c.m_Category == "opus_cat") {
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_Param.m_OpusCategoryID == c.m_Detail) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "chara_kind_id") {
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_Param.m_KindID == c.m_Detail) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "sp_most_acm") {
						// Considers living allies only and keeps every ally tied at the top. For
						// example, SP 80, 120 and 120 selects both 120s. Because max starts at 0,
						// allies that all have SP 0 are all selected.
						List<AbstractUnit> t = new List<AbstractUnit>();
						long max = 0;
						//味方SPが高い
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit is CAllyUnit && unit.m_Param.IsDead() == false) {
								CAllyParam param1 = unit.m_Param as CAllyParam;
								if(max < param1.m_Sp) {
									max = param1.m_Sp;
									t.Clear();
									t.Add(unit);
								} else if(max == param1.m_Sp) {
									t.Add(unit);
								}
							}
						}
						temp.AddRange(t);
					} else if(c.m_Category == "ss_ready") {
						//SS可能な友軍
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit is CAllyUnit && unit.m_Param.IsDead() == false) {
								CAllyParam param1 = unit.m_Param as CAllyParam;
								// Fixed threshold: an ally with SP of 100 or more counts as ready.
								if(param1.m_Sp >= 100) {
									temp.Add(unit);
								}
							}
						}
					}
					/*************Context***********************/
					if(c.m_Category == "hi_hp") {
						// Highest-HP search with ties kept. For example, HP 300, 500 and 500
						// selects the two units at 500.
						List<AbstractUnit> t = new List<AbstractUnit>();
						long max = 0;
						//比較対象：HP高
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(max < unit.m_Param.m_Hp) {
									max = unit.m_Param.m_Hp;
									t.Clear();
									t.Add(unit);
								} else if(max == unit.m_Param.m_Hp) {
									t.Add(unit);
								}
							}
						}
						temp.AddRange(t);
					} else if(c.m_Category == "low_hp") {
						List<AbstractUnit> t = new List<AbstractUnit>();
						// -1 is a sentinel, so the first living unit always seeds the minimum and
						// later ties are appended.
						long min = -1;
						//比較対象：HP低
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(min < 0 || min > unit.m_Param.m_Hp) {
									min = unit.m_Param.m_Hp;
									t.Clear();
									t.Add(unit);
								} else if(min == unit.m_Param.m_Hp) {
									t.Add(unit);
								}
							}
						}
						temp.AddRange(t);
					} else if(c.m_Category == "hi_phy_atk") {
						List<AbstractUnit> t = new List<AbstractUnit>();
						long max = 0;
						//比較対象：物攻高
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(max < unit.m_Param.m_PhyAtk) {
									max = unit.m_Param.m_PhyAtk;
									t.Clear();
									t.Add(unit);
								} else if(max == unit.m_Param.m_PhyAtk) {
									t.Add(unit);
								}
							}
						}
						temp.AddRange(t);
					} else if(c.m_Category == "hi_spe_atk") {
						List<AbstractUnit> t = new List<AbstractUnit>();
						long max = 0;
						//比較対象：特攻高
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(max < unit.m_Param.m_SpeAtk) {
									max = unit.m_Param.m_SpeAtk;
									t.Clear();
									t.Add(unit);
								} else if(max == unit.m_Param.m_SpeAtk) {
									t.Add(unit);
								}
							}
						}
						temp.AddRange(t);
					} else if(c.m_Category == "hi_phy_def") {
						// Despite the category string, this keeps the units sharing the lowest
						// physical defence, using the same sentinel scheme as low_hp.
						List<AbstractUnit> t = new List<AbstractUnit>();
						long min = -1;
						//比較対象：物理防御高
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(min < 0 || min > unit.m_Param.m_PhyDef) {
									min = unit.m_Param.m_PhyDef;
									t.Clear();
									t.Add(unit);
								} else if(min == unit.m_Param.m_PhyDef) {
									t.Add(unit);
								}
							}
						}
						temp.AddRange(t);
					} else if(c.m_Category == "hi_spe_def") {
						// Likewise keeps the units with the lowest special defence, not the
						// highest.
						List<AbstractUnit> t = new List<AbstractUnit>();
						long min = -1;
						//比較対象：特殊防御高
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(min < 0 || min > unit.m_Param.m_SpeDef) {
									min = unit.m_Param.m_SpeDef;
									t.Clear();
									t.Add(unit);
								} else if(min == unit.m_Param.m_SpeDef) {
									t.Add(unit);
								}
							}
						}
						temp.AddRange(t);
					}
					/**************状態******************/
					if(c.m_Category == "abnor_cond") {
						//異常状態
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								// This and nor_cond split the living units into complementary sets
								// by IsCondition.
								if(unit.m_StatusEffectMgr.IsCondition() == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "nor_cond") {
						//通常状態
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsCondition() == false) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "add_eff") {
						//いずれかの追加効果
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								// Any status effect at all qualifies, judged by the manager's
								// count; no_eff keeps exactly the living units with a count of
								// zero.
								if(unit.m_StatusEffectMgr.GetCount() > 0) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "no_eff") {
						//追加効果なし
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.GetCount() == 0) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "add_enhance_eff") {
						//強化系追加効果
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExistBuff("") == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "no_enhance_eff") {
						//強化系追加効果なし
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExistBuff("") == false) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "add_weak_eff") {
						//弱体系追加効果
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExistDebuff("") == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "no_weak_eff") {
						//弱体系追加効果なし
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExistDebuff("") == false) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "param") {
						//パラメータ変更
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								// This branch and every branch after it down to result_rwd run the
								// same test, IsExist with m_Detail. Only the category string
								// differs, so the Detail ID decides the match.
								if(unit.m_StatusEffectMgr.IsExist(c.m_Detail) == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "cnt") {
						//常時効果
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExist(c.m_Detail) == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "crt") {
						//クリティカル効果
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExist(c.m_Detail) == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "dmg_qty") {
						//ダメ量変更
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExist(c.m_Detail) == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "tgt_ope") {
						//狙い操作
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExist(c.m_Detail) == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "abnml") {
						//状態異常
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExist(c.m_Detail) == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "Instant_death") {
						//即死
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExist(c.m_Detail) == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "kil") {
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExist(c.m_Detail) == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "def_thru") {
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExist(c.m_Detail) == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "exc") {
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExist(c.m_Detail) == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "rcvr") {
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExist(c.m_Detail) == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "dir_dmg") {
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExist(c.m_Detail) == true) {
									temp.Add(unit);
								}
							}
						}
					} else if(c.m_Category == "result_rwd") {
						foreach(AbstractUnit unit in units) {
							if(unit != null && unit.m_Param.IsDead() == false) {
								if(unit.m_StatusEffectMgr.IsExist(c.m_Detail) == true) {
									temp.Add(unit);
								}
							}
						}
					}
					//条件に合っていないUnitの候補を削除
					foreach(AbstractUnit unit in units) {
						if(temp.Contains(unit) == false && targets.Contains(unit) == true) {
							targets.Remove(unit);
							// Stops removing once empty; later contexts still run but can never
							// add units back.
							if(targets.Count == 0) {
								break;
							}
						}
					}
				}
				//条件に合ったUnit
				foreach(AbstractUnit target in targets) {
					param.AddTargetCorrectionValue(target, data.m_iValue);
				}
			}
		}
		/// <summary>
		/// Applies the player's marker choice unless a fixed-target restriction forbids it.
		/// Most-fixed enemies take priority over fixed ones, and a rejected choice leaves the
		/// previous marking untouched.
		/// </summary>
		public static void SetTargetMarker(AbstractUnit i_Target) {
			//ターゲット候補にならない敵にはマーキングしない
			if(i_Target is CEnemyUnit == false) {
				return;
			}
			AbstractUnit[] targets = null;
			List<CEnemyUnit> front_units = CUnitManager.m_Instance.m_FrontEnemyUnits;
			bool result = false;
			// Front enemies that are neither dead nor pending death; only these can impose a
			// restriction.
			AbstractUnit[] result1 = front_units.Where(x => x != null
				&& x.m_Param.IsDead() == false
				&& x.m_Param.IsDeadTmp() == false
			).ToArray();
			// Most-fixed targets are checked first; fixed targets are checked only when no living
			// front enemy has a most-fixed effect.
			targets = result1.Where(x => x.m_StatusEffectMgr.IsExistMostFixedTarget()).ToArray();
			if(targets.Length == 0) {
				targets = result1.Where(x => x.m_StatusEffectMgr.IsExistFixedTarget()).ToArray();
				//全て限定解除
				if(targets.Length == 0) {
					// No restriction applies, so any enemy may be marked and the UI is told result
					// false.
					result = false;
					CBattleUI.m_Instance?.HiddenSelectNgFixedTarget();//[限定]
				} else
				//限定以外にマーキングしようとした
				if(targets.Contains(i_Target) == true) {
					result = true;
					CBattleUI.m_Instance?.HiddenSelectNgFixedTarget();//[限定]
				} else {
					// The choice lies outside the restricted set: the warning is shown and the
					// method returns before m_MarkingUnit or the marker is updated.
					CBattleUI.m_Instance?.ShowSelectNgFixedTarget();//[限定]
					return;
				}
			} else
			//限定以外にマーキングしようとした
			if(targets.Contains(i_Target) == true) {
				result = true;
				CBattleUI.m_Instance?.HiddenSelectNgFixedTarget();//[限定]
			} else {
				CBattleUI.m_Instance?.ShowSelectNgFixedTarget();//[限定]
				return;
			}
			//マーキング中の敵を取得
			m_MarkingUnit = i_Target;
			//マーカー表示位置の設定
			//結果によっては他を表示
			CBattleUI.m_Instance?.SetTargetMarker(result);
			//味方全員のRotationにマーキング中の敵との関係を設定
			foreach(CAllyUnit ally in CUnitManager.m_Instance.m_AllyUnits) {
				if(ally != null) {
					// Row comes from the ally's type, column from the marked enemy's type. For
					// example, 1.5 shows advantage, 0.5 disadvantage and exactly 1 neutral.
					float magRate = DCharacterType.GetData(ally.m_Param.m_TypeID).m_MagData[m_MarkingUnit.m_Param.m_TypeID];
					if(magRate > 1f) {//有利属性
						ally.m_RotationPanel?.SetCompaAdvantage();
					} else if(magRate < 1f) {//不利属性
						ally.m_RotationPanel?.SetCompaDisAdvantage();
					} else {//同属性
						ally.m_RotationPanel?.SetCompaNormal();
					}
				}
			}
		}
		/// <summary>補正値を加味して攻撃対象を取得</summary>
		public static AbstractUnit GetCorrectTarget(CEnemyUnit i_ActUnit, IReadOnlyList<AbstractUnit> i_Targets) {
			// Chooses the ally the enemy attacks. Most-fixed allies win first, then fixed ones,
			// then a weighted roulette over all living front allies. Returns null when no ally is
			// alive.
			CEnemyParam param = i_ActUnit.m_Param as CEnemyParam;
			// Must run first: it fills param.m_TargetCorrectionValue, which the loop below reads.
			// i_Targets is used only here; candidates come from GetTmpFrontUnit.
			SetCorrectVallue(i_ActUnit, i_Targets);
			int total_weight = 0;
			List<CAllyUnit> units = CUnitManager.m_Instance.GetTmpFrontUnit();
			Dictionary<AbstractUnit, int> target_weight_dic = new Dictionary<AbstractUnit, int>();
			//alive/deadを加味してtargetのみに絞る
			List<AbstractUnit> func_targs = new List<AbstractUnit>();
			//100%固定targeting
			List<AbstractUnit> guaranteed_targets = new List<AbstractUnit>();
			foreach(CAllyUnit target in units) {
				// Allies that are dead or pending death get no weight and cannot be chosen.
				if(target != null && target.m_Param.IsDead() == false && target.m_Param.IsDeadTmp() == false) {
					int correct = 0;
					bool is_target = false;
					// An entry of exactly 0 puts the ally among the fixed candidates; allies with
					// no entry simply get correct 0 added to the base weight.
					if(param.m_TargetCorrectionValue.ContainsKey(target) == true) {
						correct = param.m_TargetCorrectionValue[target];
						if(correct == 0) {
							is_target = true;
						}
					}
					//効果によって選択候補から外す
					var func_exs = target.m_StatusEffectMgr.GetList().Where(
						x => x.m_SkillEffect.m_SkillEffectID == "tgt_ope_1" ||
						x.m_SkillEffect.m_SkillEffectID == "tgt_ope_3" ||
						x.m_SkillEffect.m_SkillEffectID == "tgt_ope_5" ||
						x.m_SkillEffect.m_SkillEffectID == "tgt_ope_7");
					// Base weight is 100 plus the correction, then tgt_ope_1/3/5/7 values are
					// added. For example, correct 20 and one such effect of 30 give 150.
					int weight_value = 100 + correct;
					foreach(CStatusEffect val in func_exs) {
						weight_value += (int)val.GetValue();
					}
					//100%固定
					var func_target = target.m_StatusEffectMgr.GetList().Where(
						x => x.m_SkillEffect.m_SkillEffectID == "tgt_ope_2" ||
						x.m_SkillEffect.m_SkillEffectID == "tgt_ope_4" ||
						x.m_SkillEffect.m_SkillEffectID == "tgt_ope_6" ||
						x.m_SkillEffect.m_SkillEffectID == "tgt_ope_8");
					//固定値を引く(0以下なら選択候補から外す)
					foreach(CStatusEffect val in func_target) {
						weight_value -= (int)val.GetValue();
						// Clamped after each subtraction, so subtracting 200 from 150 gives 0. The
						// clamp runs only when at least one tgt_ope_2/4/6/8 effect is present.
						if(weight_value < 0) {
							weight_value = 0;
						}
					}
					// Weight is recorded even for allies later put in a fixed list; it matters
					// only when both fixed lists are empty.
					target_weight_dic[target] = weight_value;
					total_weight += weight_value;
					// An ally with both fixed and most-fixed effects lands only in func_targs,
					// because of the else-if.
					if((target.m_StatusEffectMgr.IsExistFixedTarget() == true) || is_target == true) {
						func_targs.Add(target);
					} else if(target.m_StatusEffectMgr.IsExistMostFixedTarget() == true) {
						guaranteed_targets.Add(target);
					}
				}
			}
			//100%固定targeting
			if(guaranteed_targets.Count > 0) {
				// Guaranteed targets override fixed ones; the index comes from m_BtlRand with
				// Count - 1 as the bound.
				uint index1 = Game.CGameManager.m_BtlRand.Rand((uint)(guaranteed_targets.Count - 1));
				return guaranteed_targets[(int)index1];
			} else
			//固定効果があればその中から選ぶ
			if(func_targs.Count > 0) {
				uint index = Game.CGameManager.m_BtlRand.Rand((uint)(func_targs.Count - 1));
				return func_targs[(int)index];
			}
			//固定値はない
			uint rnd_func = 0;
			// No living front ally, so there is nothing to attack.
			if(target_weight_dic.Count == 0) {
				return null;//ターゲット候補なし
			} else
			if(total_weight == 0) {
				// Every weight is zero, so the pick is uniform over the dictionary keys.
				rnd_func = m_BtlRand.Rand(0, (uint)(target_weight_dic.Count - 1));
				return target_weight_dic.Keys.ToArray()[(int)rnd_func];
			}
			// Roulette over cumulative weights. For example, A=100, B=150 and C=0 give a total of
			// 250: 0–99 picks A, 100–249 picks B, and C is never picked.
			rnd_func = m_BtlRand.Rand(0, (uint)(total_weight - 1));
			total_weight = 0;
			foreach(KeyValuePair<AbstractUnit, int> target_weight in target_weight_dic) {
				total_weight = total_weight + target_weight.Value;
				if(rnd_func < total_weight) {
					return target_weight.Key;
				}
			}
			//保険
			rnd_func = m_BtlRand.Rand(0, (uint)(target_weight_dic.Count - 1));
			AbstractUnit[] list = new AbstractUnit[target_weight_dic.Count];
			target_weight_dic.Keys.CopyTo(list, 0);
			return list[(int)rnd_func];
		}
	}
}
