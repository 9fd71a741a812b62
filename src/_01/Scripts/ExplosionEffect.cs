/*
 * Plays the attached particle system each time the object is enabled and destroys the whole object
 * after duration seconds.
 */
using UnityEngine;

namespace _01.Scripts
{
    public class ExplosionEffect : MonoBehaviour
    {
        private ParticleSystem ps;

        public float duration = 1.2f;

        private void Awake()
        {
            ps = GetComponent<ParticleSystem>();
        }

        private void OnEnable()
        {
            if (ps != null)
            {
                ps.Play();
            }

            Invoke(nameof(DestroySelf), duration);
        }

        private void DestroySelf()
        {
            Destroy(gameObject);
        }
    }
}
