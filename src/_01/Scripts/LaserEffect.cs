/*
 * Blinks a LineRenderer's alpha while keeping its starting color, then destroys the object once
 * duration seconds have passed.
 */
using UnityEngine;

namespace _01.Scripts
{
    public class LaserEffect : MonoBehaviour
    {
        public float duration = 0.5f;
        public float blinkSpeed = 20f;
        
        private float timer = 0f;
        private LineRenderer lr;
        private Color baseColor;

        void Awake()
        {
            lr = GetComponent<LineRenderer>();
            if (lr != null)
            {
                baseColor = lr.startColor;
            }
        }

        void OnEnable()
        {
            timer = 0f;
        }

        void Update()
        {
            timer += Time.deltaTime;

            // 테두리 깜빡임 연출
            if (lr != null)
            {
                // Alpha runs between 0.3 and 1.0. With blinkSpeed 20, |sin| repeats every π/20,
                // about 0.16 seconds, and all instances blink in phase because the value comes
                // from Time.time.
                float alpha = Mathf.Abs(Mathf.Sin(Time.time * blinkSpeed)) * 0.7f + 0.3f;
                Color c = baseColor;
                c.a = alpha;
                lr.startColor = c;
                lr.endColor = c;
            }

            // 시간이 지나면 파괴
            if (timer > duration)
            {
                Destroy(gameObject);
            }
        }
    }
}
