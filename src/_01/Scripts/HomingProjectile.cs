/*
 * A homing missile: Start finds the player, schedules self-destruction after lifeTime seconds and
 * starts a coroutine that re-aims direction at the player every 0.2 s, while Update moves it along
 * the latest direction each frame. It reacts only to colliders tagged Player and deals its damage
 * once.
 */
using System.Collections;
using UnityEngine;

namespace _01.Scripts
{
    /// <summary>
    /// 유도 미사일: 0.2초마다 플레이어 쪽으로 방향을 다시 잡고, 닿으면 한 번 피해를 준다
    /// </summary>
    public class HomingProjectile : MonoBehaviour
    {
        public float speed = 6f;
        public float damage = 10f;

        private float lifeTime = 5f;
        /// <summary>
        /// Stays zero if no player is found, so the missile then sits still until its 5 s lifetime
        /// ends.
        /// </summary>
        private Vector3 direction;
        private Transform target;
        private bool hasHit;

        private void Awake()
        {
            // The missile is a copy of the boss's projectile template: its own hit replaces the template's.
            if (TryGetComponent(out PurinProjectile projectileHit))
            {
                Destroy(projectileHit);
            }
        }

        private void Start()
        {
            target = FindAnyObjectByType<Player>()?.transform;
            Destroy(gameObject, lifeTime);
            StartCoroutine(SteerRoutine());
        }

        private IEnumerator SteerRoutine()
        {
            while (true)
            {
                if (target != null)
                {
                    direction = (target.position - transform.position).normalized;
                }
                yield return new WaitForSeconds(0.2f);
            }
        }

        private void Update()
        {
            transform.position += direction * (speed * Time.deltaTime);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (hasHit || !other.CompareTag("Player")) return;

            Player player = other.GetComponent<Player>();
            if (player != null)
            {
                // The cast truncates, so a damage of 10.7 deals 10.
                player.TakeDamage((int)damage);
            }
            hasHit = true;
            Destroy(gameObject);
        }
    }
}
