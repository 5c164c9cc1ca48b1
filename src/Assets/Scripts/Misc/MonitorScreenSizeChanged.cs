/*
 * Polls the screen size each frame and raises the event once per change. The sizes captured in
 * Start keep the first frame from firing.
 */
using UnityEngine;
using UnityEngine.Events;

public class MonitorScreenSizeChanged : MonoBehaviour
{
    public Event screenSizeChangedEvt;

    float prevWidth;
    float prevHeight;
    
    void Start()
    {
        prevWidth = Screen.width;
        prevHeight = Screen.height;
    }

    void Update()
    {
        int height = Screen.height;
        int width = Screen.width;

        if (height != prevHeight || width != prevWidth)
        {
            screenSizeChangedEvt.Raise();
            prevHeight = height;
            prevWidth = width;
        }
    }
}
