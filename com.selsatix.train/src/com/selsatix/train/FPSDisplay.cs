/*
 * Draws a smoothed frame rate in green at the bottom right of the screen. It exists as a single
 * instance that survives scene loads, and only when HttpUtils.Mode is not 0.
 */
using UnityEngine;

namespace com.selsatix.train
{
/// <summary>
/// 屏幕中显示fps
/// </summary>
public class FPSDisplay : MonoBehaviour
{
    private string _label = "";
    private GUIStyle _guiStyle;
    private Rect _rect;
    private float _deltaTime;

    private static FPSDisplay Instance { get; set; }

    private void Awake()
    {
        if (Instance || HttpUtils.Mode == 0)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Start()
    {
        _guiStyle = new GUIStyle
        {
            alignment = TextAnchor.LowerRight,
            normal = { textColor = Color.green }
        };
    }

    /// <summary>
    /// The strip is one twentieth of the screen height, so a 1080-pixel screen gets a 54-pixel
    /// strip and font. Frame time is averaged with factor 0.1, and a steady 0.02 s gives fps:50.
    /// </summary>
    private void Update()
    {
        var width = Screen.width;
        var height = Screen.height;
        var offsetHeight = height / 20;

        _rect = new Rect(0, height - offsetHeight, width, offsetHeight);
        _guiStyle.fontSize = offsetHeight;

        _deltaTime += (Time.unscaledDeltaTime - _deltaTime) * 0.1f;
        _label = string.Format("fps:{0:0.}", 1 / _deltaTime);
    }

    private void OnGUI()
    {
        GUI.Label(_rect, _label, _guiStyle);
    }
}
}
