/*
 * Builds and holds one static, shared list of material items taken from the player's possessions,
 * keeping only items whose category selector starts with one of four prefixes. Set clears the list
 * and refills it from CGameWork.m_PossessionItems, so call it again whenever possessions change.
 * Lookups by ID or by index return null when nothing matches.
 */
using System.Collections.Generic;
using Galvarex.MD;

namespace Galvarex.Home {
    public class CMaterials {
        public class CMaterial {
            public string m_strID;
            public int    m_HaveCount;

            public DItemSettingData m_Data;

            public CMaterial(string str_id, int count = 0) {
                m_strID = str_id;
                // Item setting data is looked up once here, and the filter in AddMaterial reads
                // it.
                m_Data = DItemSetting.GetData(m_strID);
                m_HaveCount = count;
            }

            public void SetHaveCount(int num) {
                m_HaveCount = num;
            }

            public void AddHaveCount(int num) {
                m_HaveCount += num;
            }
        }

        private static List<CMaterial> m_lstMaterial = new List<CMaterial>();

        public static List<CMaterial> GetList() {
            return m_lstMaterial;
        }

        public static void Clear() {
            m_lstMaterial.Clear();
        }

        public static void Set() {
            Clear();
            foreach (var v in Game.CGameWork.m_PossessionItems) {
                // The possessed count is narrowed to int.
                AddMaterial(v.m_Data.m_sID, (int)v.m_Count);
            }
        }

        public static void AddMaterial(string str_id, int count = 0) {
            CMaterial Material = new CMaterial(str_id, count);
            // Items outside these prefixes are built and then dropped. Repeated IDs are not
            // merged.
            if (Material.m_Data.m_sCategorySelect.StartsWith("chara_exp") ||
                Material.m_Data.m_sCategorySelect.StartsWith("para_rfc") ||
                Material.m_Data.m_sCategorySelect.StartsWith("enh_reb") ||
                Material.m_Data.m_sCategorySelect.StartsWith("ex_reb")) {
                m_lstMaterial.Add(Material);
            }
        }

        public static CMaterial GetMaterial(string str_id) {
            foreach (var m in m_lstMaterial) {
                // Returns the first entry with a matching ID.
                if (m.m_strID == str_id) {
                    return m;
                }
            }
            return null;
        }
        public static CMaterial GetMaterial(int index) {
            // An out-of-range index returns null instead of throwing.
            if (index < 0 || index >= m_lstMaterial.Count) { return null; }
            return m_lstMaterial[index];
        }
    }
}
