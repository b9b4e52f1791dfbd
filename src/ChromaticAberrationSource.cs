/// <summary>
/// Reports its current intensity to the screen effect manager as chromatic aberration.
/// </summary>
public class ChromaticAberrationSource : ScreenEffectSource
{
    protected override void ApplyEffect(float currentIntensity)
    {
        ScreenEffectManager.Singleton.RegisterChromaticAberrationSource(this, currentIntensity);
    }
}
