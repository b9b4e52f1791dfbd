/*
 * Records a trail of scent points from the player's position and speed, and hands them back oldest
 * first as targets for a follower. UpdateTrail must be called repeatedly: it drops new crumbs and
 * expires the trail. TryGetScentTarget consumes each crumb once it is reached. ClearTrail resets
 * the trail so that the next update can drop a crumb at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterBreadcrumbs : MonoBehaviour
{
    [Header("Drop Settings")]
    public float dropDistanceInterval = 0.5f;
    public float lifetimeMultiplier = 0.5f;
    public float minVelocityThreshold = 2.5f;

    [Header("Tracking Settings")]
    public float reachDistance = 0.5f;

    private struct Breadcrumb
    {
        public Vector3 position;
        public float lifeTime;

        public Breadcrumb(Vector3 pos, float lifetime)
        {
            // The crumb sits half a unit above the given position, and lifeTime holds an absolute
            // expiry time rather than a duration.
            this.position = pos + (Vector3.up * 0.5f);
            this.lifeTime = Time.time + lifetime;
        }
    }

    private List<Breadcrumb> trail = new List<Breadcrumb>();
    private Vector3 lastDropPosition;
    private bool isFirstCrumb = true;

    public void UpdateTrail(Vector3 playerPos, float playerSpeed)
    {
        // For the first crumb the distance is forced to the interval, so the check below passes
        // and a crumb can drop immediately.
        float distance = isFirstCrumb ? dropDistanceInterval : Vector3.Distance(playerPos, lastDropPosition);

        if (distance >= dropDistanceInterval)
        {
            if (playerSpeed >= minVelocityThreshold)
            {
                // Volume (Speed) dictates how many seconds before the monster won't smell the bread anymore
                float calculatedLifetime = playerSpeed * lifetimeMultiplier;
                trail.Add(new Breadcrumb(playerPos, calculatedLifetime));
            }
            // The drop position moves even when speed is below the threshold, so slow travel still
            // uses up the spacing.
            lastDropPosition = playerPos;
            isFirstCrumb = false;
        }

        // Only the oldest crumb's expiry is checked, and when it passes the whole trail is
        // cleared. For example, speed 4 with multiplier 0.5 gives that crumb 2 seconds.
        if (trail.Count > 0 && Time.time >= trail[0].lifeTime)
        {
            ClearTrail();
        }
    }

    public bool TryGetScentTarget(Vector3 monsterPos, out Vector3 scentTarget)
    {
        scentTarget = Vector3.zero;

        if (trail.Count == 0) return false;

        // Read the lowest crumb for scenting
        Breadcrumb target = trail[0];
        scentTarget = target.position;

        if (Vector3.Distance(monsterPos, target.position) <= reachDistance)
        {
            // Removing the reached crumb makes the next call return the following one, while this
            // call still returns the reached position.
            trail.RemoveAt(0);
        }

        return true;
    }

    public void ClearTrail()
    {
        trail.Clear();
        isFirstCrumb = true;
    }
}
