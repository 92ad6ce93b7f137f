/*
 * Generates CPU load for testing, either on the main thread through a coroutine or on a set of
 * background threads, switched by two public toggle flags. Every frame, Update compares each
 * toggle with its matching running flag and starts or stops that kind of work when they differ.
 * Each path repeats a trigonometric expression m_threadCalcCnt times per pass. Once m_workTimeSec
 * seconds have passed since the start, each path clears its own flags so that the work ends. Sub
 * threads count their passes in m_cnts and lock objects in m_syncs, both found through an index
 * stored in each thread's name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;

namespace Galvarex.AdvTester
{
    public class AddStress : MonoBehaviour
    {
        [HideInInspector]
        public bool m_addStressOnCoroutine = false;
        [HideInInspector]
        public bool m_addStressOnSubThread = false;
        [HideInInspector]
        public int m_workTimeSec = 300;
        [HideInInspector]
        public int m_threadCalcCnt = 600000; //そのスレッドの計算式を繰り返す回数
        [HideInInspector]
        public int m_createThreadCnt = 2;
        //スレッドの管理
        private DateTime m_autoStopDate = DateTime.Now;
        private List<Thread> m_threads = new List<Thread>();
        private List<UnityEngine.Object> m_syncs = new List<UnityEngine.Object>();
        /// <summary>
        /// Holds one pass counter per started thread, at the same position as that thread's lock
        /// object in m_syncs.
        /// </summary>
        public List<int> m_cnts = new List<int>();

        /// <summary>
        /// Counts coroutine passes, one for each frame the coroutine runs.
        /// </summary>
        public int m_counter = 0;
        private bool m_addingStressOnCoroutine = false;
        private bool m_addingStressOnSubThread = false;
        /// <summary>
        /// Holds the latest frame's delta time, which calc reads as its input on every thread.
        /// </summary>
        private float m_deltaTime = 0.2f;

        // Update is called once per frame
        void Update()
        {
            m_deltaTime = Time.deltaTime;

            //計算処理をコルーチンで行う場合
            if (m_addStressOnCoroutine && !m_addingStressOnCoroutine)
            {
                SetAutoStopDate();
                calc();
                // StartCoroutine runs AddStressCPU at once up to its first yield, so
                // m_addingStressOnCoroutine is already true before the next Update and the
                // coroutine is not started a second time.
                StartCoroutine("AddStressCPU");
            }
            if (!m_addStressOnCoroutine && m_addingStressOnCoroutine)
            {
                m_addingStressOnCoroutine = false;
                StopCoroutine("AddStressCPU");
            }

            //計算処理をサブスレッドで行う場合
            if (m_addStressOnSubThread && !m_addingStressOnSubThread)
            {
                SetAutoStopDate();
                // This is set before the threads start because each thread returns as soon as it
                // reads this flag as false.
                m_addingStressOnSubThread = true;
                StartOnSubThreads(m_createThreadCnt);
            }
            if (!m_addStressOnSubThread && m_addingStressOnSubThread)
            {
                m_addingStressOnSubThread = false;
                StopAllThread();
            }
        }

        IEnumerator AddStressCPU()
        {
            // Marks the coroutine as running so that Update can tell when the toggle has been
            // cleared.
            m_addingStressOnCoroutine = true;
            while (true)
            {
                m_deltaTime = Time.deltaTime;
                //m_threadCalcCntの回数分重い処理を繰り返す
                for (int i = 0; i < m_threadCalcCnt; i++)
                {
                    calc();
                }
                // After the deadline, this clears m_addStressOnCoroutine, and the next Update then
                // stops this coroutine.
                CheckAutoStop(0, false);
                m_counter++;
                yield return null;
            }
        }

        private void calc()
        {
            double inputD = 0.000000422;
            double resultD = 0.0000000021 * m_deltaTime;
            double inputD2 = 0.003;
            double resultD2 = 0.0092 * m_deltaTime;
            int inputL = 6;
            double inputF = 0.0034;
            double resultF = 0.0000056 * m_deltaTime;
            int resultI = 2;
            int resultL = 4;

            // Computes a product of large constants with the tangent, cosine and sine of the delta
            // time as one unit of work; its cost does not depend on the values.
            resultF = 3.402823 * Math.Pow(10, 39) * Math.Tan(m_deltaTime) * Math.Cos(m_deltaTime) - 3.402823 * Math.Pow(10, 38) * Math.Sin(m_deltaTime) * m_deltaTime;
        }

        private void StartOnSubThreads(int createThreadCnt = 1)
        {
            // Clearing the lists first makes the counter, lock object and thread for index i all
            // sit at position i for this run.
            m_threads.Clear();
            m_cnts.Clear();
            m_syncs.Clear();

            for (int i = 0; i < createThreadCnt; i++)
            {
                m_cnts.Add(0);
                m_syncs.Add(new UnityEngine.Object());

                //sub thread
                var th = new Thread(new ThreadStart(ThreadWork));
                m_threads.Add(th);
            }

            int index = 0;
            foreach (var th in m_threads)
            {
                // The name carries the index so that ThreadWork can parse it back; with two
                // threads the names are "0" and "1".
                th.Name = index.ToString();
                th.Start();
                index++;
            }
        }
        //全てのスレッドを停止する
        private void StopAllThread()
        {
            // Thread.Abort is not supported on .NET: clearing the flag ends each thread's loop.
            m_addingStressOnSubThread = false;
        }
        private void SetAutoStopDate()
        {
            //自動終了時刻(workTime秒後)
            m_autoStopDate = DateTime.Now;
            m_autoStopDate = m_autoStopDate.AddSeconds(m_workTimeSec);
        }

        //スレッドに実行される処理
        private void ThreadWork()
        {
            // The parsed index selects this thread's counter and lock object.
            int index = int.Parse(Thread.CurrentThread.Name);
            while (true)
            {
                CheckAutoStop(index);

                // Sleep(0) gives the rest of this time slice to other ready threads before the
                // next pass.
                Thread.Sleep(0); //処理

                //スレッドが重い処理を実施中はlockすることで、そのスレッドでの終了処理などを実行中でなくする
                //(他のスレッドにより、AbortThread()が実行される場合も、スレッドが重い処理を実施中はlockすることで、処理が中断されないことが保証される)
                lock (m_syncs[index])
                {
                    m_cnts[index] += 1;
                }

                //m_threadCalcCntの回数分重い処理を繰り返す
                for (int i = 0; i < m_threadCalcCnt; i++)
                {
                    calc();
                }
                
                //スレッド中断判定
                if (isAddStress(index) == false)
                {
                    // The flag is already false here, so this clears it again and the thread then
                    // returns.
                    StopAllThread();
                    return;
                }
            }
        }

        bool isAddStress(int index)
        {
            lock (m_syncs[index])
            {
                return m_addingStressOnSubThread;
            }
        }

        /// <summary>
        /// Checks the auto-stop deadline. A main-thread call clears only the coroutine toggle. A
        /// sub-thread call clears both sub-thread flags, so Update does not restart the threads and
        /// each thread ends after its current pass.
        /// </summary>
        void CheckAutoStop(int index, bool isSubThread = true)
        {
            //メインスレッドの場合
            if (isSubThread == false)
            {
                if (m_addStressOnCoroutine == false)
                    return;

                //自動終了時刻に来ていなければ何もせず帰る
                if (DateTime.Now < m_autoStopDate)
                    return;

                m_addStressOnCoroutine = false;
                return;
            }

            //サブスレッドの場合
            if (!isAddStress(index))
            {
                // The threads are already stopping, so no check is needed.
                return;
            }

            //自動終了時刻に来ていなければ何もせず帰る
            if (DateTime.Now < m_autoStopDate)
                return;

            if (isSubThread)
            {
                lock (m_syncs[index])
                {
                    //それぞれのスレッドでfalseになっても、スレッドの数だけstopThreadが呼ばれる = 全てのスレッドの終了処理が呼ばれることは担保される
                    m_addingStressOnSubThread = false;
                    m_addStressOnSubThread = false;
                }
            }

            StopAllThread();
        }

        private void OnApplicationQuit()
        {
            // Background threads are not otherwise ended when play stops, so they are stopped
            // here.
            StopAllThread();           
            // Cleared together with stopping the coroutine so the running flag matches its state.
            m_addingStressOnCoroutine = false;
            StopCoroutine("AddStressCPU");
            Debug.Log("Stop Add Stress");
        }
    }
}
