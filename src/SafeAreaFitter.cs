/*
 * Detects screen orientation and runs a portrait or landscape adaptation routine, re-running it
 * whenever the orientation changes or an inspector value is edited.
 */
using UnityEngine;

[ExecuteAlways]
public class SafeAreaFitter : MonoBehaviour
{
    //是否拖拽
    public bool drag = false;

    //距离中心尺寸的偏移量
    public float offset;

    //获取当前屏幕朝向
    private ScreenOrientation currentScreenOrientation;


    private void LateUpdate()
    {
        // Start caches the orientation, so calling it again here also resets the comparison and
        // the routine runs once per change.
        if (Screen.orientation != currentScreenOrientation)
        {
            //如果屏幕方向发生变化
            Start();
        }
    }



    // Start is called before the first frame update
    void Start()
    {
        //获取当前屏幕方向
        currentScreenOrientation = Screen.orientation;
        //调用自动适配函数
        if (currentScreenOrientation == ScreenOrientation.Portrait || currentScreenOrientation == ScreenOrientation.PortraitUpsideDown)
        {
            AdapstPortrait();
        }
        else
        {
            AdapstLandScape();
        }
        // Logs the current resolution each time adaptation runs.
        Debug.LogWarning(Screen.width.ToString() + "X" + Screen.height.ToString());
    }

    /// <summary>
    /// 横屏适配
    /// </summary>
    private void AdapstLandScape()
    {
    }

    /// <summary>
    /// 竖屏适配
    /// </summary>
    private void AdapstPortrait()
    {
    }


    private void OnValidate()
    {
        //确保设置偏移量之后立即进行适配
        Start();
    }
}
