// Stand-in for Unity: layers from the project's TagManager.asset, scene loading, UnityEvent, and the
// UI, TextMeshPro and Cinemachine components as plain data holders.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static string[] layers;
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        public static int NameToLayer(string layerName) => Array.IndexOf(Layers, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }

        /// <summary>The 32 layer names of ProjectSettings/TagManager.asset (copied beside the build).</summary>
        private static string[] Layers
        {
            get
            {
                // The names are read from disk once and cached; if the file is absent,
                // File.ReadAllLines throws here, whereas Unity's NameToLayer needs no file.
                if (layers != null) return layers;
                var names = new List<string>();
                bool inLayers = false;
                foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset")))
                {
                    if (line.Trim() == "layers:") { inLayers = true; continue; }
                    if (!inLayers) continue;
                    if (!line.TrimStart().StartsWith("-")) break;
                    names.Add(line.Trim().Substring(1).Trim());
                }
                return layers = names.ToArray();
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings => Engine.sceneCount;

        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };

        /// <summary>Replaces the active scene at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.sceneCount)
            {
                Debug.LogError($"Scene with build index: {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings");
                return;
            }
            Engine.pendingScene = sceneBuildIndex;
        }

        internal static void RaiseSceneLoaded() => sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        internal static void ClearListeners() => sceneLoaded = null;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum Origin360 { Bottom, Right, Top, Left }

        [SerializeField] private float m_FillAmount = 1f;
        public Type type;
        public FillMethod fillMethod;
        public int fillOrigin;

        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Slider : Behaviour
    {
        [SerializeField] private float m_MinValue, m_MaxValue = 1f, m_Value;

        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; this.value = m_Value; } }
        public float value { get => m_Value; set => m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); }
    }

    public class CanvasScaler : Behaviour { }

    public class GraphicRaycaster : Behaviour { }
}

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public class TMP_FontAsset : UnityEngine.ScriptableObject
    {
        /// <summary>A font asset over the given font; no glyphs are made, as nothing is drawn.</summary>
        public static TMP_FontAsset CreateFontAsset(UnityEngine.Font font) => new TMP_FontAsset { name = font.name };
    }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
    }
}

namespace Unity.Cinemachine
{
    public class CinemachineCamera : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Transform Follow;
        public UnityEngine.Transform LookAt;
    }
}
