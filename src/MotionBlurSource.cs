/// <summary>
/// Reports its current intensity to the screen effect manager as motion blur.
/// </summary>
public class MotionBlurSource : ScreenEffectSource
{
    protected override void ApplyEffect(float currentIntensity)
    {
        ScreenEffectManager.Singleton.RegisterMotionBlurSource(this, currentIntensity);
    }
}
