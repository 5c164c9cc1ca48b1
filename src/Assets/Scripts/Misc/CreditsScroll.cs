/*
 * Scrolls a credits panel upward and returns to the main menu on a press or once the panel's
 * anchored y passes 0. The return fades the plane to black, loads the Main Menu proxy, fades the
 * plane back and streams out the Credits proxy.
 */
using UnityEngine;

public class CreditsScroll : MonoBehaviour
{
    public RectTransform target;
    public float speed;
    
    public string[] proxiesToUnloadOnStart;

    void Start()
    {
        foreach (var proxyId in proxiesToUnloadOnStart)
        {
            SaveGroupProxy.all.Find(proxy => proxy.identifier == proxyId).StreamOut();
        }
    }

    void Update()
    {
        target.transform.position += Vector3.up * (Time.deltaTime * speed);

        if (InputRaycaster.current.input.pointer.press.WasPressedThisFrame())
        {
            ToMainMenu();
        }

        if (target.anchoredPosition.y > 0f)
        {
            ToMainMenu();
        }
    }

    public void ToMainMenu()
    {
        // Disabled first so that Update cannot start a second transition while the fade runs.
        enabled = false;
        var mainMenuProxy = SaveGroupProxy.all.Find(proxy => proxy.identifier == "Main Menu");
        var proxyToBeUnloaded = SaveGroupProxy.all.Find(proxy => proxy.identifier == "Credits");
        
        FadePlane.main.SetTitle(""); 
        Color origPlaneColor = FadePlane.main.image.color;
        FadePlane.main.image.color = Color.black;
        
        // Raising the plane to full alpha also brings the SFX volume down through FadeToAlpha.
        var fadeOut = FadePlane.main.FadeIn();
        fadeOut.onFinished += () =>
        {
            mainMenuProxy.Load(false);
            var fadeInBack = FadePlane.main.FadeOut();
            fadeInBack.onFinished += () =>
            {
                // The plane's original color comes back only after the fade back has finished.
                FadePlane.main.image.color = origPlaneColor;
            };
            fadeInBack.Start();

            proxyToBeUnloaded.StreamOut();
        };
        fadeOut.Start();
    }
}
