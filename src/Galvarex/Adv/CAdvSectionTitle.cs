/*
 * Shows a section or world-end title card. Each static entry point forwards to the one registered
 * instance, which opens the title archive and loads a title prefab under its own transform. It
 * then starts every PlayableDirector inside the prefab, writes the two strings into text objects
 * found by fixed hierarchy paths, and schedules the prefab for destruction after a fixed delay.
 * Awake keeps the first instance and discards later ones, and OnDestroy releases the static slot.
 * The static methods dereference m_Instance directly, so they require a live instance.
 */
using UnityEngine;
using Galvarex.Game;
using SelbeDex;
using TMPro;

namespace Galvarex.Adv
{
    public class CAdvSectionTitle : MonoBehaviour
    {
        // シーングラフ上に存在するための
        static CAdvSectionTitle m_Instance = null;
        void Awake()
        {
            if (m_Instance != null)
            {
                // Destroy(this) removes only this component, not its GameObject, so the first
                // instance stays the one that receives calls.
                Destroy(this);
            }
            else
            {
                m_Instance = this;
            }
        }
        void OnDestroy()
        {
            // Only the registered instance clears the slot, so destroying a discarded duplicate
            // leaves the live one reachable.
            if (m_Instance == this)
            {
                m_Instance = null;
            }
        }

        public static void SectionSetup(string _sectionNum, string _title)
        {
            m_Instance._SectionSetup(_sectionNum, _title);
        }
        void _SectionSetup(string _sectionNum, string _title)
        {
            CAdvAssetBundle.OpenBustArc("scenario_title.arc");
            // m_prefab only remembers the latest card; an earlier card still disappears on its own
            // timer scheduled below.
            m_prefab = CResource.LoadPrefab("ScenarioTitle/02Section/Prefabs/s_s_title001.prefab", "s_s_title001", this.transform, UtDefine.EAssetBundleType.UI);
            m_directors = m_prefab.transform.GetComponentsInChildren<UnityEngine.Playables.PlayableDirector>();
            foreach (var coa in m_directors)
            {
                coa.Play();
            }

            // These paths must match the prefab hierarchy exactly; Find returns null for a missing
            // child and the GetComponent call then throws.
            m_prefab.transform.Find("timeline_root/s_s_text_root/timeline_root/txt_section_num").GetComponent<TMP_Text>().text = _sectionNum;
            m_prefab.transform.Find("timeline_root/s_s_text_root/timeline_root/txt_title").GetComponent<TMP_Text>().text = _title;

            // The card is removed 8 seconds after loading, whether or not its timelines have
            // finished.
            Destroy(m_prefab, 8f); // 適当
        }

        public static void WorldEndSetup(string _sectionNum, string _title)
        {
            m_Instance._WorldEndSetup(_sectionNum, _title);
        }
        /// <summary>
        /// The parameter names differ from the public wrapper but the order is the same: the first
        /// string goes to the world number text and the second to the name text.
        /// </summary>
        void _WorldEndSetup(string _chapterNum, string _name)
        {
            CAdvAssetBundle.OpenBustArc("scenario_title.arc");
            m_prefab = CResource.LoadPrefab("ScenarioTitle/03WorldEnd/Prefabs/w_e_title001.prefab", "w_e_title001", this.transform, UtDefine.EAssetBundleType.UI);
            m_directors = m_prefab.transform.GetComponentsInChildren<UnityEngine.Playables.PlayableDirector>();
            foreach (var coa in m_directors)
            {
                coa.Play();
            }

            m_prefab.transform.Find("timeline_root/w_e_text_root/timeline_root/txt_world_num").GetComponent<TMP_Text>().text = _chapterNum;
            m_prefab.transform.Find("timeline_root/w_e_text_root/timeline_root/txt_w_name").GetComponent<TMP_Text>().text = _name;

            // This card is removed after 7 seconds, one second sooner than the section card.
            Destroy(m_prefab, 7f); // 適当

        }

        private GameObject m_prefab;
        private UnityEngine.Playables.PlayableDirector[] m_directors;
        private ParticleSystem[] m_particles;
    }
}
