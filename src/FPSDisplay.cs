/*
 * Shows frames per second, rounded up, on the attached text. The value comes from a moving average
 * of unscaled frame time that moves 1% toward each new frame's time.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TMP_Text))]
public class FPSDisplay : MonoBehaviour
{
    TMP_Text fpsText;
    float deltaTime = 0.0f;

    void Awake()
    {
        fpsText = GetComponent<TMP_Text>();
    }

    void Update()
    {
        // Calculate average frame time
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.01f;
        float fps = 1.0f / deltaTime;

        // Update the text component
        fpsText.text = Mathf.CeilToInt(fps).ToString("0");
    }
}
