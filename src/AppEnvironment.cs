/*
 * Supplies overridable device OS and store platform names, both defaulting to "none".
 */
using UnityEngine;
using SelbeDex;

public class AppEnvironment
{
    public virtual string DeviceOs => "none";

    public virtual string StorePlatform => "none";
}
