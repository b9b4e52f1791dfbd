/*
 * Raises waterTransform from its starting height by riseOffset, at riseSpeed units per second,
 * then holds it there. It never lowers the water.
 */
using UnityEngine;

public class WaterRiserProxy : MonoBehaviour {
    [Header("References")]
    [SerializeField] private Transform waterTransform;

    [Header("Movement Settings")]
    [SerializeField] private float riseSpeed = 0.5f;
    [SerializeField] private float riseOffset = 10.0f;

    private float targetWaterHeight;

    private void Start() {
        if (waterTransform != null) {
            // With the defaults the water climbs 10 units over 20 s.
            targetWaterHeight = waterTransform.position.y + riseOffset;
        } else {
            Debug.LogError("Water Riser Proxy: No waterTransform assigned!", this);
        }
    }

    private void Update() {
        Vector3 currentPos = waterTransform.position;

        // Once the target height is reached, the position is no longer written.
        if (currentPos.y < targetWaterHeight) {
            currentPos.y = Mathf.MoveTowards(currentPos.y, targetWaterHeight, riseSpeed * Time.deltaTime);

            waterTransform.position = currentPos;
        }
    }
}
