/*
 * Drives the battle screen's enemy info overlay and the tap state of units. Awake publishes the
 * single instance. Start waits for the unit manager to finish initializing, then builds one info
 * UI per front enemy, and Update's timer only runs after that. Each info UI is stored on its
 * enemy's CEnemyParam, so the show, hide and lookup methods all reach it by index through the unit
 * manager's front enemy list. Enable and Disable only forward to each unit's own selectable
 * switch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SelbeDex;
using Galvarex.Unit;


namespace Galvarex.Battle.UI
{
  /// <summary>
  /// UIのスパインオブジェクト用
  /// </summary>
  public class CBtlUiSpine : MonoBehaviour
  {
    private static readonly Vector2 TOUCH_SIZE = new Vector2(300, 300);

    /// <summary>
    /// Number of Update calls between status effect icon refreshes; at 60 frames per second that is
    /// three seconds.
    /// </summary>
    private const int SWITCH_TIME = 180;

    [SerializeField]
    private GameObject m_SafeAreaObj = default;
    /// <summary>
    /// UIEnemyInfoRootRectTransform
    /// </summary>
    [SerializeField]
    private RectTransform m_EnemyInfoRectTransform = default;

    [SerializeField]
    private Transform m_SpineButtonRoot = default;

    private RectTransform m_CanvasRectTransform = default;

    /// <summary>
    /// Set in Awake, so the last instance to wake replaces any earlier one.
    /// </summary>
    public static CBtlUiSpine m_Instance { get; private set; }
    /// <summary>
    /// Frame counter for the icon refresh; Update counts it up and resets it to zero after each
    /// refresh.
    /// </summary>
    public int m_StatusEffectIconTime { get; private set; }
    /// <summary>
    /// Stays false until Start has built the enemy info, which keeps Update idle before the UIs
    /// exist.
    /// </summary>
    public bool m_bInitializeEnd { get; private set; }

    //------------------------------------------------------------------------
    /// <summary>
    /// 初期起動処理
    /// </summary>
    //------------------------------------------------------------------------
    private void Awake()
    {
      m_Instance = this;
      m_StatusEffectIconTime = 0;
    }

    //------------------------------------------------------------------------
    /// <summary>
    /// 初期化
    /// </summary>
    //------------------------------------------------------------------------
    IEnumerator Start()
    {
      m_CanvasRectTransform = CGameObjCtr.GetParentCanvasRectTransform(gameObject.transform.gameObject, true);
      // CreateEnemyInfo reads the unit manager's front enemy list, so this waits until that
      // manager reports that its initialization is done; WaitWhile rechecks the condition once per
      // frame.
      yield return new WaitWhile(() => !CUnitManager.m_Instance.m_bInitializeEnd);

      this.CreateEnemyInfo();
      m_bInitializeEnd = true;
    }

    //------------------------------------------------------------------------
    /// <summary>
    /// 更新処理
    /// </summary>
    //------------------------------------------------------------------------
    private void Update()
    {
      if(!m_bInitializeEnd)
      {
        return;
      }

      // The counter only advances while the info root is active, so hiding the root pauses the
      // timer and it resumes from the same count.
      if( m_EnemyInfoRectTransform.gameObject.activeSelf == true || m_EnemyInfoRectTransform.gameObject.activeInHierarchy == true)
      {
        m_StatusEffectIconTime++;
        if( m_StatusEffectIconTime >= SWITCH_TIME)
        {
          // Every front enemy that has an info UI gets the refresh, dead ones included; the
          // counter then restarts, so the next refresh comes another SWITCH_TIME frames later.
          foreach (var enemy in CUnitManager.m_Instance.m_FrontEnemyUnits)
          {
            CEnemyParam param = (CEnemyParam)enemy.m_Param;
            if (param.m_InfoUI == null)
            {
              continue;
            }

            param.m_InfoUI.UpdateStatusEffectIcon(true);
          }

          m_StatusEffectIconTime = 0;
        }
      }
    }

    //------------------------------------------------------------------------
    /// <summary>
    /// エネミーインフォ関連の生成
    /// </summary>
    //------------------------------------------------------------------------
    public void CreateEnemyInfo()
    {
      List<CEnemyUnit> list = CUnitManager.m_Instance.m_FrontEnemyUnits;
      Transform enemyInfo = m_EnemyInfoRectTransform.transform;

      // Names follow the list index padded to two digits, so index 3 gives "enemy_03". An enemy
      // that already has a UI is only renamed, so calling this again after the list changes keeps
      // the names in step with list positions without loading a second prefab.
      for (int i = 0; i < list.Count; i++)
      {
        CEnemyParam param = (CEnemyParam)list[i].m_Param;
        string objName = string.Format("enemy_{0:D2}", i);

        if (param.m_InfoUI == null)
        {
          //プレファブ作成
          var obj = CResource.LoadPrefab("Enemy/EnemyUI.prefab", objName, enemyInfo, UtDefine.EAssetBundleType.UI_Battle);
          var rewardUI = obj.GetComponent<CBtlUiEnemyUI>();

          //管理構造体に入れておく
          param.m_InfoUI = rewardUI;

          //敵の情報をセットする
          rewardUI.SetEnemyUnit();

          //ユニット表示から位置合わせ
          rewardUI.SetAdjustPos();
        }
        else
        {
          param.m_InfoUI.name = objName;
        }
      }
    }

    //------------------------------------------------------------------------
    /// <summary>
    /// エネミーインフォの表示
    /// </summary>
    //------------------------------------------------------------------------
    public void ShowAllEnemyInfo()
    {
      // The root is activated before the loop, so it shows even when no enemy qualifies; dead
      // enemies and those without a UI are skipped and keep their current state.
      m_EnemyInfoRectTransform.transform.gameObject.SetActive(true);
      List<CEnemyUnit> list = CUnitManager.m_Instance.m_FrontEnemyUnits;
      for (int i = 0; i < list.Count; i++)
      {
        CEnemyUnit unit = CUnitManager.m_Instance.m_FrontEnemyUnits[i];
        if (unit.m_Param.IsDead() == true)
        {
          continue;
        }

        CEnemyParam param = (CEnemyParam)unit.m_Param;
        if (param.m_InfoUI == null)
        {
          continue;
        }

        param.m_InfoUI.ApplyStatusEffectIcon();
        param.m_InfoUI.ShowEnemyInfo();
        param.m_InfoUI.ApplySpSkillCount(-1);
      }
    }

    //------------------------------------------------------------------------
    /// <summary>
    /// エネミーインフォの非表示
    /// </summary>
    //------------------------------------------------------------------------
    public void HiddenAllEnemyInfo()
    {
      // Unlike the show path, this resets every enemy that has a UI, dead or alive: position
      // following is turned off and the HP bar is hidden.
      m_EnemyInfoRectTransform.gameObject.SetActive(false);

      List<CEnemyUnit> list = CUnitManager.m_Instance.m_FrontEnemyUnits;
      for (int i = 0; i < list.Count; i++)
      {
        var enemyUI = GetEnemyUI(i);
        if (enemyUI == null)
        {
          continue;
        }
        enemyUI.m_bUpdateInfoPos = false;
        enemyUI.SetEnemyHpBar(false);
      }
    }

    //------------------------------------------------------------------------
    /// <summary>
    /// エネミーインフォ親の表示中確認
    /// </summary>
    //------------------------------------------------------------------------
    public bool IsShowEnemyInfoParent()
    {
      return m_EnemyInfoRectTransform.gameObject.activeSelf;
    }

    //------------------------------------------------------------------------
    /// <summary>
    /// エネミーUIの取得
    /// </summary>
    //------------------------------------------------------------------------
    public CBtlUiEnemyUI GetEnemyUI( int i_Index )
    {
      List<CEnemyUnit> list = CUnitManager.m_Instance.m_FrontEnemyUnits;
      // Only the upper bound is checked. An index at or past the list count returns null, and so
      // does an enemy whose UI has not been created yet.
      if (i_Index < list.Count)
      {
        return ((CEnemyParam)list[i_Index].m_Param).m_InfoUI;
      }

      return null;
    }

    //------------------------------------------------------------------------
    /// <summary>
    /// 非表示
    /// </summary>
    //------------------------------------------------------------------------
    public void Hidden()
    {
      // Deactivating this object also stops Unity from calling Update, so the icon refresh timer
      // pauses until Show is called.
      this.gameObject.SetActive(false);
    }

    //------------------------------------------------------------------------
    /// <summary>
    /// 表示
    /// </summary>
    //------------------------------------------------------------------------
    public void Show()
    {
      this.gameObject.SetActive(true);
    }

    //------------------------------------------------------------------------
    /// <summary>
    /// スパインタップを有効に
    /// </summary>
    //------------------------------------------------------------------------
    public void Enable(IReadOnlyList<AbstractUnit> i_Unit)
    {
      // Null entries in the list are skipped, and each remaining unit decides for itself what
      // becoming selectable means.
      foreach (var btlUnit in i_Unit)
      {
        if (btlUnit == null)
        {
          continue;
        }
        btlUnit.Selectable();
      }
    }

    //------------------------------------------------------------------------
    /// <summary>
    /// スパインタップを無効に
    /// </summary>
    //------------------------------------------------------------------------
    public void Disable(IReadOnlyList<AbstractUnit> i_Unit)
    {
      // Mirrors Enable, with the same skipping of null entries.
      foreach (var btlUnit in i_Unit)
      {
        if (btlUnit == null)
        {
          continue;
        }
        btlUnit.UnSelectable();
      }
    }
  }
}
