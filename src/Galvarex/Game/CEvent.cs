/*
 * Answers event questions for the game UI from master data: which events are open, which quest
 * groups, worlds, characters and fragments get an event bonus, and which skill effects a bonus
 * adds. Most queries call GetOpenEvent, which keeps the DEvent entries held as EType.Event at
 * CNetworkRequest.serverTime and pairs each with its DEventMother record. Bonus checks then walk
 * from the mother's bonus group IDs to DEventBonusSkillGroup and on to each DEventBonusSkill
 * record. The party helpers resolve formation slots to character or fragment parameters, where a
 * party number of -1 selects the fixed party instead of CGameWork.m_PartyData.
 */
using SelbeDex;
using System.Collections.Generic;
using Galvarex.MD;
using Galvarex.Network;
namespace Galvarex.Game {
    /// <summary>
    /// Stateless collection of static queries; every result is read again from master data and
    /// server time on each call, so nothing is cached between calls.
    /// </summary>
    public class CEvent {
        private const string DispFormatAll = "all";
        private const string DispFormatParty = "party";
        private const string DispFormatFrame = "frame";
        /// <summary>
        /// Pairs an open event with its mother record; m_EventMotherData is null when DEventMother
        /// has no entry for the event's m_MotherID.
        /// </summary>
        public class CInformation{
            public DEventMotherData m_EventMotherData;
            public DEventData m_EventData;
        }

        /// <summary>
        /// True only when the quest group exists and its m_sDispSelect equals
        /// DQuestDefine.GROUP_EVENT; an unknown ID returns false, not an error.
        /// </summary>
        public static bool IsEvent(string i_QuestGroupID) {
            DQuestGroupData l_QuestGroupData = DQuestGroup.GetData(i_QuestGroupID);
            if (    l_QuestGroupData != null &&
                    l_QuestGroupData.m_sDispSelect == DQuestDefine.GROUP_EVENT) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the event of the first mother record, in dictionary enumeration order, that
        /// lists the quest group and whose m_sEventID resolves in DEvent. A mother whose event is
        /// missing does not end the search; later mothers listing the same group are still tried.
        /// Returns null when no mother matches.
        /// </summary>
        public static DEventData GetEventData(string i_QuestGroupID) {
            foreach (KeyValuePair<string, DEventMotherData> l_EventMotherData in DEventMother.GetData()) {
                foreach (var l_QuestGroupID in l_EventMotherData.Value.m_sQuestGroupID) {
                    if (l_QuestGroupID == i_QuestGroupID) {
                        DEventData l_EventData = DEvent.GetData(l_EventMotherData.Value.m_sEventID);
                        if (l_EventData != null) {
                            return l_EventData;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The result is built anew on every call and holds only events held as EType.Event at
        /// server time; the list is empty, not null, when none are held.
        /// </summary>
        public static List<CInformation> GetOpenEvent() {
            var l_EventList = new List<CInformation>();
            foreach (KeyValuePair<string, DEventData> l_EventData in DEvent.GetData()) {
                if (l_EventData.Value.IsBeingHeld(DEventData.EType.Event, CNetworkRequest.serverTime)) {
                    var l_temp = new CInformation();
                    l_temp.m_EventData = l_EventData.Value;
                    // Left null if the mother ID is unknown; callers below skip such entries.
                    l_temp.m_EventMotherData = DEventMother.GetData(l_EventData.Value.m_MotherID);
                    l_EventList.Add(l_temp);
                }
            }
            return l_EventList;
        }
        /// <summary>
        /// Unlike GetEventData this ignores whether the event exists or is open: the first mother
        /// listing the group wins, else null.
        /// </summary>
        public static DEventMotherData GetEventMotherDataForQuestGroup(string i_QuestGroupID) {
            foreach (KeyValuePair<string, DEventMotherData> l_EventMotherData in DEventMother.GetData()) {
                foreach (var l_QuestGroupID in l_EventMotherData.Value.m_sQuestGroupID) {
                    if (l_QuestGroupID == i_QuestGroupID) {
                        return l_EventMotherData.Value;
                    }
                }
            }
            return null;
        }
        
        //同じクエストグループで複数イベントが開催されていない前提
        public static bool IsDrawEventBonusFilter(string i_GroupID, string i_WorldID) {
            // Each candidate must be open as EType.Event and also held as EType.BonusFilter at the
            // same server time.
            foreach (var l_Info in GetOpenEvent()) {
                //ボーナスフィルターが掛かっていて
                if(l_Info.m_EventMotherData != null && l_Info.m_EventData.IsBeingHeld(DEventData.EType.BonusFilter, CNetworkRequest.serverTime)) {
                    //グループごとであればグループ一致チェック
                    if (!string.IsNullOrEmpty(i_GroupID)) {
                        foreach (var groupid in l_Info.m_EventMotherData.m_sQuestGroupID) {
                            // Empty group IDs in master data are skipped so an empty entry can
                            // never match.
                            if (!string.IsNullOrEmpty(groupid) && groupid == i_GroupID) {
                                return true;
                            }
                        }
                    }
                    //ワールドごとであればワールド一致チェック
                    else if(!string.IsNullOrEmpty(i_WorldID)) {
                        foreach (var worldid in l_Info.m_EventMotherData.m_World) {
                            if (!string.IsNullOrEmpty(worldid.m_sWorldID) && worldid.m_sWorldID == i_WorldID) {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// 指定キャラクターに対してイベントボーナスが適用されるか
        /// </summary>
        public static bool IsEventBonus(CCharacters.CParameter i_CharaParam) {
            // Returns true on the first bonus skill that targets the character in any open event;
            // events with no mother record are skipped.
            foreach (var l_Info in GetOpenEvent()) {
                if (l_Info.m_EventMotherData == null) {
                    continue;
                }
                //このイベントのボーナス効果アイテムがあるか
                foreach (var l_BonusGroup in l_Info.m_EventMotherData.m_sBonusGroupID) {
                    DEventBonusSkillGroupData l_GroupData = DEventBonusSkillGroup.GetData(l_BonusGroup);
                    if (l_GroupData != null) {
                        foreach (var l_BonusSkillID in l_GroupData.m_sBonusSkillID) {
                            DEventBonusSkillData l_SkillData = DEventBonusSkill.GetData(l_BonusSkillID);
                            if (l_SkillData != null) {
                                // A non-empty character ID decides alone: on a mismatch the loop
                                // moves on without looking at m_sHeroineID. The heroine ID is
                                // compared only when the character ID is empty.
                                if (!string.IsNullOrEmpty(l_SkillData.m_sCharacterID)) {
                                    if (l_SkillData.m_sCharacterID != i_CharaParam.m_strID) {
                                        continue;
                                    } else {
                                        return true;
                                    }
                                } else if (!string.IsNullOrEmpty(l_SkillData.m_sHeroineID)) {
                                    if (l_SkillData.m_sHeroineID == i_CharaParam.m_strID) {
                                        return true;
                                    }

                                }
                            }
                        }

                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// 指定フラグメントに対してイベントボーナスが適用されるか
        /// </summary>
        public static bool IsEventBonus(CFragments.CParameter i_FragParam) {
            foreach (var l_Info in GetOpenEvent()) {
                if (l_Info.m_EventMotherData == null) {
                    continue;
                }
                foreach (var l_BonusGroup in l_Info.m_EventMotherData.m_sBonusGroupID) {
                    DEventBonusSkillGroupData l_GroupData = DEventBonusSkillGroup.GetData(l_BonusGroup);
                    if (l_GroupData != null) {
                        foreach (var l_BonusSkillID in l_GroupData.m_sBonusSkillID) {
                            DEventBonusSkillData l_SkillData = DEventBonusSkill.GetData(l_BonusSkillID);
                            if (l_SkillData != null) {
                                if(!string.IsNullOrEmpty(l_SkillData.m_sFragmentID) && l_SkillData.m_sFragmentID == i_FragParam.m_Data.m_sID) {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the skill effect details a mother's bonus skills add for one character and one
        /// fragment. Either parameter may be null and then adds nothing; a null mother gives an
        /// empty list. Entries are not de-duplicated, so an effect reached through two bonus skills
        /// appears twice.
        /// </summary>
        public static List<DSkillEffectDetailData> GetCharaFragmentSkillEffectDatailList(
            DEventMotherData i_EventMatherData, CCharacters.CParameter i_CharaParam, CFragments.CParameter i_FragmentParam
        ) {
            var l_List = new List<DSkillEffectDetailData>();

            if(i_EventMatherData == null) {
                return l_List;
            }

            foreach (var l_BonusGroup in i_EventMatherData.m_sBonusGroupID) {
                DEventBonusSkillGroupData l_GroupData = DEventBonusSkillGroup.GetData(l_BonusGroup);
                if (l_GroupData != null) {
                    foreach (var l_BonusSkillID in l_GroupData.m_sBonusSkillID) {
                        DEventBonusSkillData l_SkillData = DEventBonusSkill.GetData(l_BonusSkillID);
                        if (l_SkillData != null) {
                            // Only bonus skills whose display format is "all" or "frame"
                            // contribute; any other value, including "party", is skipped.
                            if (l_SkillData.m_sDispFormat != DispFormatAll && l_SkillData.m_sDispFormat != DispFormatFrame) {
                                continue;
                            }
                            bool l_IsCharaTarget = false;
                            bool l_IsFragmentTarget = false;
                            // Character ID takes precedence over heroine ID, as in IsEventBonus;
                            // the fragment test below is independent, so one bonus skill can count
                            // for both.
                            if (!string.IsNullOrEmpty(l_SkillData.m_sCharacterID)) {
                                if(i_CharaParam != null) {
                                    if(l_SkillData.m_sCharacterID == i_CharaParam.m_strID) {
                                        l_IsCharaTarget = true;
                                    }
                                }
                            } else if (!string.IsNullOrEmpty(l_SkillData.m_sHeroineID)) {
                                if (i_CharaParam != null) {
                                    if (l_SkillData.m_sHeroineID == i_CharaParam.m_strID) {
                                        l_IsCharaTarget = true;
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(l_SkillData.m_sFragmentID)) {
                                if (i_FragmentParam != null) {
                                    if (i_FragmentParam.m_ID == l_SkillData.m_sFragmentID) {
                                        l_IsFragmentTarget = true;
                                    }
                                }
                            }


                            //キャラクター関係の判定
                            if (l_IsCharaTarget) {
                                // Each passive skill listed on the bonus is matched against the
                                // character's own passive skills by ID; only the first skill
                                // candidate's setting supplies the effects.
                                foreach (var l_PSkillID in l_SkillData.m_sPassiveSkill) {
                                    foreach (var l_P in i_CharaParam.m_lstPSkill) {
                                        if(l_P.m_strSkillID == l_PSkillID) {
                                            var l_SettingData = DSkillSetting.GetData(l_P.m_SkillCandidates[0]);
                                            if(l_SettingData != null) {
                                                foreach (var l_Effect in l_SettingData.m_Effect) {
                                                    DSkillEffectDetailData l_EDData = DSkillEffectDetail.GetData(l_Effect.m_sID);
                                                    if (l_EDData != null) {
                                                        l_List.Add(l_EDData);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            //フラグメント関係の判定
                            if (l_IsFragmentTarget) {
                                foreach (var l_FSkillID in l_SkillData.m_sFragmentSkill) {
                                    //Lv2解放済みかどうか
                                    bool l_ReleaseMax = (i_FragmentParam.m_Release == i_FragmentParam.m_ReleaseMax);
                                    foreach (var l_PSkill in i_FragmentParam.m_Skills) {
                                        if(l_PSkill.m_SkillGroupID == l_FSkillID) {
                                            //解放状態でスキップ
                                            //Lv1解放中はLv1だけ
                                            //Lv2解放中はLv2だけ
                                            if (!l_ReleaseMax) {
                                                if(l_PSkill.m_Lv != 1) {
                                                    continue;
                                                }
                                            } else {
                                                if (l_PSkill.m_Lv != 2) {
                                                    continue;
                                                }
                                            }

                                            // Effects come from the first candidate of the
                                            // matching level entry, as for characters above.
                                            var l_SettingData = DSkillSetting.GetData(l_PSkill.m_Candidate[0]);
                                            if (l_SettingData != null) {
                                                foreach (var l_Effect in l_SettingData.m_Effect) {
                                                    DSkillEffectDetailData l_EDData = DSkillEffectDetail.GetData(l_Effect.m_sID);
                                                    if (l_EDData != null) {
                                                        l_List.Add(l_EDData);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return l_List;
        }

        /// <summary>
        /// Resolves one formation slot to a character parameter. For a normal slot the possession
        /// ID is looked up in CCharacters; a guest support slot uses CGameWork.m_BontaKunParam when
        /// the possession IDs match, otherwise CSupportGuestUsers. The result can be null when a
        /// lookup finds nothing.
        /// </summary>
        public static CCharacters.CParameter GetCharacterParam(int i_PartyNo, int i_Index) {
            CCharacters.CParameter l_Param = null;
            if(i_PartyNo != -1) {
                //パーティ情報から取得する場合
                CPartyData.CFormation l_Formation = CGameWork.m_PartyData[i_PartyNo].m_Formation[i_Index];
                if(l_Formation.IsGuestSupport() == false) {
                    l_Param = CCharacters.Get_ByPossID(l_Formation.m_ChrPossID);
                } else {
                    //ぼんたくん
                    if (l_Formation.m_ChrPossID == CGameWork.m_BontaKunParam.m_PossessionID) {
                        l_Param = CGameWork.m_BontaKunParam;
                    } else {
                        l_Param = CSupportGuestUsers.GetCharaParam_ByPossID(l_Formation.m_ChrPossID);
                    }
                }
            }else {
                //固定パーティから取得する場合
                l_Param = CFixedParty.m_Info.m_Formation[i_Index].m_Parameter.m_Character;
            }
            return l_Param;
        }
        /// <summary>
        /// Mirrors GetCharacterParam for fragments, except that guest support slots always go to
        /// CSupportGuestUsers with no special possession-ID case.
        /// </summary>
        public static CFragments.CParameter GetFragmentParam(int i_PartyNo, int i_Index) {
            CFragments.CParameter l_Param = null;
            if (i_PartyNo != -1) {
                //パーティ情報から取得する場合
                CPartyData.CFormation l_Formation = CGameWork.m_PartyData[i_PartyNo].m_Formation[i_Index];
                if (l_Formation.IsGuestSupport() == false) {
                    l_Param = CFragments.Get_ByPossID(l_Formation.m_FrgPossID);
                } else {
                    l_Param = CSupportGuestUsers.GetFragParam_ByPossID(l_Formation.m_FrgPossID);
                }
            } else {
                //固定パーティから取得する場合
                l_Param = CFixedParty.m_Info.m_Formation[i_Index].m_Parameter.m_Fragment;
            }
            return l_Param;
        }

        /// <summary>
        /// Scans formation slots 0 through 6 with the same resolution as GetCharacterParam and
        /// returns true on the first slot whose character ID matches; slots that resolve to null
        /// are skipped.
        /// </summary>
        public static bool CheckPartyInCharacter(int i_PartyNo, string i_CharacterID) {
            if (i_PartyNo != -1) {
                //パーティ情報から取得する場合
                CPartyData l_PartyData = CGameWork.m_PartyData[i_PartyNo];
                // The slot count is fixed here, so every formation array must have at least seven
                // entries.
                for (int l_i = 0; l_i < 7; ++l_i) {
                    CPartyData.CFormation l_Formation = l_PartyData.m_Formation[l_i];
                    CCharacters.CParameter l_Param = null;
                    if (l_Formation.IsGuestSupport() == false) {
                        l_Param = CCharacters.Get_ByPossID(l_Formation.m_ChrPossID);
                    } else {
                        //ぼんたくん
                        if (l_Formation.m_ChrPossID == CGameWork.m_BontaKunParam.m_PossessionID) {
                            l_Param = CGameWork.m_BontaKunParam;
                        } else {
                            l_Param = CSupportGuestUsers.GetCharaParam_ByPossID(l_Formation.m_ChrPossID);
                        }
                    }
                    if(l_Param != null && l_Param.m_strID == i_CharacterID) {
                        return true;
                    }
                }
            } else {
                //固定パーティから取得する場合
                for (int l_i = 0; l_i < 7; ++l_i) {
                    var l_Param = CFixedParty.m_Info.m_Formation[l_i].m_Parameter.m_Character;
                    if (l_Param != null && l_Param.m_strID == i_CharacterID) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fragment counterpart of CheckPartyInCharacter: same seven slots and null skipping,
        /// comparing m_ID against the given fragment ID.
        /// </summary>
        public static bool CheckPartyInFragment(int i_PartyNo, string i_FragmentID) {
            if (i_PartyNo != -1) {
                //パーティ情報から取得する場合
                CPartyData l_PartyData = CGameWork.m_PartyData[i_PartyNo];
                for (int l_i = 0; l_i < 7; ++l_i) {
                    CPartyData.CFormation l_Formation = l_PartyData.m_Formation[l_i];
                    CFragments.CParameter l_Param = null;
                    if (l_Formation.IsGuestSupport() == false) {
                        l_Param = CFragments.Get_ByPossID(l_Formation.m_FrgPossID);
                    } else {
                        l_Param = CSupportGuestUsers.GetFragParam_ByPossID(l_Formation.m_FrgPossID);
                    }
                    if(l_Param != null && l_Param.m_ID == i_FragmentID) {
                        return true;
                    }
                }
            } else {
                //固定パーティから取得する場合
                for (int l_i = 0; l_i < 7; ++l_i) {
                    var l_Param = CFixedParty.m_Info.m_Formation[l_i].m_Parameter.m_Fragment;
                    if (l_Param != null && l_Param.m_ID == i_FragmentID) {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
