/*
 * Moves a projectile in a straight line once Initialize is called. It damages players it passes
 * through, up to a limit, and bounces off walls a fixed number of times. It explodes for area
 * damage when either limit runs out or when its timer expires, and Explode destroys the object, so
 * nothing runs after that.
 */
using UnityEngine;

namespace _01.Scripts
{
    public class GondrProjectile : MonoBehaviour
    {
        private Vector3 direction;
        private float speed = 10f;
        private float damage = 15f;
        private bool isInitialized;

        // 튕김 횟수, 관통 횟수
        private int reflectCount = 2;
        private int pierceCount = 2;

        // 폭발 시 범위
        private float explosionRadius = 2.5f;
        private float explosionDelay = 2.5f;

        /// <summary>
        /// Until this is called the projectile neither moves nor has an explosion timer. Once
        /// called, the timer fires after explosionDelay even if no limit has been reached.
        /// </summary>
        public void Initialize(Vector3 moveDirection, float moveSpeed, float projectileDamage)
        {
            direction = moveDirection.normalized;
            speed = moveSpeed;
            damage = projectileDamage;
            isInitialized = true;
            Invoke(nameof(Explode), explosionDelay);
        }

        private void Update()
        {
            if (isInitialized)
            {
                transform.position += direction * speed * Time.deltaTime;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {

            if (other.CompareTag("Player"))
            {
                Player player = other.GetComponent<Player>();
                if (player != null)
                {
                    player.TakeDamage((int)damage);
                }
                
                // 플레이어를 통과하며 횟수 차감
                pierceCount--;
                // Damage is truncated to an int when dealt: 15, then 10 (from 10.5), then 7 (from
                // 7.35). The third player contact drops pierceCount to -1 and triggers the
                // explosion.
                damage *= 0.7f; // 관통 시 데미지 감소
                if (pierceCount < 0)
                {
                    Explode();
                }
            }
            else if (other.CompareTag("Wall"))
            {
                // The wall's transform.up is used as the reflection normal. A direction of (0.71,
                // -0.71) hitting a wall whose up is (0, 1) leaves as (0.71, 0.71), and the third
                // wall contact explodes instead of bouncing.
                if (reflectCount > 0)
                {
                    // 벽에 부딪히면 반사 후 횟수 차감
                    direction = Vector3.Reflect(direction, other.transform.up);
                    reflectCount--;
                }
                else
                {
                    Explode();
                }
            }
        }

        private void Explode()
        {
            // 주변에 데미지
            Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, explosionRadius);
            foreach (Collider2D hitCollider in hitColliders)
            {
                if (hitCollider.CompareTag("Player"))
                {
                    Player player = hitCollider.GetComponent<Player>();
                    if (player != null)
                    {
                        // Explosion damage is a flat 10, regardless of how far the hit damage has
                        // decayed.
                        player.TakeDamage(10);
                    }
                }
            }

            Destroy(gameObject);
        }

        // 에디터에서 폭발 범위 시각적으로 확인용
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, explosionRadius);
        }
    }
}
