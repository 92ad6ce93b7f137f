/*
 * Opens the battle-result scene in its gacha view. Create builds a host GameObject whose component
 * sets the static BattleResult priority, data and view type, then queues the BtlResult scene.
 * HasSpSkillUp checks a response for special-skill level-ups, and IsEnd reports completion once
 * that scene is no longer valid.
 */
using SelbeDex;
using UnityEngine;
using UnityEngine.SceneManagement;
using SelbeDex.Json;

namespace Galvarex.Home
{
    public class CGachaSpUp : MonoBehaviour
    {
        public static void Create(Transform root, int priority, JsonNode response)
        {
            var go = new GameObject("CGachaSpUp");
            if (root != null)
            {
                go.transform.SetParent(root);
            }
            var instance = go.AddComponent<CGachaSpUp>();
            instance.Init(priority, response);
        }

        static public bool IsEnd()
        {
            // True whenever no loaded scene is named BtlResult, including before the task queued
            // by Init has loaded it.
            return !SceneManager.GetSceneByName("BtlResult").IsValid();
        }

        public static bool HasSpSkillUp(JsonNode response)
        {
            if (response is null)
            {
                return false;
            }

            foreach (var param in Galvarex.Battle.Result.CharacterJoin.GetJoinedCharacterParams(response))
            {
                // Any one joined character with level-up params is enough; otherwise the answer
                // falls back to the CharacterSpecialSkillUp check.
                if (param.GetSpecialSkillLevelUpParams() != null)
                {
                    return true;
                }
            }

            return Galvarex.Battle.Result.CharacterSpecialSkillUp.IsExist(response);
        }


        private void Init(int priority, JsonNode response)
        {
            Galvarex.Battle.Result.BattleResult.SetPriority(priority);
            Galvarex.Battle.Result.BattleResult.SetupResult(response);
            Galvarex.Battle.Result.BattleResult.SetViewType(Galvarex.Battle.Result.BattleResult.ResultViewType.Gacha);
            CScene.AddTask("BtlResult", null, false);
        }
    }
}
