/*
 * Fires bullets toward the mouse cursor while the left button is held, at most once per fireRate
 * seconds. Each frame Update calls HandleInput, which checks the button and the nextFireTime
 * cooldown before calling Fire. Fire maps the cursor to a world point on the player's z plane,
 * aims from firePoint and spawns the prefab. It passes direction, speed and damage to the bullet's
 * Csharp component, or else sets a Rigidbody2D velocity. It then rotates the bullet, plays the
 * sound and destroys the bullet after five seconds. Start must run before any shot, because Fire
 * uses the camera it resolves.
 */
using UnityEngine;

namespace _01.Scripts
{
    public class PlayerFire : MonoBehaviour
    {
        [Header("Bullet Settings")]
        [SerializeField] private GameObject bulletPrefab;
        [SerializeField] private Transform firePoint;
        [SerializeField] private float bulletSpeed = 10f;
        /// <summary>
        /// Seconds between shots; at 0.1, holding the button fires up to about ten bullets a
        /// second, fewer if frames are slower.
        /// </summary>
        [SerializeField] private float fireRate = 0.1f;
        [SerializeField] private float bulletDamage = 6f;

        [Header("Boss Battle Only")]
        [Header("Audio")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip fireSound;

        /// <summary>
        /// Starts at 0, so the first click fires at once.
        /// </summary>
        private float nextFireTime;
        private Camera playerCamera;
        [SerializeField] private bossManager bossManager; // Add reference to BossManager

        private void Start()
        {
            // Get the main camera
            playerCamera = Camera.main;
            // Camera.main returns only a camera tagged MainCamera, so any camera in the scene is
            // used as a fallback.
            if (playerCamera == null)
            {
                playerCamera = FindAnyObjectByType<Camera>();
            }

            // Get components
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }

            // Auto-find bossManager
            bossManager = FindAnyObjectByType<bossManager>();

            Debug.Log($"PlayerFire initialized - BossManager found: {bossManager != null}");
        }

        private void Update()
        {
            HandleInput();
        }

        private void HandleInput()
        {
            // Fire on mouse button 0 (left click)
            if (Input.GetMouseButton(0) && Time.time >= nextFireTime)
            {
                Fire();
                // The cooldown counts from this frame, so a shot at 2.03 with a 0.1 rate blocks
                // firing until 2.13.
                nextFireTime = Time.time + fireRate;
            }
        }

        private void Fire()
        {
            if (bulletPrefab == null)
            {
                Debug.LogWarning("Bullet prefab is not assigned!");
                return;
            }

            Debug.Log("Firing bullet!");

            // Get mouse position in world space
            Vector3 mousePos = Input.mousePosition;
            // For an orthographic camera the depth only sets z, which the next line replaces; for
            // a perspective camera x and y also depend on it.
            Vector3 worldMousePos = playerCamera.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, playerCamera.nearClipPlane));
            worldMousePos.z = transform.position.z; // Keep on same Z plane

            // Calculate direction from player to mouse
            Vector3 direction = (worldMousePos - firePoint.position).normalized;

            // Instantiate bullet
            GameObject bullet = Instantiate(bulletPrefab, firePoint.position, Quaternion.identity);

            // Set bullet direction and speed - this is critical!
            Csharp bulletScript = bullet.GetComponent<Csharp>();
            // Without Csharp, damage is not passed on, and with neither component the bullet does
            // not move before it is destroyed.
            if (bulletScript != null)
            {
                bulletScript.Initialize(direction, bulletSpeed, bulletDamage);
            }
            else
            {
                // Fallback if bullet doesn't have the Csharp component
                Rigidbody2D bulletRb = bullet.GetComponent<Rigidbody2D>();
                if (bulletRb != null)
                {
                    bulletRb.linearVelocity = direction * bulletSpeed;
                }
            }

            // Rotate bullet to face direction
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            // Atan2 gives the heading in degrees about the z axis: direction (0,1) gives 90,
            // turning the bullet's local x axis toward travel; a zero direction (cursor exactly on
            // firePoint) gives 0.
            bullet.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

            // Play sound
            if (audioSource != null && fireSound != null)
            {
                // PlayOneShot lets rapid shots overlap instead of cutting each other off.
                audioSource.PlayOneShot(fireSound);
            }

            // Destroy bullet after 5 seconds
            Destroy(bullet, 5f);
        }

        /// <summary>
        /// Start reassigns this field, so a value set here before Start runs is replaced.
        /// </summary>
        public void SetBossManager(bossManager manager)
        {
            bossManager = manager;
            Debug.Log($"BossManager manually set: {bossManager != null}");
        }
    }
}
