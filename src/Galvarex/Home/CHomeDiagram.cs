/*
 * Runs a scene that shows the class correlation diagram prefab and closes it on the next finished
 * tap or on the Android back key. SceneSetting stores the canvas priority in a static field before
 * queuing the scene, because Start reads it there. A static instance reference lets SetTapNg pause
 * tap closing from outside.
 */
using UnityEngine;
using SelbeDex;


namespace Galvarex.Home
{
// 相関図画面処理
// オブジェクトの生成、クリックでの終了処理などを行う

public class CHomeDiagram : UnityEngine.MonoBehaviour
{
	public	static CHomeDiagram	m_Instance;
	private static Galvarex.Game.CCanvasOrder.EPriority				m_Priority;

	[UnityEngine.SerializeField] private Transform				m_Canvas;

	// 相関図画像
	private GameObject										m_DiagramObj		= null;

	private CInput											m_Input				= null;

	// Tap処理無効
	private bool											m_bTapNg			= false;

	//------------------------------------------------------------------------------
	// [Public]
	//------------------------------------------------------------------------------

	public static void SceneSetting(Galvarex.Game.CCanvasOrder.EPriority i_Priority)
	{
		m_Priority = i_Priority;

		CScene.AddTask("HomeDiagramTask");
	}
	//------------------------------------------------------------------------------

	void Awake()
	{
		// A second copy removes only this component and leaves the first instance in charge.
		if(m_Instance != null) {
			Destroy(this);
			return;
		}
		
		m_Instance = this;
	}

	void OnDestroy()
	{
		if(m_Instance == this) {
			m_Instance = null;
		}
	}

	void Start()
	{
		Galvarex.Game.CCanvasOrder.SetPriority(m_Canvas, m_Priority);

		// 相関図を生成
		m_DiagramObj = CResource.LoadPrefab("BattlePreparation/Window_Class_Diagram.prefab", "Battle_Preparation",m_Canvas, UtDefine.EAssetBundleType.UI_Battle);

		Obdanor.Feature.CButtonCtr.SetAndroidBackKey(m_DiagramObj, () => { OnEnd(); return; });

		m_Input = new CInput();
	}

	void Update()
	{
		if(m_bTapNg == false) {
			// タップが終了したか?
			if(m_Input.IsTouchEnd() == true) {
				OnEnd();
				return;
			}
		}
	}

	void OnEnd()
	{
		CScene.Del("HomeDiagramTask");
	}

	public static void SetTapNg(bool i_Sw)
	{
		// Does nothing when no instance exists.
		m_Instance?._SetTapNg(i_Sw);
	}

	private void _SetTapNg(bool i_Sw)
	{
		m_bTapNg = i_Sw;
	}
}


} // namespace Home
