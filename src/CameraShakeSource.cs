/// <summary>
/// Reports its current intensity to the screen effect manager as camera shake.
/// </summary>
public class CameraShakeSource : ScreenEffectSource
{
    protected override void ApplyEffect(float currentIntensity)
    {
        ScreenEffectManager.Singleton.RegisterCameraShakeSource(this, currentIntensity);
    }
}
