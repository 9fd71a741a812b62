/*
 * Moves a shot in a straight line by its transform, damaging the player and disappearing on the
 * first Player contact, disappearing on a Wall, and otherwise removing itself after five seconds.
 */
using UnityEngine;

namespace _01.Scripts
{
    public class RinrinProjectile : MonoBehaviour
    {
        private Vector3 direction;
        private float speed = 8f;
        private float damage = 10f;
        private float lifeTime = 5f;
        private bool isInitialized = false;
        
        /// <summary>
        /// Until this is called the shot stays still; the direction is normalized, so only its
        /// heading matters.
        /// </summary>
        public void Initialize(Vector3 moveDirection, float moveSpeed, float projectileDamage)
        {
            direction = moveDirection.normalized;
            speed = moveSpeed;
            damage = projectileDamage;
            isInitialized = true;
        }
        
        /// <summary>
        /// The lifetime counts from Start, not from Initialize.
        /// </summary>
        void Start()
        {
            // 일정 시간 후 자동 파괴
            Destroy(gameObject, lifeTime);
        }
        
        void Update()
        {
            if (isInitialized)
            {
                transform.position += direction * (speed * Time.deltaTime);
            }
        }
        
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Player"))
            {
                Player player = other.GetComponent<Player>();
                if (player != null)
                {
                    // Damage is truncated to an int, so 10.9 deals 10.
                    player.TakeDamage((int)damage);
                }
                
                // 충돌 시 파괴
                Destroy(gameObject);
            }
            else if (other.CompareTag("Wall"))
            {
                // 벽 충돌 시 파괴
                Destroy(gameObject);
            }
        }
    }
}
