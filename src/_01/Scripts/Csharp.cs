/*
 * A player bullet that flies straight without gravity once Initialize is called. On its first
 * trigger contact it damages whichever boss component the collider carries, checked in a fixed
 * order, or stops on a wall or ground, and any other collider lets it pass through.
 */
using UnityEngine;

namespace _01.Scripts
{
    /// <summary>
    /// 플레이어 총알: 방향으로 날아가 보스에게 한 번 피해를 주고 사라진다
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class Csharp : MonoBehaviour
    {
        private float damage;
        private bool hasHit;

        public void Initialize(Vector3 direction, float speed, float bulletDamage)
        {
            damage = bulletDamage;
            Rigidbody2D rb = GetComponent<Rigidbody2D>();
            rb.gravityScale = 0f;
            // Normalizing makes speed the real units per second, whatever the direction's length.
            rb.linearVelocity = direction.normalized * speed;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Destroy only takes effect at the end of the frame, so this flag keeps a second
            // overlapping collider from being hit too.
            if (hasHit) return;

            // Purin takes player hits through ReceivePlayerAttack, which scales them in its purple phase.
            if (other.TryGetComponent(out Purin purin)) purin.ReceivePlayerAttack(damage);
            else if (other.TryGetComponent(out DummyBoss dummy)) dummy.TakeDamage(damage);
            else if (other.TryGetComponent(out Mang2 mang2)) mang2.TakeDamage(damage);
            else if (other.TryGetComponent(out Rinrinrinrin rinrin)) rinrin.TakeDamage(damage);
            else if (other.TryGetComponent(out Gondr gondr)) gondr.TakeDamage(damage);
            else if (!other.CompareTag("Wall") && !other.CompareTag("Ground")) return;

            hasHit = true;
            Destroy(gameObject);
        }
    }
}
