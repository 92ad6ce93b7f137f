/*
 * Represents one adventure background sprite that fades in when opened and fades out before it is
 * destroyed. Open creates the object and its sprite renderer, loads the background bundle and
 * sprite, and starts the alpha moving from 0 to 1 over the fade time. Update, called each frame by
 * its owner, advances the alpha and adds the current quake offset to the position. In the main
 * sequence it applies any changed alpha; when closing, it applies the alpha until the move stops
 * and then destroys the object. m_bDelete tells the owner that the instance is finished. Open must
 * run before m_Priority or Update is used.
 */
namespace Galvarex.Adv
{
    using SelbeDex;
    using UnityEngine;

    public class CAdvBg
    {
        private CPos1Move m_Alpha = new CPos1Move();
        private GameObject m_BgObj;
        private Transform m_BgTrans;
        private SpriteRenderer m_BgImg;
        private float m_PrevAlpha;
        private Vector3 m_Position;
        private int Priority;
        private ESeq m_Seq;
        private const float Zpos = -10f;

        /// <summary>
        /// Setting this puts the renderer's sorting order one above the stored value; for example,
        /// 0 gives order 1. It uses the renderer, so Open must have created it first.
        /// </summary>
        public int m_Priority
        {
            get
            {
                return this.Priority;
            }
            set
            {
                this.Priority = value;
                this.m_BgImg.sortingOrder = this.Priority + 1;
            }
        }

        public bool m_bDelete { get; private set; }

        public bool m_bClosing { get; private set; }

        public void Open(Transform i_Parent, string i_BgName, int i_FadeTime)
        {
            this.m_BgObj = CGameObjCtr.Create(i_Parent, "BackGround", UtDefine.ELayer.AdvSprite);
            this.m_BgTrans = this.m_BgObj.transform;
            this.m_BgImg = this.m_BgObj.AddComponent<SpriteRenderer>();
            this.m_BgImg.sortingLayerName = "AdvBg";
            CAdvAssetBundle.OpenBgArc(i_BgName + ".arc");
            this.m_BgImg.sprite = CResource.LoadSpriteCreate(i_BgName + ".png", UtDefine.EAssetBundleType.Bg, 0.5f, 0.5f, 1f);
            this.m_Priority = 0;
            this.SetAlpha(0f);
            // The base position is taken before any quake offset is applied, so later shakes are
            // added to this fixed point instead of accumulating.
            this.m_Position = this.m_BgTrans.localPosition;
            m_Alpha.Move(1f, i_FadeTime, CCounter.EType.Linear);
            // Starts at 0 to match the alpha just set, so Update writes the color only once the
            // move changes the value.
            this.m_PrevAlpha = 0f;
        }

        public void Close(int i_FadeTime)
        {
            // A zero fade time destroys the object at once and never enters the close sequence or
            // sets m_bClosing.
            if (i_FadeTime == 0)
            {
                this.Finish();
                return;
            }
            m_Alpha.Move(0f, i_FadeTime, CCounter.EType.Linear);
            this.m_Seq = ESeq.Close;
            this.m_bClosing = true;
        }

        private void Finish()
        {
            CGameObjCtr.Destory(this.m_BgObj, 0f);
            this.m_bDelete = true;
        }

        public void Update()
        {
            m_Alpha.Update();
            this.SetPosition();
            switch (this.m_Seq)
            {
                case ESeq.Main:
                    {
                        float pos = m_Alpha.GetPos();
                        // Comparing against the last applied value skips rewriting the color on
                        // frames where the alpha has not changed.
                        if (pos != this.m_PrevAlpha)
                        {
                            this.SetAlpha(pos);
                            this.m_PrevAlpha = pos;
                        }
                        break;
                    }
                case ESeq.Close:
                    if (!m_Alpha.IsMove())
                    {
                        this.Finish();
                    }
                    else
                    {
                        this.SetAlpha(m_Alpha.GetPos());
                    }
                    break;
            }
        }

        private void SetPosition()
        {
            Vector2 v = CAdvQuake.GetPos();
            // Only a nonzero quake offset moves the sprite, and the z position is always set to
            // -10.
            if (v != new Vector2(0f, 0f))
            {
                this.m_BgTrans.localPosition = new Vector3(this.m_Position.x + v.x, this.m_Position.y + v.y, -10f);
            }
        }

        private void SetAlpha(float i_Alpha)
        {
            if (this.m_BgImg != null)
            {
                this.m_BgImg.color = new Color(this.m_BgImg.color.r, this.m_BgImg.color.g, this.m_BgImg.color.b, i_Alpha);
            }
        }

        private enum ESeq
        {
            Main,
            Close
        }
    }
}
