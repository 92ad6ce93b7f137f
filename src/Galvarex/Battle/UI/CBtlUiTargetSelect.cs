/*
 * Lets the player choose targets for a skill's effects, one distinct target ID at a time. SetData
 * collects the IDs, and Start waits for it before Initialize runs. Initialize looks up the
 * condition data for the current ID and picks a select mode. A lone candidate is chosen at once;
 * otherwise it builds an overlay of cloned canvases, extra cameras, layer changes and markers.
 * SetTarget writes the chosen unit into the matching effects and Next advances; after the last ID,
 * Close tears the overlay down and _Finalize reserves the skill. Back cancels instead, and Destroy
 * undoes each step's changes using the saved hierarchy and panel state.
 */
using Galvarex.Battle;
using Galvarex.Battle.Skill;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;
using Obdanor.Feature;
using SelbeDex;
using static SelbeDex.UtDefine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Galvarex.Battle.Skill.AbstractSkillParam;

namespace Galvarex.Battle.UI
{
	public class CBtlUiTargetSelect : MonoBehaviour
	{
		/// <summary>
		/// Only one instance is reachable here; Awake overwrites it and OnDestroy clears it.
		/// </summary>
		public static CBtlUiTargetSelect m_Instance { get; private set; } = null;
		/// <summary>
		/// Skill whose effects receive the chosen targets; Start keeps waiting while this is null.
		/// </summary>
		private Skill.AbstractSkillParam m_SkillParam { get; set; } = null;
		/// <summary>
		/// Index into m_Ranges of the target ID being chosen now; SetData resets it to 0 and only
		/// Next advances it.
		/// </summary>
		private int m_SelectNum { get; set; } = 0;
		/// <summary>
		/// Distinct target IDs of the skill's effects in first-seen order; each entry is one
		/// selection step.
		/// </summary>
		private List<string> m_Ranges { get; set; } = null;

		/// <summary>
		/// Canvas above this object; it and its clone m_UICanvasObj are drawn by separate cameras
		/// so the unit spines can be drawn between them.
		/// </summary>
		private GameObject m_BgCanvasObj = null;
		/// <summary>
		/// Clone of the BG canvas, made by Initialize when null and destroyed in Destroy, which
		/// nulls it so the next step clones again.
		/// </summary>
		private GameObject m_UICanvasObj = null;
		private GameObject m_TargetSelectTextObj = null;
		private GameObject m_TargetNgTextObj = null;
		private CButtonCtr m_BtnCtr = null;
		/// <summary>
		/// Indexed by CameraType; filled in Initialize and released in Destroy.
		/// </summary>
		private GameObject[] m_CameraObj = new GameObject[(int)CameraType.Max];
		private enum CameraType
		{
			WorldSpace,
			BG,
			UI,
			Max
		}
		/// <summary>
		/// Values 0, 1 and 2 are used directly as sortingOrder, so the BG canvas sorts under the
		/// spines and the UI canvas above them.
		/// </summary>
		private enum SortingOderOffset
		{
			BG,
			Spine,
			UI,
		}
		/// <summary>
		/// One marker per unit; Dictionary.Add throws on a repeated unit, so a unit can get one
		/// marker until Destroy clears the map.
		/// </summary>
		private Dictionary<AbstractUnit, GameObject> m_SelectObjs = new Dictionary<AbstractUnit, GameObject>();
		/// <summary>
		/// One entry per moved spine or rotation panel; Destroy calls Restore on each.
		/// </summary>
		private List<CHierarchyPositionMemorizer> m_HierarchyPositionMemorizer = null;
		/// <summary>
		/// Alive front enemies built by SetSelectTarget; m_bNg marks those that may not be chosen
		/// while a fixed target is in force.
		/// </summary>
		private List<Target> m_Targets = new List<Target>();
		private class Target
		{
			public AbstractUnit m_Unit = null;
			public bool m_bNg = false;
		}

		private SelectMode m_SelectMode = SelectMode.None;
		public enum SelectMode
		{
			None,
			SingleAllyParty,
			SingleAllyFront,
			SingleAllyBack,
			SingleEnemyFront,
			SingleAllyAndEnemy,
		}

		/// <summary>
		/// Rotation panels moved during an ally selection, with the CanvasGroup alpha they had, so
		/// Destroy can put back their layer and alpha.
		/// </summary>
		private List<SaveObject> m_SaveRotationPanel = new List<SaveObject>();
		private class SaveObject
		{
			public float m_Alpha = 0.0f;
			public Transform m_Transform { get; private set; }
			public SaveObject( Transform i_Transform )
			{
				m_Transform = i_Transform;
			}
		}

		/// <summary>
		/// True when some alive front enemy carries a fixed-target effect; then NG enemies get no
		/// marker and ShowSelectNgFixedTarget rejects them.
		/// </summary>
		private bool m_bFixedTarget = false;
		/// <summary>
		/// Running NG animation, kept so a new rejection can stop it before restarting it.
		/// </summary>
		private IEnumerator m_SelectNg = null;

		/// <summary>
		/// Shortcuts are disabled here and switched back on by Back, _Finalize and ReserveSkill.
		/// </summary>
		private void Awake()
		{
			m_Instance = this;
			m_HierarchyPositionMemorizer = new List<CHierarchyPositionMemorizer>();
			m_Ranges = new List<string>();

			m_bInitEnd = false;

			// 全キャラのショートカット無効化
			foreach( CAllyUnit unit in CUnitManager.m_Instance.m_AllyUnits )
			{
				if( unit != null )
				{
					unit.m_RotationPanel.DisableSkillShortcut();
				}
			}
		}

		private void OnDestroy()
		{
			m_Instance = null;
		}

		// Start is called before the first frame update
		private IEnumerator Start()
		{
			// The filter stays hidden until Initialize reactivates it, so nothing dims the screen
			// before SetData is called.
			transform.Find( "BackFiliter" ).gameObject.SetActive( false );

			// SetData(null) leaves m_SkillParam null, so initialization keeps waiting.
			yield return new WaitWhile( () => m_SkillParam == null );

			Initialize();
		}

		// Update is called once per frame
		private void Update()
		{
			// m_BtnCtr is created inside Initialize, so the button control must not run before it
			// finishes.
			if( !m_bInitEnd )
			{
				return;
			}

			m_BtnCtr.Update();
		}

		public void SetData( Skill.AbstractSkillParam i_SkillParam )
		{
			m_SkillParam = i_SkillParam;

			if( m_SkillParam != null )
			{
				m_SelectNum = 0;

				// Example: effects with target IDs A, B, A give ranges A, B, so there are two
				// steps, and both A effects receive the unit chosen in step one.
				foreach( EffectContext context in m_SkillParam.m_Effects )
				{
					var effect = context.m_SkillEffect;
					if( !m_Ranges.Contains( effect.m_TargetID ) )
					{
						m_Ranges.Add( effect.m_TargetID );
					}
				}
			}
		}

		private void Initialize()
		{
			m_SelectMode = SelectMode.None;

			DSkillTgtConditionData data = null;
			// Reached when SetData found no effects or the index has passed the end; the step loop
			// then ends with teardown and reservation.
			if( m_SelectNum >= m_Ranges.Count )
			{
				Close();
				_Finalize();
				return;
			}

			data = DSkillTgtCondition.GetData( m_Ranges[ m_SelectNum ] );
			// An ID with no condition data is skipped by advancing; m_bInitEnd is set after Next
			// returns so Update can run the button control.
			if( data == null )
			{
				Next();

				m_bInitEnd = true;

				return;
			}

			// The first condition that maps to a mode wins; conditions after it are ignored.
			foreach( DSkillTgtConditionData.CCond cond in data.m_Cond )
			{
				if( cond.m_sTarget == DSkillDefine.TARGET_SINGLE_FRONT_ALLY )
				{
					// 自分以外の一体
					m_SelectMode = SelectMode.SingleAllyFront;
				}
				else if( cond.m_sTarget == DSkillDefine.TARGET_SINGLE_BACK_ALLY )
				{
					// 自分以外の一体
					m_SelectMode = SelectMode.SingleAllyBack;
				}
				else if( cond.m_sTarget == DSkillDefine.TARGET_SINGLE_PARTY_ALLY )
				{
					// 自分以外の一体
					m_SelectMode = SelectMode.SingleAllyParty;
				}
				else if( cond.m_sTarget == DSkillDefine.TARGET_SINGLE_ENEMY )
				{
					// 敵一体
					m_SelectMode = SelectMode.SingleEnemyFront;
				}
				else if( cond.m_sTarget == DSkillDefine.TARGET_SINGLE_CHARA_ENEMY )
				{
					// 単体キャラ
					m_SelectMode = SelectMode.SingleAllyAndEnemy;
				}

				if( m_SelectMode != SelectMode.None )
				{
					break;
				}
			}

			// The BG canvas is looked up on every step, but the UI clone is made only while
			// m_UICanvasObj is null.
			m_BgCanvasObj = CGameObjCtr.SearchParentCanvas( gameObject, true );
			m_BgCanvasObj.GetComponent<Canvas>().sortingOrder = (int)SortingOderOffset.BG;
			if( m_UICanvasObj == null )
			{
				// 親はnullに戻しておかないと同じ階層に生成されない
				transform.SetParent( null );

				m_UICanvasObj = CGameObjCtr.Clone( m_BgCanvasObj, m_BgCanvasObj.transform.parent );
				m_UICanvasObj.name = "TargetSelectUI";
				m_UICanvasObj.GetComponent<Canvas>().sortingOrder = (int)SortingOderOffset.UI;

				// After cloning, this object goes back under the BG canvas and is stretched to
				// fill it with zero offsets and unit scale.
				transform.SetParent( m_BgCanvasObj.transform );
				transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
				gameObject.GetComponent<RectTransform>().offsetMin = new Vector2( 0.0f, 0.0f );
				gameObject.GetComponent<RectTransform>().offsetMax = new Vector2( 0.0f, 0.0f );
				transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );

				m_TargetSelectTextObj = CResource.LoadPrefab( "information/TargetSelectText.prefab", "TargetSelectText", m_UICanvasObj.transform, EAssetBundleType.UI_Battle );
				m_TargetNgTextObj = CResource.LoadPrefab( "information/TargetLockText.prefab", "TargetLockText", m_UICanvasObj.transform, EAssetBundleType.UI_Battle );
				if( m_TargetNgTextObj != null )
				{
					m_TargetNgTextObj.SetActive( false );
				}
			}

			var rect = transform.Find( "BackFiliter" ).GetComponent<RectTransform>();
			if( !rect.gameObject.activeSelf ) rect.gameObject.SetActive( true );
			rect.offsetMin = new Vector2( 0.0f, 0.0f );
			rect.offsetMax = new Vector2( 0.0f, 0.0f );
			rect.localScale = new Vector3( 1.0f, 1.0f, 1.0f );

			m_BtnCtr = new CButtonCtr();
			m_BtnCtr.Initialize( m_BgCanvasObj.GetParentCanvasRectTransform() );
			// The filter button is the cancel path, and the Android back key also calls Back.
			m_BtnCtr.AddButton( "BackFillter", rect.gameObject, _OnClick ).SetAndroidBackKey( () => Back() );

			if( m_SelectMode == SelectMode.SingleEnemyFront )
			{
				// A lone candidate is chosen at once with no overlay; m_Targets also counts NG
				// enemies, so a second alive enemy always brings up the overlay.
				SetSelectTarget();
				if( m_Targets.Count == 1 )
				{
					SetTarget( m_Targets[ 0 ].m_Unit );
				}
				else
				{
					int layer2d = LayerMask.NameToLayer( "TargetSelect2D" );
					int layer3d = LayerMask.NameToLayer( "TargetSelect3D" );
					Camera camera = null;

					// Depths are relative to the battle UI camera: the BG camera is +1, this 3D
					// camera +2 and the UI camera +3. Clearing only depth lets each one draw over
					// the last, giving BG canvas, unit spines, then UI canvas from back to front.
					m_CameraObj[ (int)CameraType.WorldSpace ] = transform.parent.parent.Find( "3D/Camera" ).gameObject;
					m_CameraObj[ (int)CameraType.WorldSpace ].SetActive( true );
					camera = m_CameraObj[ (int)CameraType.WorldSpace ].GetComponent<Camera>();
					camera.CopyFrom( CBattle.m_Instance.m_BtlMap.GetCamera() );
					// Each cullingMask is a single layer bit, so a camera draws only the objects
					// moved onto that layer.
					camera.cullingMask = 1 << LayerMask.NameToLayer( "TargetSelect3D" );
					camera.depth = CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera.depth + 2.0f;
					camera.clearFlags = CameraClearFlags.Depth;
					camera.allowHDR = false;
					m_CameraObj[ (int)CameraType.WorldSpace ].SetLayer( layer3d, true );

					m_CameraObj[ (int)CameraType.BG ] = CGameObjCtr.Clone( CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera.gameObject, transform.parent.parent );
					m_CameraObj[ (int)CameraType.BG ].SetLayer( layer2d, true );
					camera = m_CameraObj[ (int)CameraType.BG ].GetComponent<Camera>();
					camera.name = "TargetSelectCamera2D_BG";
					camera.cullingMask = 1 << LayerMask.NameToLayer( "TargetSelect2D" );
					camera.depth = CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera.depth + 1.0f;
					camera.clearFlags = CameraClearFlags.Depth;

					m_BgCanvasObj.SetLayer( layer2d, true );
					m_BgCanvasObj.GetComponent<Canvas>().worldCamera = camera;

					m_CameraObj[ (int)CameraType.UI ] = CGameObjCtr.Clone( CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera.gameObject, transform.parent.parent );
					m_CameraObj[ (int)CameraType.UI ].SetLayer( layer2d, true );
					camera = m_CameraObj[ (int)CameraType.UI ].GetComponent<Camera>();
					camera.name = "TargetSelectCamera2D_UI";
					camera.cullingMask = 1 << LayerMask.NameToLayer( "TargetSelect2D" );
					camera.depth = CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera.depth + 3.0f;
					camera.clearFlags = CameraClearFlags.Depth;

					m_UICanvasObj.SetLayer( layer2d, true );
					m_UICanvasObj.GetComponent<Canvas>().worldCamera = camera;

					CBtlUiSpine.m_Instance.gameObject.SetLayer( layer2d, true );
					CBtlUiSpine.m_Instance.gameObject.GetComponent<Canvas>().worldCamera = camera;
					CBtlUiSpine.m_Instance.gameObject.GetComponent<Canvas>().sortingLayerName = "Foreground";
					CBtlUiSpine.m_Instance.gameObject.GetComponent<Canvas>().sortingOrder = (int)SortingOderOffset.Spine;

					// Each candidate spine moves to the 3D layer and Foreground sorting so it
					// shows above the dark filter. Its selectable uses the 3D camera for hit
					// tests.
					for( int i=0; i<m_Targets.Count; i++ )
					{
						m_Targets[ i ].m_Unit.m_Spine.SetLayer( layer3d, true );
						m_Targets[ i ].m_Unit.m_Spine.GetComponent<MeshRenderer>().sortingLayerName = "Foreground";
						m_Targets[ i ].m_Unit.SetSortingOrder( (int)SortingOderOffset.Spine );

						CHierarchyPositionMemorizer hierarchy = new CHierarchyPositionMemorizer();
						hierarchy.Save( m_Targets[ i ].m_Unit.m_Spine.transform );
						m_HierarchyPositionMemorizer.Add( hierarchy );

						// With a fixed target, NG enemies get no marker and the rest get the lock
						// marker; otherwise every enemy gets the plain one.
						CreateSelectMarker( m_Targets[ i ].m_Unit, m_bFixedTarget );
						m_Targets[ i ].m_Unit.m_Selectable.SetCamera( m_CameraObj[ (int)CameraType.WorldSpace ].GetComponent<Camera>() );
					}

					// The spine UI of the front allies is disabled while enemies are being chosen.
					CBtlUiSpine.m_Instance.Disable( CUnitManager.m_Instance.GetTmpFrontUnit() );
					CBattleUI.m_Instance.HiddenTargetMarker();
				}
			}
			else if( m_SelectMode == SelectMode.SingleAllyFront )
			{
				// Empty slots and dead or tmp-dead units are dropped before counting, so a single
				// live ally is chosen at once.
				CAllyUnit[] targets = CUnitManager.m_Instance.GetTmpFrontUnit().Where( ( x ) => x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp() ).ToArray();

				if( targets.Length == 1 )
				{
					SetTarget( targets[ 0 ] );
				}
				else
				{
					int layer = LayerMask.NameToLayer( "TargetSelect2D" );
					int layer3d = LayerMask.NameToLayer( "TargetSelect3D" );
					Camera camera = null;

					m_CameraObj[ (int)CameraType.WorldSpace ] = transform.parent.parent.Find( "3D/Camera" ).gameObject;
					m_CameraObj[ (int)CameraType.WorldSpace ].SetActive( true );
					camera = m_CameraObj[ (int)CameraType.WorldSpace ].GetComponent<Camera>();
					camera.CopyFrom( CBattle.m_Instance.m_BtlMap.GetCamera() );
					camera.cullingMask = 1 << LayerMask.NameToLayer( "TargetSelect3D" );
					camera.depth = CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera.depth + 2.0f;
					camera.clearFlags = CameraClearFlags.Depth;
					camera.allowHDR = false;
					m_CameraObj[ (int)CameraType.WorldSpace ].SetLayer( layer3d, true );

					m_CameraObj[ (int)CameraType.BG ] = CGameObjCtr.Clone( CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera.gameObject, transform.parent.parent );
					camera = m_CameraObj[ (int)CameraType.BG ].GetComponent<Camera>();
					camera.name = "TargetSelectCamera";
					camera.cullingMask = 1 << LayerMask.NameToLayer( "TargetSelect2D" );
					camera.depth = CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera.depth + 1.0f;
					camera.clearFlags = CameraClearFlags.Depth;

					m_BgCanvasObj.SetLayer( layer, true );
					m_BgCanvasObj.GetComponent<Canvas>().worldCamera = camera;

					m_CameraObj[ (int)CameraType.UI ] = CGameObjCtr.Clone( CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera.gameObject, transform.parent.parent );
					camera = m_CameraObj[ (int)CameraType.UI ].GetComponent<Camera>();
					camera.name = "TargetSelectCamera";
					camera.cullingMask = 1 << LayerMask.NameToLayer( "TargetSelect2D" );
					camera.depth = CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera.depth + 3.0f;
					camera.clearFlags = CameraClearFlags.Depth;

					m_UICanvasObj.SetLayer( layer, true );
					m_UICanvasObj.GetComponent<Canvas>().worldCamera = camera;

					CBattle.m_Instance.GetBtlUiRotationPanelGroup();
					for( int i=0; i<targets.Length; i++ )
					{
						// Each panel leaves its canvas for the UI canvas; its alpha and place in
						// the hierarchy are saved first so Destroy can put them back.
						Transform trans = targets[ i ].m_RotationPanel.transform;

						SaveObject saveObject = new SaveObject( trans );
						saveObject.m_Alpha = trans.GetComponent<CanvasGroup>().alpha;
						m_SaveRotationPanel.Add( saveObject );

						trans.gameObject.SetLayer( layer, true );
						targets[ i ].m_Spine.SetLayer( layer3d, true );
						targets[ i ].m_Spine.GetComponent<MeshRenderer>().sortingLayerName = "Foreground";
						targets[ i ].SetSortingOrder( (int)SortingOderOffset.Spine );

						CHierarchyPositionMemorizer hierarchy = new CHierarchyPositionMemorizer();
						hierarchy.Save( trans );
						m_HierarchyPositionMemorizer.Add( hierarchy );

						RectTransform rcanvas = trans.gameObject.GetParentCanvasRectTransform();
						Vector2 pos;
						Vector3 base_pos = trans.position;
						// The panel's world position goes to the screen through its old canvas
						// camera, then back to a local point in the BG canvas. The UI canvas is a
						// clone of that canvas, so the same local point lands on the same screen
						// spot.
						Vector3 screen_pos = RectTransformUtility.WorldToScreenPoint( rcanvas.GetComponent<Canvas>().worldCamera, base_pos );
						RectTransformUtility.ScreenPointToLocalPointInRectangle( m_BgCanvasObj.GetComponent<RectTransform>(), screen_pos, m_BgCanvasObj.GetComponent<Canvas>().worldCamera, out pos );

						// 座標調整
						trans.SetParent( m_UICanvasObj.transform );
						trans.localPosition = pos;

						Vector3 src = CBattle.m_Instance.GetBtlUiRotationPanelGroup().transform.localScale;
						Vector3 dst = m_UICanvasObj.transform.localScale;
						// Dividing the panel group scale by the UI canvas scale keeps the
						// on-screen size; for example, group 1 and canvas 0.5 give a local scale
						// of 2.
						trans.localScale = new Vector3( src.x / dst.x, src.y / dst.y, src.z / dst.z );

						CreateSelectMarker( targets[ i ], false );
						targets[ i ].m_Selectable.SetCamera( m_CameraObj[ (int)CameraType.WorldSpace ].GetComponent<Camera>() );
					}

					CBtlUiSpine.m_Instance.Disable( CUnitManager.m_Instance.m_FrontEnemyUnits );
					CBattleUI.m_Instance.HiddenTargetMarker();
				}
			}
			else if( m_SelectMode == SelectMode.SingleAllyBack )
			{
				CAllyUnit[] targets = CUnitManager.m_Instance.GetTmpBackUnit().Where( ( x ) => x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp() ).ToArray();

				if( targets.Length == 1 )
				{
					SetTarget( targets[ 0 ] );
				}
				else
				{
					int layer = LayerMask.NameToLayer( "TargetSelect2D" );

					// Back-row panels use one cloned camera, one step above the UI camera, for
					// both canvases. The panels are parented under this object rather than the UI
					// canvas, and their spines are not moved.
					m_CameraObj[ (int)CameraType.WorldSpace ] = CGameObjCtr.Clone( CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera.gameObject, transform.parent.parent );
					var camera = m_CameraObj[ (int)CameraType.WorldSpace ].GetComponent<Camera>();
					camera.name = "TargetSelectCamera";
					camera.cullingMask = 1 << LayerMask.NameToLayer( "TargetSelect2D" );
					camera.depth = CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera.depth + 1.0f;
					camera.clearFlags = CameraClearFlags.Depth;

					m_BgCanvasObj.SetLayer( layer, true );
					m_BgCanvasObj.GetComponent<Canvas>().worldCamera = camera;
					m_UICanvasObj.SetLayer( layer, true );
					m_UICanvasObj.GetComponent<Canvas>().worldCamera = camera;

					CBattle.m_Instance.GetBtlUiRotationPanelGroup();
					for( int i = 0; i < targets.Length; i++ )
					{
						Transform trans = targets[ i ].m_RotationPanel.transform;

						SaveObject saveObject = new SaveObject( trans );
						saveObject.m_Alpha = trans.GetComponent<CanvasGroup>().alpha;
						m_SaveRotationPanel.Add( saveObject );

						trans.gameObject.SetLayer( layer, true );
						Vector3 org_scale = trans.localScale;

						CHierarchyPositionMemorizer hierarchy = new CHierarchyPositionMemorizer();
						hierarchy.Save( trans );
						m_HierarchyPositionMemorizer.Add( hierarchy );

						RectTransform rcanvas = trans.gameObject.GetParentCanvasRectTransform();
						Vector2 pos;
						Vector3 base_pos = trans.position;
						Vector3 screen_pos = RectTransformUtility.WorldToScreenPoint( rcanvas.GetComponent<Canvas>().worldCamera, base_pos );
						RectTransformUtility.ScreenPointToLocalPointInRectangle( m_BgCanvasObj.GetComponent<RectTransform>(), screen_pos, m_BgCanvasObj.GetComponent<Canvas>().worldCamera, out pos );

						// 座標調整
						trans.SetParent( transform );
						trans.localPosition = pos;

						Vector3 src = CBattle.m_Instance.GetBtlUiRotationPanelGroup().transform.localScale;
						Vector3 dst = m_UICanvasObj.transform.localScale;
						// Unlike the front branch, the panel's own scale is kept: scale 0.8, group
						// 1 and canvas 0.5 give 1.6. Alpha is forced to 1 so dim panels show, and
						// Destroy restores the saved value.
						trans.localScale = new Vector3( org_scale.x * src.x / dst.x, org_scale.y * src.y / dst.y, org_scale.z * src.z / dst.z );
						trans.GetComponent<CanvasGroup>().alpha = 1.0f;

						CreateSelectMarker( targets[ i ], false );
					}

					// Both front allies and front enemies are hidden in the spine UI during a
					// back-row choice.
					CBtlUiSpine.m_Instance.Disable( CUnitManager.m_Instance.GetTmpFrontUnit() );
					CBtlUiSpine.m_Instance.Disable( CUnitManager.m_Instance.m_FrontEnemyUnits );
					CBattleUI.m_Instance.HiddenTargetMarker();
				}
			}
			else
			{
				// Modes with no branch here, None and SingleAllyAndEnemy, go straight to the next
				// range.
				Next();
			}

			m_bInitEnd = true;
		}

		/// <summary>
		/// Runs after Close once every step is done: the skill is reserved, the battle target
		/// marker is shown again and every ally's shortcut returns.
		/// </summary>
		private void _Finalize()
		{
			ReserveSkill();

			CBattleUI.m_Instance.ShowTargetMarker();

			foreach( CAllyUnit unit in CUnitManager.m_Instance.m_AllyUnits )
			{
				if( unit != null )
				{
					unit.m_RotationPanel.ApplySkillShortcut();
				}
			}
		}

		private bool m_bInitEnd = false;

		/// <summary>
		/// A tap that a unit's selectable reports as pressed also reaches the filter button.
		/// Checking m_bPress on the mode's candidate units stops such a tap from cancelling the
		/// selection.
		/// </summary>
		private void _OnClick( CButton i_Btn )
		{
			bool bAttackResistance = false;
			if( m_SelectMode == SelectMode.SingleEnemyFront )
			{
				bAttackResistance = CUnitManager.m_Instance.m_FrontEnemyUnits.Any( ( x ) => x != null && x.m_Selectable.m_bPress );
			}
			else if( m_SelectMode == SelectMode.SingleAllyFront )
			{
				bAttackResistance = CUnitManager.m_Instance.GetTmpFrontUnit().Any( ( x ) => x != null && x.m_Selectable.m_bPress );
			}
			else if( m_SelectMode == SelectMode.SingleAllyAndEnemy )
			{
				// 誤魔化し実装
				List<AbstractUnit> targets = new List<AbstractUnit>();
				targets.AddRange( CUnitManager.m_Instance.m_FrontEnemyUnits );
				targets.AddRange( CUnitManager.m_Instance.GetTmpFrontUnit() );

				bAttackResistance = targets.Any( ( x ) => x != null && x.m_Selectable.m_bPress );
			}

			if( bAttackResistance )
			{
				return;
			}

			if( i_Btn.m_Key == "BackFillter" )
			{
				Back();
			}
		}

		/// <summary>
		/// Cancels the selection without reserving the skill.
		/// </summary>
		private void Back()
		{
			// チュートリアル中は射程選択を無効にする
			if( !CBattleTutorial.m_Instance.m_bFreeSelect )
			{
				return;
			}

			// 全キャラのショートカット有効化
			foreach( CAllyUnit unit in CUnitManager.m_Instance.m_AllyUnits )
			{
				if( unit != null )
				{
					unit.m_RotationPanel.ApplySkillShortcut();
				}
			}

			CBattleUI.m_Instance.ShowTargetMarker();
			Close();

			CSound.PlaySE( 10001 );
        }

        /// <summary>
        /// 射程選択時に生成したオブジェクトの削除
        /// </summary>
        private void Destroy()
		{
			// 元の階層に戻しておく
			foreach( CHierarchyPositionMemorizer hierarchy in m_HierarchyPositionMemorizer )
			{
				hierarchy.Restore();
			}

			// Every front enemy and every non-null front ally goes back to the BattleUnit layer,
			// Default sorting at order 0 and the map camera, whether or not it was a candidate.
			int masklayer = LayerMask.NameToLayer( "BattleUnit" );
			List<CEnemyUnit> enemys = CUnitManager.m_Instance.m_FrontEnemyUnits;
			for( int i = 0; i < enemys.Count; i++ )
			{
				enemys[ i ].m_Spine.SetLayer( masklayer, true );
				enemys[ i ].m_Spine.GetComponent<MeshRenderer>().sortingLayerName = "Default";
				enemys[ i ].SetSortingOrder( 0 );
				enemys[ i ].m_Selectable.SetCamera( CBattle.m_Instance.m_BtlMap.GetCamera() );
			}

			List<CAllyUnit> allys = CUnitManager.m_Instance.GetTmpFrontUnit();
			for( int i = 0; i < allys.Count; i++ )
			{
				if( allys[ i ] != null )
				{
					allys[ i ].m_Spine.SetLayer( masklayer, true );
					allys[ i ].m_Spine.GetComponent<MeshRenderer>().sortingLayerName = "Default";
					allys[ i ].SetSortingOrder( 0 );
					allys[ i ].m_Selectable.SetCamera( CBattle.m_Instance.m_BtlMap.GetCamera() );
				}
			}
			CBtlUiSpine.m_Instance.Enable( allys );
			CBtlUiSpine.m_Instance.Enable( enemys );

			// Only the enemy mode moved the spine UI canvas, so only that mode puts it back on the
			// UI layer and the battle UI camera.
			if( m_SelectMode == SelectMode.SingleEnemyFront )
			{
				masklayer = LayerMask.NameToLayer( "UI" );
				CBtlUiSpine.m_Instance.gameObject.SetLayer( masklayer, true );
				CBtlUiSpine.m_Instance.gameObject.GetComponent<Canvas>().worldCamera = CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera;
				CBtlUiSpine.m_Instance.gameObject.GetComponent<Canvas>().sortingLayerName = "Default";
				CBtlUiSpine.m_Instance.gameObject.GetComponent<Canvas>().sortingOrder = 0;
			}
			else if( m_SelectMode == SelectMode.SingleAllyFront || m_SelectMode == SelectMode.SingleAllyBack )
			{
				CBattle.m_Instance.GetBtlUiRotationPanelGroup();
				masklayer = LayerMask.NameToLayer( "RotationPanel" );
				// Panels regain the RotationPanel layer and their saved alpha; their parent was
				// already restored by the memorizers above.
				foreach( SaveObject saveObject in m_SaveRotationPanel )
				{
					saveObject.m_Transform.gameObject.SetLayer( masklayer, true );
					saveObject.m_Transform.GetComponent<CanvasGroup>().alpha = saveObject.m_Alpha;
				}
			}

			if( m_BgCanvasObj != null )
			{
				m_BgCanvasObj.GetComponent<Canvas>().worldCamera = null;
			}

			// Called with an argument, this resolves to UnityEngine.Object.Destroy, not this
			// class's parameterless Destroy.
			Destroy( m_UICanvasObj );
			m_UICanvasObj = null;

			// The WorldSpace slot is only deactivated, while the BG and UI slots are destroyed.
			for( int i = 0; i < (int)CameraType.Max; i++ )
			{
				if( m_CameraObj[ i ] != null )
				{
					if( i == (int)CameraType.WorldSpace )
					{
						m_CameraObj[ i ].SetActive( false );
					}
					else
					{
						Destroy( m_CameraObj[ i ] );
					}
				}
			}

			// SelectObj削除
			foreach( var it in m_SelectObjs )
			{
				if( it.Value != null )
				{
					Destroy( it.Value );
				}
			}
			m_SelectObjs.Clear();

			CUnitManager.m_Instance.Sorting();
		}

		/// <summary>
		/// Tears down the overlay and asks the battle UI to remove this window; it does not reserve
		/// the skill.
		/// </summary>
		public void Close()
		{
			Destroy();
			CBattleUI.m_Instance.RemoveTargetSelectWindow();
		}

		/// <summary>
		/// Ends the loop on the last range; with two ranges, a call at index 1 closes and
		/// finalizes. Otherwise the current step's overlay is torn down before Initialize builds
		/// the next one.
		/// </summary>
		public void Next()
		{
			if( m_Ranges.Count == 0 || m_SelectNum == m_Ranges.Count - 1 )
			{
				Close();
				_Finalize();
				return;
			}

			Destroy();

			m_SelectNum += 1;
			Initialize();
		}

		/// <summary>
		/// Reserves according to the param's runtime type, checked in this order. The first match
		/// wins, and a type not listed reserves nothing.
		/// </summary>
		private void ReserveSkill()
		{
			if( m_SkillParam == null )
			{
				return;
			}

			// ここで予約する
			CAllyUnit ally = m_SkillParam.m_Unit as CAllyUnit;
			if( m_SkillParam is CActiveSkillParam )
			{
				ally.ReserveActiveSkill( m_SkillParam as CActiveSkillParam, false );
			}
			else if( m_SkillParam is CSupportSkillParam )
			{
				CBattle.m_Instance.m_Action.EntrySupportSkill( new CSupportSkill( m_SkillParam as CSupportSkillParam ) );
			}
			else if( m_SkillParam is CSpecialSkillParam )
			{
				ally.ReserveSpecialSkill();
			}
			else if( m_SkillParam is CNormalAttackParam )
			{
				ally.ReserveNormalAttack( false, true );
			}
			else if( m_SkillParam is CHeroSkillParam )
			{
				CBattle.m_Instance.m_Action.EntryHeroSkill( new CHeroSkill( m_SkillParam as CHeroSkillParam ) );
			}
			else if( m_SkillParam is CCombinationSkillParam )
			{
				CCombinationSkillParam combinationSkill = m_SkillParam as CCombinationSkillParam;
				ally.ReserveCombinationSkill( combinationSkill, combinationSkill.GetUnitList() as List<CAllyUnit> );
			}

			// Shortcuts for the front units are reapplied before Close.
			foreach( CAllyUnit unit in CUnitManager.m_Instance.GetTmpFrontUnit() )
			{
				if( unit != null )
				{
					unit.m_RotationPanel.ApplySkillShortcut();
				}
			}

			Close();
		}

		public SelectMode GetNowSelectMode()
		{
			return m_SelectMode;
		}

		/// <summary>
		/// Writes the unit into every effect whose target ID is the current range, then advances,
		/// so a call on the last step also finishes the whole selection.
		/// </summary>
		public void SetTarget( AbstractUnit i_Target )
		{
			foreach( EffectContext context in m_SkillParam.m_Effects )
			{
				var effect = context.m_SkillEffect;
				if( effect.m_TargetID != m_Ranges[ m_SelectNum ] )
				{
					continue;
				}

				effect.SetTarget( i_Target );
			}

			Next();
		}

		/// <summary>
		/// i_bTargetLock is m_bFixedTarget for enemies and false for allies.
		/// </summary>
		private void CreateSelectMarker( AbstractUnit i_Unit, bool i_bTargetLock )
		{
			if( i_bTargetLock && m_Targets.Count( x => x.m_Unit == i_Unit && x.m_bNg == true ) > 0 )
			{
				return;
			}

			int layer = LayerMask.NameToLayer( "TargetSelect3D" );
			GameObject target = null;
			if( i_bTargetLock )
			{
				target = CResource.LoadPrefab( "information/TargetLock.prefab", "TargetMarker", CBattleUI.m_Instance.GetUnitAttachRoot().transform, EAssetBundleType.UI_Battle );
			}
			else
			{
				target = CResource.LoadPrefab( "information/Target.prefab", "TargetMarker", CBattleUI.m_Instance.GetUnitAttachRoot().transform, EAssetBundleType.UI_Battle );
				TextMeshProUGUI targetText = target.transform.Find( "obj/Text (TMP)" ).GetComponent<TextMeshProUGUI>();
				targetText.text = "SELECT";
			}

			target.SetLayer( layer, true );
			if( i_Unit is CAllyUnit )
			{
				CAllyUnit unit = i_Unit as CAllyUnit;
				Vector3 pos = unit.m_RotationPanel.transform.localPosition;
				// Ally markers sit 260 units above the panel, scaled by its y scale, so 130 at
				// scale 0.5. SetParent keeps the world position, so the marker stays on that spot
				// and then moves with the panel.
				pos.y += 260f * unit.m_RotationPanel.transform.localScale.y;
				target.transform.localPosition = pos;
				target.transform.SetParent( unit.m_RotationPanel.transform );
			}
			else
			{
				// Without a head_target bone, the root bone is raised by an amount set by unit
				// size; sizes not listed get no lift.
				if( !i_Unit.GetBonePosition( "head_target", out Vector3 worldPos ) )
				{
					i_Unit.GetBonePosition( "root", out worldPos );

					switch( i_Unit.m_Param.m_Size )
					{
						case BattleDefine.UnitSize.S:
							worldPos.y += 5f;
							break;
						case BattleDefine.UnitSize.M:
							worldPos.y += 7.5f;
							break;
						case BattleDefine.UnitSize.L:
							worldPos.y += 8f;
							break;
						case BattleDefine.UnitSize.LL:
							worldPos.y += 14.5f;
							break;
					}
				}

				Vector2 pos;
				// World point to screen with the map camera, then to a local point on the battle
				// UI canvas.
				Vector3 screenpos = RectTransformUtility.WorldToScreenPoint( CBattle.m_Instance.m_BtlMap.GetCamera(), worldPos );
				RectTransformUtility.ScreenPointToLocalPointInRectangle( CBattleUI.m_CanvasRectTransform, screenpos, CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera, out pos );
				target.transform.localPosition = pos;
			}
			m_SelectObjs.Add( i_Unit, target );
		}

		/// <summary>
		/// Moves every marker to the position the battle UI gives for its unit.
		/// </summary>
		public void UpdateMarkerPos()
		{
			foreach( var it in m_SelectObjs )
			{
				it.Value.transform.localPosition = CBattleUI.m_Instance.GetMarkerPosition( it.Key );
			}
		}

		/// <summary>
		/// Most-fixed targets take priority over fixed ones. If any enemy has the former, only
		/// those can be chosen; if none does but some have the latter, only those; otherwise every
		/// enemy can be chosen and m_bFixedTarget is false.
		/// </summary>
		private void SetSelectTarget()
		{
			m_Targets.Clear();
			List<CEnemyUnit> ememys = CUnitManager.m_Instance.m_FrontEnemyUnits;
			AbstractUnit[] enemy_all = ememys.Where( ( x ) => x != null && !x.m_Param.IsDead() && !x.m_Param.IsDeadTmp() ).ToArray();
			foreach( AbstractUnit unit in enemy_all )
			{
				m_Targets.Add( new Target()
				{
					    m_Unit = unit
				} );
			}

			AbstractUnit[] targets = null;

			// 攻撃属性を誰か持っているか
			targets = enemy_all.Where( x => x.m_StatusEffectMgr.IsExistMostFixedTarget() ).ToArray();

			// Example: with enemies E1, E2 and E3, where only E2 holds a fixed target, E1 and E3
			// get m_bNg and m_bFixedTarget becomes true.
			if( targets.Length == 0 )
			{
				// 崇拝属性複数持ちの可能性があるので属性で絞ってからやる
				targets = enemy_all.Where( x => x.m_StatusEffectMgr.IsExistFixedTarget() ).ToArray();

				if( targets.Length == 0 )
				{
					m_bFixedTarget = false;

					return;
				}

				m_bFixedTarget = true;
				foreach( var target in m_Targets )
				{
					if( !targets.Contains( target.m_Unit ) )
					{
						target.m_bNg = true;
					}
				}
			}
			else
			{
				m_bFixedTarget = true;

				// 攻撃属性持ちだけ選択可能
				foreach( var target in m_Targets )
				{
					if( !targets.Contains( target.m_Unit ) )
					{
						target.m_bNg = true;
					}
				}
			}
		}

		/// <summary>
		/// Returns true and plays the NG animation only for an NG unit in fixed-target mode; false
		/// means the choice may go ahead.
		/// </summary>
		public bool ShowSelectNgFixedTarget( AbstractUnit i_Select )
		{
			if( !m_bFixedTarget )
			{
				return false;
			}

			if( m_Targets.Count( x => x.m_Unit == i_Select && x.m_bNg == true ) > 0 )
			{
				if( m_SelectNg != null )
				{
					// Stopping first means repeated taps restart the fade rather than running two
					// fades at once.
					StopCoroutine( m_SelectNg );
				}

				m_SelectNg = _ShowSelectNgFixedTarget();
				StartCoroutine( m_SelectNg );

				return true;
			}

			return false;
		}

		/// <summary>
		/// Fades the select text out while the lock text fades in, holds for one second, then fades
		/// back.
		/// </summary>
		private IEnumerator _ShowSelectNgFixedTarget()
		{
			if( m_TargetNgTextObj == null )
			{
				yield break;
			}

			CSound.PlaySE( 10003 );

			CPos1Move alpha = new CPos1Move();
			alpha.Set( 1.0f );
			// alpha eases from 1 to 0 over 30 steps of Update. The select text takes alpha and the
			// lock text takes 1 minus it, so the two always sum to 1.
			alpha.Move( 0.0f, 30, CCounter.EType.Accele2 );

			m_TargetNgTextObj.SetActive( true );
			var target_sel_tmpro = m_TargetSelectTextObj.GetComponent<TextMeshProUGUI>();
			var target_ng_tmpro = m_TargetNgTextObj.GetComponent<TextMeshProUGUI>();

			m_TargetNgTextObj.transform.Find("Vfx_bg_band_red").GetComponent<ParticleSystem>().Play();

			yield return new WaitWhile( () =>
			{
				alpha.Update();

				Color color = target_sel_tmpro.color;
				color.a = alpha.GetPos();
				target_sel_tmpro.color = color;

				color = target_ng_tmpro.color;
				color.a = 1.0f - alpha.GetPos();
				target_ng_tmpro.color = color;
				return alpha.IsMove();
			} );

			// The realtime wait is not affected by Time.timeScale.
			yield return new WaitForSecondsRealtime( 1.0f );

			alpha.Move( 1.0f, 30, CCounter.EType.Decele2 );
			yield return new WaitWhile( () =>
			{
				alpha.Update();

				Color color = target_sel_tmpro.color;
				color.a = alpha.GetPos();
				target_sel_tmpro.color = color;

				color = target_ng_tmpro.color;
				color.a = 1.0f - alpha.GetPos();
				target_ng_tmpro.color = color;

				return alpha.IsMove();
			} );

			// Cleared so a later rejection does not try to stop a coroutine that has already
			// finished.
			m_SelectNg = null;
		}
	}
}
