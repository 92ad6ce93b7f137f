/*
 * Turns touches on a unit's Spine mesh collider into click and long-press UnityEvents. SetData
 * supplies the unit and camera; without them nothing reacts. Callers drive UpdateSelectable once
 * per frame. It counts calls against a trigger time that SetLongPressTrrigerTime converts from
 * seconds to frames. Setting m_UpdateCollider asks OnGUI to rebuild the collider once the object
 * is active and has non-zero scale.
 */
namespace Galvarex.Unit
{

    using UnityEngine;

    using SelbeDex;



    ///壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸

    using UnityEngine.Events;
    using System.Collections;
///壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸





    ///壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸
    public class CSelectableSpine : MonoBehaviour //氅壭ｺﾆ
    {

        [SerializeField] private CInput m_Input = new CInput();

        [SerializeField] private UnityEvent m_OnLongPress = new UnityEvent();

        [SerializeField] private UnityEvent m_OnClick = new UnityEvent();


        private AbstractUnit m_Unit { get; set; }

        private Camera m_Camera { get; set; }


        /// <summary>
        /// Set when a touch hits the unit's mesh; cleared only by ResetSelectable, which runs on
        /// touch end.
        /// </summary>
        public bool m_bPress { get; private set; }

        /// <summary>
        /// Suppresses the click event, but UpdateSelectable still returns true for the click.
        /// </summary>
        public bool m_ClickInvalid { get; set; }

        public bool m_LongPressInvalid { get; set; }

        /// <summary>
        /// One-shot request: OnGUI clears it and starts one UpdateCollider coroutine.
        /// </summary>
        public bool m_UpdateCollider { get; set; }


        /// <summary>
        /// Number of UpdateSelectable calls since the press began.
        /// </summary>
        private int m_LongPressTime = 0;
        private int m_LongPressTrrigerTime = 0;
        private bool m_bLongPressCounterStart = false;



        //壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸
        //壭壭壭壭壭壭壭壭
        public void SetData(AbstractUnit i_Unit, Camera i_Camera)
        {
            this.m_Unit = i_Unit;

            this.SetCamera(i_Camera);
        }
        public void SetCamera(Camera i_Camera)
        {
            this.m_Camera = i_Camera;
        }

        public void AddOnLongPress(UnityAction i_Event)
        {
            this.m_OnLongPress.AddListener(i_Event);
        }
        public void AddOnClick(UnityAction i_Event)
        {
            this.m_OnClick.AddListener(i_Event);
        }

        public void SetLongPressTrrigerTime(float i_Time)
        {
            // Converts seconds to a frame count and truncates it: 1.0 s at 30 fps gives 30, and
            // 0.5 s at 25 fps gives 12.
            this.m_LongPressTrrigerTime = (int)(i_Time * CSystem.GetFps());
        }


        //壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸壭鰈壭鱸
        //壭壭壭壭壭壭壭壭
        void Awake()
        {
            this.SetLongPressTrrigerTime(1.0f);
        }

        void LateUpdate()
        {
            if (this.m_Unit == null)
            {
                return;
            }
        }


        void OnGUI()
        {
            if (this.m_Unit == null)
            {
                return;
            }

            if(this.m_UpdateCollider)
            {
                // Cleared before the coroutine starts, so repeated OnGUI calls in one frame do not
                // start duplicates.
                this.m_UpdateCollider = false;
                this.StartCoroutine(this.UpdateCollider());
            }

        }
        IEnumerator UpdateCollider()
        {
            // Waits until the object is active both in the hierarchy and by itself, then one more
            // frame, then until no scale axis is zero. After that it resets the collider by
            // disabling and re-enabling it on the unit.
            yield return new WaitWhile(() =>
            {
                if (!this.gameObject.activeInHierarchy || !this.gameObject.activeSelf)
                {
                    return true;
                }
                return false;
            });

            yield return null;

            yield return new WaitWhile(() =>
            {
                if (this.gameObject.transform.localScale.x == 0 ||
                    this.gameObject.transform.localScale.y == 0 ||
                    this.gameObject.transform.localScale.z == 0)
                {
                    return true;
                }
                return false;
            });


            this.m_Unit.DisableCollider();
            this.m_Unit.EnableCollider();
        }







        /// <summary>
        /// 掎固瓊絮鰾灑?
        /// </summary>
        public bool UpdateSelectable()
        {
            // Returns true on a frame where a click or long press is recognised; otherwise false.
            // It also returns false at once when the component is disabled or has no unit or
            // camera.
            if (!this.enabled)
            {
                return false;
            }

            if (this.m_Unit == null)
            {
                return false;
            }
            if (this.m_Camera == null)
            {
                return false;
            }

            bool bRet = false;


            if (this.m_Input.IsTouch())
            {
                // Tests the touch ray against the Spine mesh collider.
                MeshCollider meshCollider = this.m_Unit.m_Spine.GetComponent<MeshCollider>();

                //湮圻
                Ray ray = this.m_Camera.ScreenPointToRay(this.m_Input.GetTouchPositionScreen());
                if (meshCollider.Raycast(ray, out RaycastHit hit, 100000.0f))
                {
                    this.m_bPress = true;
                }
                else
                {
                    //俶
                    Vector3 posBack = this.m_Camera.transform.position + (ray.direction * 10000.0f);
                    ray = new Ray(posBack, -ray.direction);
                    if (meshCollider.Raycast(ray, out RaycastHit hit1, 100000.0f))
                    {
                        this.m_bPress = true;
                    }
                }
            }
            //夔
            else if (this.m_Input.IsTouchEnd(true))
            {
                // A release counts as a click only when the press began on the mesh and ended
                // before the long-press frame count. With a trigger of 30, release on count 29
                // clicks, while holding to 30 gives only the long press.
                if (this.m_bPress && this.m_LongPressTime < this.m_LongPressTrrigerTime)
                {

                    if (!this.m_ClickInvalid)
                    {
                        //壭
                        this.m_OnClick.Invoke();
                    }


                    bRet = true;
                }

                this.ResetSelectable();
            }




            if (this.m_bPress)
            {
                this.m_LongPressTime++;
                // The check uses equality, so the long press fires once per hold even if the touch
                // keeps going.
                if (this.m_LongPressTime == this.m_LongPressTrrigerTime)
                {
                    if (!this.m_LongPressInvalid)
                    {
                        this.m_OnLongPress.Invoke();
                    }
                    bRet = true;
                }
            }


            return bRet;
        }
        public void ResetSelectable()
        {
            this.m_bPress = false;
            this.m_LongPressTime = 0;
        }
    }


}
