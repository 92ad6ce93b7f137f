using System;
using UnityEngine;

/// <summary>
/// ダメージ表示用クラス.
/// </summary>
public class ViewDamage : MonoBehaviour
{
    /// <summary>
    /// アクション.
    /// </summary>
    private Action action;

    /// <summary>
    /// アクションセット.
    /// </summary>
    public void SetAction(Action action)
    {
        // The call must come before Play, because Play throws when no action is set.
        this.action = null;
        this.action = action;
    }

    /// <summary>
    /// 再生.
    /// </summary>
    public void Play()
    {
        this.action();
    }
}
