/*
 * Full-screen overlay whose alpha is tweened over one second and tied to the SFX mixer volume; on
 * Start it fades out to reveal the scene. FadeIn and FadeOut return their tween without starting
 * it, so callers attach handlers first and then call Start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class FadePlane : MonoBehaviour
{
    public static FadePlane main;
    public CanvasGroup canvasGroup;
    public TMP_Text titleLabel;
    public SharedAnimCurve fadeInCurve;
    public SharedAnimCurve fadeOutCurve;
    public Image image;

    const float fadeDuration = 1;
    Tween fadeInTween = new Tween();
    Tween fadeOutTween = new Tween();

    const string sfxVolumeParam = "SFX Volume";
    const float sfxVolumeMin = -80;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void InitStatics()
    {
        // Needed because this is a static reference
        // Therefore will persist across enters and exits of playmode
        main = null;
    }
    
    void Awake()
    {
        main = this;
    }

    void Start()
    {
        FadeOut().Start();
    }

    public Tween FadeIn()
    {
        return fadeInTween.Set(FadeToAlpha, fadeDuration, fadeInCurve.curve, 0, 1);
    }

    public Tween FadeOut()
    {
        return fadeOutTween.Set(FadeToAlpha, fadeDuration, fadeOutCurve.curve, 1, 0);
    }

    public void SetTitle(string newText)
    {
        titleLabel.text = newText;
    }

    /// <summary>
    /// Maps alpha 0..1 to SFX volume 0..-80 dB, so a half-opaque plane gives -40. The volume step
    /// is skipped while no Environment exists.
    /// </summary>
    public void FadeToAlpha(float alpha)
    {
        canvasGroup.alpha = alpha;

        if (Environment.current)
        {
            Environment.current.mainMixer.SetFloat(sfxVolumeParam, alpha * sfxVolumeMin);
        }
    }
}
