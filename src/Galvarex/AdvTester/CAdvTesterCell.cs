/*
 * Holds the inspector settings of one script-builder row: one of four cell types, plus input
 * fields for wait time, message and voice.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Galvarex.AdvTester
{
    public class CAdvTesterCell : MonoBehaviour
    {
        enum CellType {
            Wait,
            Face,
            MesAdd,
            Voice
        }
        [SerializeField] private CellType m_cellType;
        [SerializeField] private TMP_InputField m_waitTime;
        [SerializeField] private TMP_InputField m_mesField;
        [SerializeField] private TMP_InputField m_voiceField;
    }
}
