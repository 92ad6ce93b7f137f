/*
 * Controls the PlayableDirector on the same object for the Battle or Adv type. Play restarts it
 * from time zero at a speed read from the battle or Adv settings. Stop and StopEffect halt
 * particle effects found under the "effect" child. Pause can wait for a given timeline time in a
 * coroutine, and m_PauseIEnumerator holds at most one such pending pause, which Play, Stop, Resume
 * and a new Pause cancel. The director's played and stopped events set m_bStop for IsPlayEffect,
 * and m_OrderInLayerOffset lets SetEffectOrderInLayer apply only differences.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using Galvarex.Adv;

public class PlayableDirectorExtensions : MonoBehaviour
{
    /// <summary>
    /// Selects the speed source: Battle reads CBattle.m_BtlSpeed and Adv reads CAdvOption.m_Speed.
    /// Battle also starts with the director disabled.
    /// </summary>
    private enum Type
    {
        Battle,
        Adv,
    }

    [SerializeField]
    private Type m_Type;

    /// <summary>
    /// Total sorting offset currently applied by SetEffectOrderInLayer. It starts at 0.
    /// </summary>
    public int m_OrderInLayerOffset { get; private set; }    // 表示させるアップデートのオフセット
    IEnumerator m_PauseIEnumerator;

    public PlayableDirector m_PlayableDirector { get; private set; }    //!< ディレクターへのキャッシュ
    /// <summary>
    /// Becomes true after the director's stopped event and false after its played event.
    /// </summary>
    private bool m_bStop;

    private void OnDisable()
    {
    }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Awake()
    {
        // ディレクター取得
        m_PlayableDirector = base.transform.GetComponent<PlayableDirector>();
        if (m_PlayableDirector != null)
        {
            m_PlayableDirector.played +=
                (playableDirector) =>
                {
                    m_bStop = false;
                };
            m_PlayableDirector.stopped +=
                (playableDirector) =>
                {
                    m_bStop = true;
                };

            // A Battle director stays disabled until Play enables it. Awake then calls Stop, so
            // every instance starts stopped with its effects halted.
            if (m_Type == Type.Battle)
            {
                m_PlayableDirector.enabled = false;
            }

            // 初期化
            Stop();
        }
        
    } // void Awake()

    /// <summary>
    /// 更新開始
    /// </summary>
    void Start()
    {
        Transform tr = transform.Find("dummy");     // ひな形の場合は親が非表示になるため、それを参照して消しておく
        if (tr != null)
        {
            tr.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
    }



    /// <summary>
    /// 再生.
    /// </summary>
    public void Play()
    {
        if (m_PlayableDirector == null)
        {
            return;
        }
        
        // Cancels any pending timed pause so it cannot pause this new run.
        if (m_PauseIEnumerator != null)
        {
            StopCoroutine(m_PauseIEnumerator);
            m_PauseIEnumerator = null;
        }

        float speed = 1;
        if (m_Type == Type.Battle)
        {
            speed = Galvarex.Battle.CBattle.m_BtlSpeed;
        }
        else
        {
            speed = CAdvOption.m_Speed;
        }

        m_PlayableDirector.enabled = true;
        // Rewinds to the start and evaluates once so the first frame is applied before playback
        // begins.
        m_PlayableDirector.time = 0;
        m_PlayableDirector.Evaluate();
        m_PlayableDirector.Play();

        // The speed is applied after Play, once the graph is valid. If the graph is not valid,
        // this run keeps the default speed.
        PlayableGraph g = m_PlayableDirector.playableGraph;
        if (g.IsValid())
        {
            var count = g.GetRootPlayableCount();
            for (var i = 0; i < count; i++)
            {
                g.GetRootPlayable(i).SetSpeed(speed);
            }
        }
    }

    /// <summary>
    /// 停止.
    /// </summary>
    public void Stop()
    {
        if (m_PauseIEnumerator != null)
        {
            StopCoroutine(m_PauseIEnumerator);
            m_PauseIEnumerator = null;
        }

        transform.GetComponent<PlayableDirector>().Stop();
        StopEffect();
    }

    public void StopEffect()
    {
        // エフェクトの停止
        Transform tr = this.transform.Find("effect");
        // Each stopped particle gets this simulationSpeed, so it runs at the current Battle or Adv
        // speed when it plays again.
        float speed = 1;
        if (m_Type == Type.Battle)
        {
            speed = Galvarex.Battle.CBattle.m_BtlSpeed;
        }
        else
        {
            speed = CAdvOption.m_Speed;
        }

        if (tr != null)
        {
            for (int i = 0; i < tr.childCount; i++)
            {
                // For Battle, each effect group's particle roots are stopped and then the group
                // object is deactivated. For Adv, only the particles stop and the groups stay
                // active.
                if (m_Type == Type.Battle)
                {
                    var go = tr.GetChild(i);

                    for (int j = 0; j < go.childCount; j++)
                    {
                        var child = go.GetChild(j);
                        ParticleSystem particle = null;
                        // A particle root is either a direct child named "root" or a grandchild
                        // named "root" under another child. Children that match neither are
                        // skipped.
                        if (child.name == "root")
                        {
                            particle = child.GetComponent<ParticleSystem>();
                        }
                        else
                        {
                            var particleRootTr = child.Find("root");   // pattern.
                            if (particleRootTr == null)
                            {
                                continue;
                            }
                            particle = particleRootTr.GetComponent<ParticleSystem>();

                        }
                        if (particle == null)
                        {
                            continue;
                        }

                        particle.Stop();
                        var main = particle.main;
                        main.simulationSpeed = speed;

                    }

                    go.gameObject.SetActive(false);
                }
                else
                {
                    var go = tr.GetChild(i);
                    for (int j = 0; j < go.childCount; j++)
                    {
                        var child = go.GetChild(j);
                        var particleRootTr = (child.name == "root") ? child : child.Find("root");   // pattern.
                        if (particleRootTr == null)
                        {
                            continue;
                        }
                        var particle = particleRootTr.GetComponent<ParticleSystem>();

                        if (particle == null)
                        {
                            continue;
                        }

                        particle.Stop();
                        var main = particle.main;
                        main.simulationSpeed = speed;
                    }
                }
            }
        }
    }

    /// <summary>
    /// ポーズ.
    /// </summary>
    public void Pause(float i_Time)
    {
        // Zero pauses at once. Any other value pauses when the timeline reaches that time, so
        // Pause(2.5) called at time 1.0 lets playback run until 2.5.
        if (i_Time == 0f)
        {
            m_PlayableDirector?.Pause();
            return;
        }

        if (m_PauseIEnumerator != null)
        {
            StopCoroutine(m_PauseIEnumerator);
            m_PauseIEnumerator = null;
        }

        // Only one timed pause is kept; any earlier one was cancelled above.
        m_PauseIEnumerator = _Pause(i_Time);
        StartCoroutine(m_PauseIEnumerator);
    }

    /// <summary>
    /// ポーズ
    /// </summary>
    private IEnumerator _Pause(float i_Time)
    {
        if (m_PlayableDirector == null)
        {
            yield break;
        }
        // The wait lasts while the director's time is below i_Time. If that time is never reached,
        // the coroutine waits until it is cancelled.
        yield return new WaitWhile( () => m_PlayableDirector.time < i_Time);
        m_PlayableDirector.Pause();
    }

    /// <summary>
    /// 再開.
    /// </summary>
    public void Resume()
    {
        if (m_PlayableDirector == null)
        {
            return;
        }

        if (m_PauseIEnumerator != null)
        {
            StopCoroutine(m_PauseIEnumerator);
            m_PauseIEnumerator = null;
        }

        m_PlayableDirector.Resume();
    }



    /// <summary>
    /// 再生中か.
    /// </summary>
    public bool IsPlayEffect()
    {
        // True only while the director has not stopped since it last played and this object is
        // itself active. The activity of its parents is not checked.
        return (m_bStop == false) && gameObject.activeSelf;
    }



    /// <summary>
    /// SortingOrderを変える（全設置エフェクトが対象）.
    /// </summary>
    public void SetEffectOrderInLayer( int i_Add )
    {
        // Applies only the change from the previous offset. For example, calls with 5 and then 8
        // add 5 and then 3, so the total shift equals the latest value.
        int i_Add2 = 0;
        i_Add2 = i_Add - m_OrderInLayerOffset;
        m_OrderInLayerOffset = i_Add;

        float speed = 1;
        if (m_Type == Type.Battle)
        {
            speed = Galvarex.Battle.CBattle.m_BtlSpeed;
        }
        else
        {
            speed = CAdvOption.m_Speed;
        }

        Transform tr = this.transform.Find("effect");
        if (tr != null)
        {
            for (int i = 0; i < tr.childCount; i++)
            {
                var go = tr.GetChild(i);

                for (int j = 0; j < go.childCount; j++)
                {
                    var child = go.GetChild(j);
                    ParticleSystem particle = null;
                    // 直接パーティクルを持っているか、パーティクルを持っているのが孫かで別れる.
                    if (child.name == "root")
                    {
                        particle = child.GetComponent<ParticleSystem>();
                    }
                    else
                    {
                        var particleRootTr = child.transform.Find("root");   // pattern.
                        if (particleRootTr == null)
                        {
                            continue;
                        }
                        particle = particleRootTr.GetComponent<ParticleSystem>();
                    }

                    // The same offset difference and current speed go to every found root, in both
                    // Battle and Adv mode, unlike the split handling in StopEffect.
                    CEffect.SetParticleSystemInfo(particle, i_Add2, speed);
                }
            }
        }
    }

} // public class PlayableDirectorExtensions : MonoBehaviour
