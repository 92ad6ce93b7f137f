/*
 * Decides by random draw whether a skill effect lands on a target, and writes the breakdown of
 * each draw to the battle log. The grant methods (condition, debuff, instant death) first add up
 * modifiers from the acting unit's and the target's status effects, then pass that offset to
 * LotGrant, which draws against m_GrantProb. LotDeleteBuff and the public LotOccur overloads draw
 * against m_OccProb instead. Each status effect counted as a modifier gets AddActCount, and when
 * i_LotOccRelationalEffect is true it first runs its own LotOccur, so those draws use the same
 * battle random source before the main draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;


namespace Galvarex.Battle.Skill
{
    /// <summary>
    /// 技能效果
    /// </summary>
    public partial class CSkillEffect
    {
        /// <summary>
        /// 抽選効果付与
        /// </summary>
        /// <param name="i_ID"></param>
        /// <param name="i_Target"></param>
        /// <returns></returns>
        private bool LotGrantCondition( string i_ID, AbstractUnit i_Target, AddParam i_AddParam , bool i_LotOccRelationalEffect )
        {
            // Computes the grant offset for the status ailment i_ID on i_Target and rolls it. i_ID
            // must be a key of m_AddRelation, or the indexer inside the filters below throws while
            // the arrays are built.
            AbstractUnit act_unit = m_SkillParam.m_Unit;

            float actCon = 0;
            float resCon = 0;
            // Only ally units add this stat term; for any other unit it stays 0. The cast assumes
            // a CAllyUnit's m_Param is a CAllyParam and throws InvalidCastException otherwise.
            if ( act_unit is CAllyUnit )
            {
                actCon = ( ( CAllyParam )act_unit.m_Param ).GetConAbnormal();
            }

            if ( i_Target is CAllyUnit )
            {
                resCon = ( ( CAllyParam )i_Target.m_Param ).GetResAbnormal();
            }

            int resID = 0;
            CEnemyParam ep = i_Target.m_Param as CEnemyParam;
            if ( ep != null )
            {
                // The table is rebuilt on every call and is used only when the target's param is a
                // CEnemyParam. An i_ID not listed here leaves resID at 0, so that target has no
                // base resistance for it.
                Dictionary<string, int> resDic = new Dictionary<string, int>();
                resDic.Add( "abnml_1", ep.m_ResistPoison );
                resDic.Add( "abnml_8", ep.m_ResistScald );
                resDic.Add( "abnml_15", ep.m_ResistFrostbite );
                resDic.Add( "abnml_22", ep.m_ResistLaceration );
                resDic.Add( "abnml_36", ep.m_ResistConfusion );
                resDic.Add( "abnml_43", ep.m_ResistStan );
                resDic.Add( "abnml_50", ep.m_ResistParalysis );
                resDic.Add( "abnml_57", ep.m_ResistBerserk );
                resDic.Add( "abnml_64", ep.m_ResistCharm );
                resDic.Add( "abnml_78", ep.m_ResistSleep );
                resDic.Add( "abnml_85", ep.m_ResistPetrified );
                resDic.Add( "abnml_120", ep.m_ResistSpSeal );
                resDic.Add( "abnml_99", ep.m_ResistAsSeal );
                if ( resDic.ContainsKey( i_ID ) )
                {
                    resID = resDic[i_ID];
                }
            }

            long grantUp = 0;
            // Gathers the actor's effects that match either the relation's m_AddUpID or the fixed
            // ID "abnml_174"; an effect matching either one counts once.
            CStatusEffect[] actEffectList = act_unit.m_StatusEffectMgr.GetList().Where( x => x.m_SkillEffect.m_SkillEffectID == m_AddRelation[i_ID].m_AddUpID || x.m_SkillEffect.m_SkillEffectID== "abnml_174" ).ToArray();
            // With the flag set, each candidate runs its own occurrence draw and only winners
            // count; otherwise only effects in the Occ or Used state count. ToArray fixes the
            // result, so each effect draws once and is not drawn again when the loop enumerates
            // it.
            if (i_LotOccRelationalEffect)
            {
                 actEffectList = actEffectList.Where( x => x.m_SkillEffect.LotOccur( act_unit,i_AddParam) ).ToArray();
            }
            else
            {
                 actEffectList = actEffectList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();

            }
            // Each value is cast to long before it is added, so fractions are dropped per effect:
            // values 2.7 and 1.5 give 3, not 4.2. Each counted effect also gets AddActCount,
            // whether the roll later succeeds or not.
            foreach ( var status in actEffectList )
            {
                grantUp += (long)status.GetValue();
                status.AddActCount();
            }
            // Same selection as above for the lowering side, using m_AddDownID or "abnml_175";
            // these values are subtracted from grantUp.
            actEffectList = act_unit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == m_AddRelation[i_ID].m_AddDownID || x.m_SkillEffect.m_SkillEffectID == "abnml_175" ).ToArray();
            if (i_LotOccRelationalEffect)
            {
                 actEffectList = actEffectList.Where( x => x.m_SkillEffect.LotOccur( act_unit, i_AddParam) ).ToArray();
            }
            else
            {
                 actEffectList = actEffectList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();
            }
            foreach ( var status in actEffectList )
            {
                grantUp -= (long)status.GetValue();
                status.AddActCount();
            }

            long resistUp = 0;
            // Resistance modifiers come from the target's own effects, and the target is the unit
            // passed to their occurrence draws. Each value is cast to int before it is summed.
            CStatusEffect[] resEffectList = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == m_AddRelation[i_ID].m_RegistUpID || x.m_SkillEffect.m_SkillEffectID == "abnml_169" ).ToArray();
            if (i_LotOccRelationalEffect)
            {
                 resEffectList = resEffectList.Where( x => x.m_SkillEffect.LotOccur( i_Target,i_AddParam) ).ToArray();
            }
            else
            {
                 resEffectList = resEffectList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();
            }
            foreach ( var status in resEffectList )
            {
                resistUp += (int)status.GetValue();
                status.AddActCount();
            }
            resEffectList = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == m_AddRelation[i_ID].m_RegistDownID  || x.m_SkillEffect.m_SkillEffectID == "abnml_170" ).ToArray();
            if (i_LotOccRelationalEffect)
            {
                resEffectList = resEffectList.Where( x => x.m_SkillEffect.LotOccur( i_Target,i_AddParam) ).ToArray();
            }
            else
            {
                 resEffectList = resEffectList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();
            }

            foreach ( var status in resEffectList )
            {
                resistUp -= (int)status.GetValue();
                status.AddActCount();
            }

            // Positive terms help the actor and the rest resist. Example: grantUp 10, actCon 5,
            // resID 20, resistUp -3, resCon 0 gives 15 - 17 = -2, so the final chance is
            // m_GrantProb - 2 percentage points.
            float offset = grantUp + actCon - ( resID + resistUp + resCon );

            // The draw and its own log entry happen before the offset breakdown is logged, so the
            // breakdown appears after the result line.
            bool isSucceededGrant = LotGrant( i_Target, offset);
            string log = string.Format( "　└> 補正値[{0:F2}] = ( 行動者付与率変化効果[{1:F2}] + 行動者集中補正[{2:F2}] ) - ( 対象状態異常耐性[{3:F2}] + 対象耐性変化効果[{4:F2}] + 対象抵抗補正[{5:F2}])", offset ,grantUp,actCon,resID,resistUp,resCon);

            // Passive skills draw the same way but write nothing to the battle log.
            if ( !( m_SkillParam is CPassiveSkillParam ) )
            {
                CBattle.Log( log ,false);
            }

            return isSucceededGrant;
        }

        private bool LotGrantBuff(AbstractUnit i_Target)
        {
            // Buff grants take no modifiers, so only m_GrantProb decides the outcome.
            return LotGrant(i_Target, 0.0f);
        }

        private bool LotGrantDebuff(AbstractUnit i_Target, AddParam i_AddParam , bool i_LotOccRelationalEffect)
        {
            // Same pattern as the condition grant, but it uses different ally stats
            // (GetSpiAbnormal and GetCouAbnormal) and one enemy resistance, m_ResistAddWeak, for
            // every debuff. The sums here are floats, so fractional values are kept.
            AbstractUnit act_unit = m_SkillParam.m_Unit;

            float actCon = 0;
            float resCon = 0;
            if ( act_unit is CAllyUnit )
            {
                actCon = ( ( CAllyParam )act_unit.m_Param ).GetSpiAbnormal();
            }

            if ( i_Target is CAllyUnit )
            {
                resCon = ( ( CAllyParam )i_Target.m_Param ).GetCouAbnormal();
            }

            int resID = 0;
            CEnemyParam ep = i_Target.m_Param as CEnemyParam;
            if ( ep != null )
            {
                resID = ep.m_ResistAddWeak;
            }

            // 対象の「減益無効状態」についての判定
            CStatusEffect[] resEffectList = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_180" ).ToArray();
            // If any effect with ID "exc_180" remains on the target after filtering, the grant
            // fails outright.
            if (i_LotOccRelationalEffect)
            {
                 resEffectList = resEffectList.Where( x => x.m_SkillEffect.LotOccur( i_Target ,i_AddParam) ).ToArray();

            }
            else
            {
                 resEffectList = resEffectList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();

            }
            // Only the first matching effect gets AddActCount. The method returns before LotGrant,
            // so no grant draw is made and no grant log is written.
            if ( resEffectList.Count() > 0 )
            {
                // 発動抽選判定は行ったが、付与は行われていない
                resEffectList.First().AddActCount();

                return false;
            }

            // Adds the values of the target's "exc_178" effects and subtracts those of its
            // "exc_179" effects; the sum raises or lowers resistance.
            float resistUp = 0;
            resEffectList = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_178" ).ToArray();
            if (i_LotOccRelationalEffect)
            {
                 resEffectList = resEffectList.Where( x => x.m_SkillEffect.LotOccur( i_Target,i_AddParam) ).ToArray();
            }
            else
            {
                 resEffectList = resEffectList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();
            }
            foreach ( var status in resEffectList )
            {
                resistUp += status.GetValue();
                status.AddActCount();
            }
            resEffectList = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_179").ToArray();
            if (i_LotOccRelationalEffect)
            {
                 resEffectList = resEffectList.Where( x => x.m_SkillEffect.LotOccur( i_Target,i_AddParam) ).ToArray();
            }
            else
            {
                 resEffectList = resEffectList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();
            }
            foreach ( var status in resEffectList )
            {
                resistUp -= status.GetValue();
                status.AddActCount();
            }

            // Actor-side modifiers: values from "exc_186" effects are added and values from
            // "exc_187" effects are subtracted.
            float grantUp = 0;
            resEffectList = act_unit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_186").ToArray();
            if (i_LotOccRelationalEffect)
            {
                 resEffectList = resEffectList.Where( x => x.m_SkillEffect.LotOccur( act_unit,i_AddParam) ).ToArray();
            }
            else
            {
                 resEffectList = resEffectList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();
            }
            foreach ( var status in resEffectList )
            {
                grantUp += status.GetValue();
                status.AddActCount();
            }
            resEffectList = act_unit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_187" ).ToArray();
            if (i_LotOccRelationalEffect)
            {
                 resEffectList = resEffectList.Where( x => x.m_SkillEffect.LotOccur( act_unit,i_AddParam) ).ToArray();
            }
            else
            {
                 resEffectList = resEffectList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();
            }
            foreach ( var status in resEffectList )
            {
                grantUp -= status.GetValue();
                status.AddActCount();
            }

            // Same formula as the condition grant. Example: grantUp 0, actCon 4.5, resID 10,
            // resistUp 0, resCon 0 gives -5.5.
            float offset = grantUp + actCon - ( resID + resistUp + resCon );
            bool isSucceededGrant = LotGrant( i_Target, offset);
            string log = string.Format( "　└> 補正値[{0:F2}] = ( 行動者付与率変化効果[{1:F2}] + 行動者気合補正[{2:F2}] ) - ( 対象弱体耐性[{3:F2}] + 対象耐性変化効果[{4:F2}] + 対象度胸補正[{5:F2}])", offset, grantUp, actCon, resID, resistUp, resCon );

            if ( !( m_SkillParam is CPassiveSkillParam ) )
            {
                 CBattle.Log( log ,false);
            }

            return isSucceededGrant;
        }

        /// <summary>
        /// 即死 抽選
        /// </summary>
        /// <param name="i_Target"></param>
        /// <param name="i_AddParam"></param>
        /// <param name="i_LotOccRelationalEffect"></param>
        /// <param name="i_bIgnoreInvalid"></param>
        /// <returns></returns>
        private bool LotInstantDeath(AbstractUnit i_Target, AddParam i_AddParam , bool i_LotOccRelationalEffect, bool i_bIgnoreInvalid)
        {
            // Instant-death draw: luck stands on both sides, taken from GetLucAbnormal for the
            // actor and for the target, and only when each one is an ally unit.
            AbstractUnit act_unit = m_SkillParam.m_Unit;

            float actLuc = 0;
            float resLuc = 0;
            if ( act_unit is CAllyUnit )
            {
                actLuc = ( ( CAllyParam )act_unit.m_Param ).GetLucAbnormal();
            }

            if ( i_Target is CAllyUnit )
            {
                resLuc = ( ( CAllyParam )i_Target.m_Param ).GetLucAbnormal();
            }

            int resID = 0;
            CEnemyParam ep = i_Target.m_Param as CEnemyParam;
            if ( ep != null )
            {
                // Only enemy targets add the base resistance m_ResistInstantDeath; for anything
                // else resID stays 0.
                resID += ep.m_ResistInstantDeath;
            }

            // 対象の「即死無効状態」についての判定
            if ( !i_bIgnoreInvalid )
            {
                 // When i_bIgnoreInvalid is true, this blocking check is skipped entirely, so
                 // effects with ID "Instant_death_4" neither stop the draw nor get AddActCount.
                 CStatusEffect[] resEffectList = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "Instant_death_4" ).ToArray();
                if (i_LotOccRelationalEffect)
                {
                    resEffectList = resEffectList.Where( x => x.m_SkillEffect.LotOccur( i_Target,i_AddParam) ).ToArray();

                }
                else
                {
                    resEffectList = resEffectList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();

                }
                // Same early exit as the debuff blocker: the first match is counted and false is
                // returned with no LotGrant draw.
                if ( resEffectList.Count() > 0 )
                {
                    // 発動抽選判定は行ったが、付与は行われていない
                    resEffectList.First().AddActCount();

                    return false;
                }
            }

            long resistUp = 0;
            // "Instant_death_2" values raise target resistance and "Instant_death_3" values lower
            // it. Each value is cast to long, which drops its fraction.
            CStatusEffect[] statusList = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "Instant_death_2" ).ToArray();
            if (i_LotOccRelationalEffect)
            {
                statusList = statusList.Where( x => x.m_SkillEffect.LotOccur( i_Target,i_AddParam)).ToArray();
            }
            else
            {
                statusList = statusList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();

            }
            foreach ( var status in statusList )
            {
                resistUp += (long)status.GetValue();
                status.AddActCount();
            }
            statusList = i_Target.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "Instant_death_3").ToArray();
            if (i_LotOccRelationalEffect)
            {
                 statusList = statusList.Where( x => x.m_SkillEffect.LotOccur( i_Target,i_AddParam) ).ToArray();
            }
            else
            {
                 statusList = statusList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();
            }
            foreach ( var status in statusList )
            {
                resistUp -= (long)status.GetValue();
                status.AddActCount();
            }

            long grantUp = 0;
            // Actor-side modifiers: "Instant_death_5" values are added and "Instant_death_6"
            // values are subtracted, each cast to long.
            statusList = act_unit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "Instant_death_5" ).ToArray();
            if (i_LotOccRelationalEffect)
            {
                 statusList = statusList.Where( x => x.m_SkillEffect.LotOccur( act_unit,i_AddParam) ).ToArray();
            }
            else
            {
                 statusList = statusList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();
            }
            foreach ( var status in statusList )
            {
                grantUp += (long)status.GetValue();
                status.AddActCount();
            }
            statusList = act_unit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "Instant_death_6").ToArray();
            if (i_LotOccRelationalEffect)
            {
                 statusList = statusList.Where( x => x.m_SkillEffect.LotOccur( act_unit,i_AddParam) ).ToArray();
            }
            else
            {
                 statusList = statusList.Where( x => x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used ).ToArray();
            }
            foreach ( var status in statusList )
            {
                grantUp -= (long)status.GetValue();
                status.AddActCount();
            }

            // Example: grantUp 0, actLuc 3, resID 50, resistUp 0, resLuc 0 gives -47, so the
            // chance becomes m_GrantProb - 47 points and is clamped at 0 inside LotGrant.
            float offset = grantUp + actLuc - ( resID + resistUp + resLuc );
            bool isSucceededGrant = LotGrant( i_Target, offset);
            string log = string.Format( "　└> 補正値[{0:F2}] = ( 行動者付与率変化効果[{1:F2}] + 行動者幸運補正[{2:F2}] ) - ( 対象耐性[{3:F2}] + 対象耐性変化効果[{4:F2}] + 対象幸運補正[{5:F2}])", offset, grantUp, actLuc, resID, resistUp, resLuc );

            if ( !( m_SkillParam is CPassiveSkillParam ) )
            {
                CBattle.Log( log ,false);
            }

            return isSucceededGrant;
        }

        private bool LotDeleteBuff(AbstractUnit i_Target, AddParam i_AddParam , bool i_LotOccRelationalEffect)
        {
            // Every "exc_38" effect on the target lowers the offset by its value. State is not
            // checked, there is no occurrence draw, and no AddActCount is made for these effects.
            float resistUp = 0;
            foreach ( var status in i_Target.m_StatusEffectMgr.GetList() )
            {
                if ( status.m_SkillEffect.m_SkillEffectID == "exc_38" )
                {
                    resistUp -= status.GetValue();
                }
            }

            // Removal goes through LotOccur, so it draws against m_OccProb rather than
            // m_GrantProb. Example: m_OccProb 60 and one "exc_38" effect of value 15 give 45%.
            bool isSucceededGrant = LotOccur( i_Target, i_AddParam,i_LotOccRelationalEffect , resistUp );
            string log = string.Format( "　└> 補正値[{0:F2}] = 対象の解除耐性変化効果[{1:F2}]", resistUp, resistUp );

            if ( !( m_SkillParam is CPassiveSkillParam ) )
            {
                CBattle.Log(log, false);
            }
            return isSucceededGrant;
        }

        /// <summary>
        /// 付与抽選（状態異常）
        /// </summary>
        /// <param name="i_Target"></param>
        /// <param name="i_Offset"></param>
        /// <returns></returns>
        private  bool LotGrant(AbstractUnit i_Target, float i_Offset)
        {
            //付与率設定
            int prob = (int)(((float)m_GrantProb + i_Offset) * 100); // OccProbは小数点第1位まで考慮した値になっているので100倍して小数点以下を切り捨て

            // The percentage is scaled by 100, so 10000 stands for 100%. Example: m_GrantProb 30
            // with offset 5.57 gives (int)3557.0 = 3557, shown as 35.57%. A sum below 0 or above
            // 100 is clamped into 0..10000 here.
            if (prob < 0)
            {
                prob = 0; // prob :0 more: 100(%)のときに０以下はないので
            }
            if (prob > 10000)
            {
                prob = 10000; // prob :0 more: 100(%)のときに１００００以上はないので
            }
            // The draw comes from the shared battle generator, so every call, including the
            // occurrence draws made by modifier effects, moves the same sequence forward.
            uint r = CGameManager.m_BtlRand.Rand(1, 10000);   // 乱数は戦闘系なのでRND_BTL固定
            //デバッグログ用のメッセージ
            string targetid = i_Target == null ? "" : i_Target.m_Param.GetParamID();
            string target = i_Target == null ? "対象[システム]" : "対象[" + targetid +":"+ i_Target.m_Param.GetName() + "]"; 
            
            string isSuccess = (r <= prob) ? "成功" : "失敗"; // rは乱数。prob値次第で抽選を成功したことにしちゃう

            string log = "" ;
            // If the skill effect ID has no detail entry, the effect name is left empty in the
            // log.
            DSkillEffectDetailListData detailData =  DSkillEffectDetailList.GetData( this.m_SkillEffectID);
            string SkillEffectName = detailData == null ? "" : detailData.m_sDispText;
            // The log string is built even for passive skills, whose log is then not written.
            log = m_SkillParam.GetLogName()+ SkillEffectName + "(effect_detail:" + m_SkillDetailID + ")付与抽選\n" + string.Format("　{0} {1} -> {2:F2}(％) : {3:F2}(乱数)\n", target, isSuccess, prob * 0.01, r * 0.01) +
                        string.Format("　└> 成功率[{0:F2}(％)] = 付与率[{1:F2}] + 補正値[{2:F2}]", prob * 0.01, (float)this.m_GrantProb, i_Offset);
            if ( !( m_SkillParam is CPassiveSkillParam ) )
            {
               CBattle.Log(log, false);
            }
            // The draw succeeds when r is at most prob. Example: with prob 3557, r of 3557
            // succeeds and r of 3558 fails.
            return (r <= prob);
        }

        /// <summary>
        /// 効果発動抽選
        /// </summary>
        /// <param name="i_Target"></param>
        /// <returns></returns>
        public bool LotOccur(AbstractUnit i_Target, AddParam i_AddParam, bool i_LotOccRelationalEffect = true, float i_Offset = 0f)
        {
            // ForceNg fails before any modifier is counted, before the random draw and before any
            // log, so it uses no random numbers.
            if (i_AddParam == AddParam.ForceNg)
            {
                return false;
            }

            float occ_up = 0.0f;
            // The occurrence bonus applies only when relational effects are enabled and this
            // effect's ID is classified as a buff. It is read from the skill owner's effects, not
            // from the target's.
            if (i_LotOccRelationalEffect && CStatusEffectCategory.IsBuff(m_SkillEffectID))
            {
                // Every "exc_78" effect counts and every "exc_79" effect is subtracted, with no
                // state check and no draw of their own, and each one gets AddActCount.
                var opt1 = m_SkillParam.m_Unit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_78");
                foreach (var status in opt1)
                {
                    occ_up += status.GetValue();
                    status.AddActCount();
                }
                var opt2 = m_SkillParam.m_Unit.m_StatusEffectMgr.GetList().Where(x => x.m_SkillEffect.m_SkillEffectID == "exc_79");
                foreach (var status in opt2)
                {
                    occ_up -= status.GetValue();
                    status.AddActCount();
                }
            }

            //効果の発動確率を決定
            int prob = (int)(((float)this.m_OccProb + occ_up + i_Offset) * 100); // OccProbは小数点第1位まで考慮した値になっているので100倍して小数点以下を切り捨て

            // The same 0..10000 clamp as in LotGrant. Example: m_OccProb 80, occ_up 30 and offset
            // 0 give 11000, which is clamped to 10000.
            if (prob < 0)
            {
                prob = 0; // prob :0 more: 100(%)のときに０以下はないので
            }
            if (prob > 10000)
            {
                prob = 10000; // prob :0 more: 100(%)のときに１００００以上はないので
            }
            uint r = CGameManager.m_BtlRand.Rand(1, 10000);   // 乱数は戦闘系なのでRND_BTL固定
                                                              //デバッグログ用のメッセージ
            string targetid = i_Target == null ? "" : i_Target.m_Param.GetParamID();
            string target = i_Target == null ? "対象[システム]" : "対象[" + targetid + ":" + i_Target.m_Param.GetName() + "]";

            string isSuccess = (r <= prob) ? "成功" : "失敗"; // rは乱数。prob値次第で抽選を成功したことにしちゃう

            string log = "";
            DSkillEffectDetailListData detailData =  DSkillEffectDetailList.GetData( this.m_SkillEffectID);
            string SkillEffectName = detailData == null ? "" : detailData.m_sDispText;
            // Besides the base rate and the caller's offset, the log shows occ_up as its own term,
            // so a buff's bonus can be told apart from the caller's offset.
            log = m_SkillParam.GetLogName() + SkillEffectName + "(effect_detail:" + m_SkillDetailID + ")効果発生抽選\n" + string.Format("　{0} {1} -> {2:F2}(％) : {3:F2}(乱数)\n", target, isSuccess, prob * 0.01, r * 0.01) +
                    string.Format("　└> 成功率[{0:F2}(％)] = 効果発生率[{1:F2}] + 強化成功率補正値[{2:F2}] + 補正値[{3:F2}]", prob * 0.01, (float)this.m_OccProb, occ_up, i_Offset);
            if ( !( m_SkillParam is CPassiveSkillParam ) )
            {
                CBattle.Log(log, false);
            }
            // With prob at 10000, any draw from Rand(1, 10000) passes this test.
            return (r <= prob);
        }

        /// <summary>
        /// 効果発動抽選（引数省略）
        /// </summary>
        /// <param name="i_Target"></param>
        /// <returns></returns>
        public bool LotOccur(AbstractUnit i_Target, bool i_LotOccRelationalEffect = true, float i_Offset = 0f)
        {
            // A shorthand call that always passes AddParam.Normal, so the ForceNg early exit is
            // never taken through this overload.
            return LotOccur(i_Target, AddParam.Normal, i_LotOccRelationalEffect, i_Offset);
        }
    }
}
