/*
 * Damages a collider with the Player tag and removes itself on contact, is also removed on hitting
 * a collider with the Ground tag, and otherwise disappears after five seconds.
 */
using UnityEngine;

public class PurinProjectile : MonoBehaviour
{
    private float damage = 7f;

    void Start()
    {
        // 5초 후 자동 삭제
        Destroy(gameObject, 5f);
    }

    public void SetDamage(float newDamage)
    {
        damage = newDamage;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            _01.Scripts.Player player = other.GetComponent<_01.Scripts.Player>();
            if (player != null)
            {
                // Damage is truncated: 7.9 becomes 7.
                player.TakeDamage((int)damage);
            }
            Destroy(gameObject);
        }
        else if (other.CompareTag("Ground"))
        {
            Destroy(gameObject);
        }
    }
}
