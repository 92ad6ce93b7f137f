// Stand-in for Unity's Post Processing Stack v2 (UnityEngine.Rendering.PostProcessing): not available here, so the game's scripts run on this plain version.
// Settings and their values are kept; nothing is drawn, so no renderer is ever run.
// A profile asked for a setting it lacks (a blank profile from a scene or prefab) gets a blank one of that type.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent
    {
        BeforeTransparent = 0,
        BeforeStack = 1,
        AfterStack = 2,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;
        public readonly bool allowInSceneView;

        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
            this.renderer = renderer;
            this.eventType = eventType;
            this.menuItem = menuItem;
            this.allowInSceneView = allowInSceneView;
        }
    }

    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public ParameterOverride() : this(default(T), false) { }

        public ParameterOverride(T value) : this(value, false) { }

        public ParameterOverride(T value, bool overrideState)
        {
            this.value = value;
            this.overrideState = overrideState;
        }

        public virtual void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public static implicit operator T(ParameterOverride<T> prop)
        {
            return prop.value;
        }
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class IntParameter : ParameterOverride<int> { }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }
    [Serializable] public sealed class Vector2Parameter : ParameterOverride<Vector2> { }
    [Serializable] public sealed class Vector4Parameter : ParameterOverride<Vector4> { }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { value = false };

        public virtual bool IsEnabledAndSupported(PostProcessRenderContext context)
        {
            return enabled.value;
        }
    }

    /// <summary>
    /// Only these five parameters exist here; the library's Bloom also has fields such as clamp,
    /// anamorphicRatio and the dirt texture settings, so code using those will not compile against
    /// this stub.
    /// </summary>
    [Serializable]
    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter threshold = new FloatParameter { value = 1f };
        public FloatParameter softKnee = new FloatParameter { value = 0.5f };
        public FloatParameter diffusion = new FloatParameter { value = 7f };
        public ColorParameter color = new ColorParameter { value = Color.white };
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        /// <summary>
        /// Unlike the library, whose AddSettings throws when the profile already holds that effect
        /// type, this stub adds a second instance, and HasSettings, TryGetSettings and GetSetting
        /// then only ever see the first one in the list.
        /// </summary>
        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            T s = ScriptableObject.CreateInstance<T>();
            settings.Add(s);
            return s;
        }

        public bool HasSettings<T>() where T : PostProcessEffectSettings
        {
            return settings.Exists(s => s is T);
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = (T)settings.Find(s => s is T);
            return outSetting != null;
        }

        /// <summary>
        /// The library's GetSetting returns null when the type is missing; here the missing setting
        /// is added to the list, so a later HasSettings call turns true.
        /// </summary>
        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            T s;
            return TryGetSettings(out s) ? s : AddSettings<T>();
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal;
        public float blendDistance;
        public float weight = 1f;
        public float priority;

        private PostProcessProfile m_InternalProfile;

        /// <summary>This volume's own copy of the shared profile, made on first use.</summary>
        public PostProcessProfile profile
        {
            get
            {
                if (m_InternalProfile == null)
                {
                    m_InternalProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                    {
                        foreach (PostProcessEffectSettings s in sharedProfile.settings)
                        {
                            m_InternalProfile.settings.Add(Instantiate(s));
                        }
                    }
                }
                return m_InternalProfile;
            }
            set { m_InternalProfile = value; }
        }
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public Transform volumeTrigger;
        public LayerMask volumeLayer;
        public bool stopNaNPropagation = true;
    }

    public sealed class PropertySheet
    {
        public MaterialPropertyBlock properties { get; private set; }
        public Material material { get; private set; }

        internal PropertySheet(Material material)
        {
            this.material = material;
            properties = new MaterialPropertyBlock();
        }
    }

    public sealed class PropertySheetFactory
    {
        private readonly Dictionary<Shader, PropertySheet> m_Sheets = new Dictionary<Shader, PropertySheet>();

        /// <summary>
        /// The library throws an ArgumentException for a null shader; this stub builds a sheet on a
        /// material made from null and does not cache it, so each null call gives a new sheet.
        /// </summary>
        public PropertySheet Get(Shader shader)
        {
            PropertySheet sheet;
            if (shader == null || !m_Sheets.TryGetValue(shader, out sheet))
            {
                sheet = new PropertySheet(new Material(shader));
                if (shader != null) m_Sheets[shader] = sheet;
            }
            return sheet;
        }
    }

    public sealed class PostProcessRenderContext
    {
        public Camera camera;
        public CommandBuffer command;
        public RenderTargetIdentifier source;
        public RenderTargetIdentifier destination;
        public PropertySheetFactory propertySheets = new PropertySheetFactory();
    }

    public abstract class PostProcessEffectRenderer
    {
        public virtual void Init() { }
        public virtual void Release() { }
        public abstract void Render(PostProcessRenderContext context);
    }

    public abstract class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }
    }

    public static class RuntimeUtilities
    {
        /// <summary>Draws nothing: nothing is drawn here.</summary>
        public static void BlitFullscreenTriangle(CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass, bool clear = false, Rect? viewport = null)
        {
        }
    }
}
