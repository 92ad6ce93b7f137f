/*
 * Fades an Image on its own canvas by animating its alpha with m_Alpha: toward 1 on a fade out and
 * toward 0 on a fade in. Timing comes either from a float duration through MoveTime or from an int
 * count through Move in the Frame variants, and a time of 0 jumps straight to the end value.
 * Update advances m_Alpha every frame, copies it to the image while a fade runs, sets m_bEnd when
 * it stops, and disables the image at the end of a fade in. After a fade out the image stays
 * enabled until a fade in finishes. The static calls reach m_Instance without a null check, so
 * they assume an instance is registered.
 */
using UnityEngine;
using UnityEngine.UI;

using SelbeDex;

namespace Galvarex.Game
{
    //-------------------------------------
    // フェードイン/フェードアウト
    public class CFade : MonoBehaviour
    {
        [SerializeField] Canvas m_Canvas = null;
        [SerializeField] Image m_Image = null;

        //-------------------------------------
        // 種類
        enum EType
        {
            FadeOut,
            FadeIn,
        }

        //-------------------------------------
        // インスタンス
        static CFade m_Instance;

        //--------------------------------------------------------------
        // 移動
        CPos1Move m_Alpha = new CPos1Move();
        /// <summary>
        /// True when no fade is running; the animated fade calls clear it, and Update sets it again
        /// once m_Alpha stops moving.
        /// </summary>
        bool m_bEnd = true;

        /// <summary>
        /// Only the RGB of m_Color reaches the image; _SetImageColor takes the alpha from m_Alpha.
        /// </summary>
        Color m_Color;
        /// <summary>
        /// Tells Update whether to disable the image when the animation stops; only a fade in does
        /// this.
        /// </summary>
        EType m_FadeType;

        //--------------------------------------------------------------
        // インスタンスが作成された瞬間
        private void Awake()
        {
            //-----------------------
            // インスタンスの登録
            if ( m_Instance) {
                // A duplicate removes only this component, leaving the first instance registered.
                Destroy(this);
                return;
            }
            m_Instance = this;

        }

        //--------------------------------------------------------------
        // インスタンスが破棄される瞬間
        private void OnDestroy()
        {
            if ( m_Instance == this) {
                m_Instance = null;
            }
        }


        //--------------------------------------------------------------
        // Use this for initialization
        void Start()
        {
            //------------------------
            // Canvasの表示順
            CCanvasOrder.SetPriority(m_Canvas,CCanvasOrder.EPriority.Fade);

            //------------------------
            // 初期化
            m_Alpha.Init(0.0f);
            // Starts transparent with the image disabled, so nothing is covered until the first
            // fade call.
            m_bEnd = true;
            _SetImageColor();
            m_Image.enabled = false;
        }

        //--------------------------------------------------------------
        // Update is called once per frame
        void Update()
        {
            // m_Alpha is advanced even when no fade is running.
            m_Alpha.Update();

            //---------------------
            // 移動
            if (m_bEnd == false) {
                _SetImageColor();
                // _SetImageColor has just written the final value, so a fade out ends at alpha 1
                // with the image still enabled.
                if (m_Alpha.IsMove() == false) {
                    m_bEnd = true;
                    if ( m_FadeType == EType.FadeIn) {
                        m_Image.enabled = false;
                    }
                }
            }

        }

        //--------------------------------------------------------------
        // フェードアウト
        public static void FadeOut(Color i_Color, float i_Time)
        {
            m_Instance._FadeOut(i_Color,i_Time);
        }
        void _FadeOut(Color i_Color, float i_Time)
        {
            //-----------------------------
            // フレームの切り替え
            m_FadeType = EType.FadeOut;

            //------------------------
            // 1フレームで設定
            if (i_Time == 0.0f) {
                // Instant fade out: alpha is 1 at once and m_bEnd is true, so IsEnd reports done
                // in the same frame.
                m_Color = i_Color;
                m_Color.a = 1.0f;
                m_Alpha.Init(1.0f);
                m_bEnd = true;
            }else {
                m_Color = i_Color;
                m_Color.a = 0.0f;
                m_Alpha.Init(0.0f);
                // Animated path: alpha starts at 0 and m_Alpha is sent linearly toward 1 with
                // MoveTime; Update finishes the fade.
                m_Alpha.MoveTime(1.0f, i_Time, CCounter.EType.Linear);
                m_bEnd = false;
            }

            // 色設定
            _SetImageColor();

            // ボタン操作させない
            m_Image.enabled = true;
        }

        //--------------------------------------------------------------
        // フェードアウト(フレーム)
        public static void FadeOutFrame(Color i_Color, int i_Time)
        {
            m_Instance._FadeOutFrame(i_Color, i_Time);
        }
        void _FadeOutFrame(Color i_Color, int i_Time)
        {
            //-----------------------------
            // フレームの切り替え
            m_FadeType = EType.FadeOut;

            //------------------------
            // 1フレームで設定
            if (i_Time == 0.0f) {
                m_Color = i_Color;
                m_Color.a = 1.0f;
                m_Alpha.Init(1.0f);
                m_bEnd = true;
            }
            else {
                m_Color = i_Color;
                m_Color.a = 0.0f;
                m_Alpha.Init(0.0f);
                // The only difference from _FadeOut: the int count goes to Move instead of
                // MoveTime.
                m_Alpha.Move(1.0f, i_Time, CCounter.EType.Linear);
                m_bEnd = false;
            }

            // 色設定
            _SetImageColor();

            // ボタン操作させない
            m_Image.enabled = true;
        }


        //--------------------------------------------------------------
        // フェードイン
        public static void FadeIn(Color i_Color, float i_Time = 0.5f)
        {
            m_Instance._FadeIn(i_Color, i_Time);
        }
        void _FadeIn(Color i_Color, float i_Time)
        {
            //-----------------------------
            // フレームの切り替え
            m_FadeType = EType.FadeIn;

            //------------------------
            // 1フレームで設定
            if (i_Time == 0.0f) {
                m_Color = i_Color;
                m_Color.a = 0.0f;
                m_Alpha.Init(0.0f);
                m_bEnd = true;
                // An instant fade in disables the image here, because Update will find no running
                // fade to end.
                m_Image.enabled = false;
            }
            else {
                m_Color = i_Color;
                m_Color.a = 1.0f;
                m_Alpha.Init(1.0f);
                // The image stays enabled while alpha falls; Update disables it when m_Alpha
                // stops.
                m_Alpha.MoveTime(0.0f, i_Time, CCounter.EType.Linear);
                m_bEnd = false;
            }

            // 色設定
            _SetImageColor();
        }

        //--------------------------------------------------------------
        // フェードイン(フレーム)
        public static void FadeInFrame(Color i_Color, int i_Time)
        {
            m_Instance._FadeInFrame(i_Color, i_Time);
        }
        void _FadeInFrame(Color i_Color, int i_Time)
        {
            //-----------------------------
            // フレームの切り替え
            m_FadeType = EType.FadeIn;

            //------------------------
            // 1フレームで設定
            if ( i_Time == 0.0f) {
                m_Color = i_Color;
                m_Color.a = 0.0f;
                m_Alpha.Init(0.0f);
                m_bEnd = true;
                m_Image.enabled = false;
            }
            else {
                m_Color = i_Color;
                m_Color.a = 1.0f;
                m_Alpha.Init(1.0f);
                m_Alpha.Move(0.0f, i_Time, CCounter.EType.Linear);
                m_bEnd = false;
            }

            // 色設定
            _SetImageColor();
        }

        //--------------------------------------------------------------
        // イメージカラーをセット
        public void _SetImageColor()
        {
            // The alpha comes from m_Alpha.GetPos(), so the m_Color.a values set by the fade calls
            // are not used here.
            m_Image.color = new Color(m_Color.r, m_Color.g, m_Color.b, m_Alpha.GetPos());
        }

        //--------------------------------------------------------------
        // フェードスピードを変更
        public static void SetSpeed(float i_Speed)
        {
            m_Instance.m_Alpha.SetSpeed(i_Speed);
        }

        //--------------------------------------------------------------
        // フェードのアルファ値を取得
        public static float GetAlpha()
        {
            // Reads the alpha last written to the image, not m_Alpha itself.
            return m_Instance.m_Image.color.a;
        }

        //--------------------------------------------------------------
        // フェードが動作中かどうか
        public static bool IsActive()
        {
            // True during any fade and after a fade out; false at start and once a fade in has
            // finished.
            return m_Instance.m_Image.enabled;
        }

        //--------------------------------------------------------------
        // フェードが終了したかどうか
        public static bool IsEnd()
        {
            return m_Instance.m_bEnd;
        }

    }
}
