/*
 * Keeps a two-point LineRenderer anchored at its owner and raycasts along it against targetLayer,
 * damaging a Player-tagged first hit. In continuous mode it hits every tickInterval; otherwise it
 * hits once per activation. After duration it destroys or disables itself.
 */
using UnityEngine;

namespace _01.Scripts
{
    public class LaserDamage : MonoBehaviour
    {
        public bool continuous = false;

        public float damage = 1f;
        public float length = 20f;
        public float duration = 2f;
        public float tickInterval = 0.2f;

        public LayerMask targetLayer;

        public bool destroyOnEnd = false;

        private float timer = 0f;
        private float tickTimer = 0f;
        private bool hasHit = false;

        private LineRenderer lr;
        private Transform owner;

        /// <summary>
        /// Update returns before doing anything, including the duration check, while the owner or
        /// the LineRenderer is missing.
        /// </summary>
        public void SetOwner(Transform t)
        {
            owner = t;
        }

        void Awake()
        {
            lr = GetComponent<LineRenderer>();
        }

        /// <summary>
        /// Resetting the timers here lets a disabled beam be re-enabled for a fresh run.
        /// </summary>
        void OnEnable()
        {
            timer = 0f;
            tickTimer = 0f;
            hasHit = false;
        }

        void Update()
        {
            timer += Time.deltaTime;

            if (lr == null || owner == null) return;

            Vector3 start = owner.position;
            // Direction is read from the current line points, so an aim set by whoever placed them
            // is kept while the start point follows the owner each frame.
            Vector3 dir = (lr.positionCount > 1)
                ? (lr.GetPosition(1) - lr.GetPosition(0)).normalized
                : owner.up;

            Vector3 end = start + dir * length;

            lr.SetPosition(0, start);
            lr.SetPosition(1, end);

            if (continuous)
            {
                tickTimer += Time.deltaTime;
                if (tickTimer >= tickInterval)
                {
                    // Only the first collider on targetLayer counts; if it is not tagged Player,
                    // nothing behind it is damaged. With the defaults, 2 seconds at 0.2 seconds
                    // per tick gives about 10 ticks of 1 damage.
                    RaycastHit2D hit = Physics2D.Raycast(start, dir, length, targetLayer);
                    if (hit.collider != null && hit.collider.CompareTag("Player"))
                    {
                        Player p = hit.collider.GetComponent<Player>();
                        if (p != null) p.TakeDamage((int)damage);
                    }
                    tickTimer = 0f;
                }
            }
            else
            {
                if (!hasHit)
                {
                    RaycastHit2D hit = Physics2D.Raycast(start, dir, length, targetLayer);
                    if (hit.collider != null && hit.collider.CompareTag("Player"))
                    {
                        Player p = hit.collider.GetComponent<Player>();
                        // The cast to int truncates, so a damage value below 1 deals 0.
                        if (p != null) p.TakeDamage((int)damage);
                        hasHit = true;
                    }
                }
            }

            if (timer >= duration)
            {
                if (destroyOnEnd) Destroy(gameObject);
                else enabled = false;
            }
        }
    }
}
