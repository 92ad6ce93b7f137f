/*
 * Keeps global shader values for UV scrolling: a speed, an accumulated UV time and the time it was
 * last taken, all initialised once on load.
 */
using UnityEngine;

public class GlobalUvScroll
{
    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        mKeyScale      = Shader.PropertyToID("_GlobalUvScrollScale");
        mKeyOffset     = Shader.PropertyToID("_GlobalUvScrollScaleOffset");
        mKeyTimeBase   = Shader.PropertyToID("_GlobalUvScrollScaleBaseTime");
        mCurrentUvTime = 0.0f;
        mBackupTime    = Time.time;
        SetSpeed(1);
    }
    
    public static void SetSpeed(float sp)
    {
        // Elapsed time at the old speed is folded in before the new speed is stored; for example,
        // speed 1 from time 0 to 10 followed by SetSpeed(2) publishes offset 10 and base time 10.
        mCurrentUvTime += (Time.time - mBackupTime) * mSpeed;
        mBackupTime   =  Time.time;
        
        Shader.SetGlobalFloat(mKeyScale     , sp);
        Shader.SetGlobalFloat(mKeyOffset    , mCurrentUvTime);
        Shader.SetGlobalFloat(mKeyTimeBase  , mBackupTime);
        
        mSpeed = sp;
    }
    
    private static int mKeyScale;
    private static int mKeyOffset;
    private static int mKeyTimeBase;
    public static float mSpeed;
    public static float mCurrentUvTime;
    public static float mBackupTime;

}
