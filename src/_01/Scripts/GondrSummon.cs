/*
 * Chases the player found at Start and explodes either on touching them or after lifeTime. The
 * explosion deals 20 to each Player-tagged collider within explosionRadius, then destroys the
 * object.
 */
using UnityEngine;

namespace _01.Scripts
{
    public class GondrSummon : MonoBehaviour
    {
        private float speed = 4f;
        private float lifeTime = 5f;
        private float explosionRadius = 1.5f;

        private Transform target;
        /// <summary>
        /// Set by Explode so that movement and further trigger handling stop.
        /// </summary>
        private bool isExploding = false;

        private void Start()
        {
            // The target is looked up only once. With no Player in the scene, the summon stays
            // still until its timer explodes it.
            target = FindAnyObjectByType<Player>()?.transform;
            Invoke(nameof(Explode), lifeTime);
        }

        private void Update()
        {
            if (isExploding || target == null) return;

            // Direction is recomputed every frame, so the summon homes in at a steady 4 units per
            // second even as the player moves.
            Vector3 dir = (target.position - transform.position).normalized;
            transform.position += dir * speed * Time.deltaTime;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (isExploding) return;
            
            if (other.CompareTag("Player"))
            {
                Explode();
            }
        }

        private void Explode()
        {
            isExploding = true;

            Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, explosionRadius);
            foreach (Collider2D hitCollider in hitColliders)
            {
                if (hitCollider.CompareTag("Player"))
                {
                    Player player = hitCollider.GetComponent<Player>();
                    if (player != null)
                    {
                        player.TakeDamage(20);
                    }
                }
            }

            Destroy(gameObject);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, explosionRadius);
        }
    }
}
