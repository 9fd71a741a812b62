/*
 * Switches this tile's collider and sprite on and off together on a repeating timer, so the tile
 * can be touched only while it is shown.
 */
using UnityEngine;
using System.Collections;

namespace _01.Scripts.Ground
{
    public class TNSTile : MonoBehaviour
    {
        /// <summary>
        /// Both phases wait with WaitForSeconds, which counts scaled game time, so a time scale of
        /// zero pauses the cycle.
        /// </summary>
        public float visibleDuration = 1.5f;
        public float invisibleDuration = 1f;

        private Collider2D col;
        private SpriteRenderer sr;
        private Coroutine blinkCoroutine;

        void Start()
        {
            col = GetComponent<Collider2D>();
            sr = GetComponent<SpriteRenderer>();

            // A missing component only logs a warning, and the loop then skips that part.
            if (col == null)
            {
                Debug.LogWarning("No Collider2D found on " + gameObject.name);
            }

            if (sr == null)
            {
                Debug.LogWarning("No SpriteRenderer found on " + gameObject.name);
            }

            blinkCoroutine = StartCoroutine(BlinkLoop());
        }

        /// <summary>
        /// With the defaults, one cycle is 1.5 s shown and 1 s hidden, 2.5 s in all, and it starts
        /// shown.
        /// </summary>
        private IEnumerator BlinkLoop()
        {
            while (true)
            {
                // Visible phase
                if (col != null) col.enabled = true;
                if (sr != null) sr.enabled = true;
                yield return new WaitForSeconds(visibleDuration);

                // Invisible phase
                if (col != null) col.enabled = false;
                if (sr != null) sr.enabled = false;
                yield return new WaitForSeconds(invisibleDuration);
            }
        }

        void OnDestroy()
        {
            // The handle is null if Start never ran.
            if (blinkCoroutine != null)
            {
                StopCoroutine(blinkCoroutine);
            }
        }
    }
}
