using UnityEngine;

namespace _01.Scripts
{
    /// <summary>
    /// 보스 체력바: 빈 스프라이트의 너비가 남은 체력 비율을 따른다
    /// </summary>
    public class BossHealthBar : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer fillRenderer;
        [SerializeField] private float width = 2f;
        [SerializeField] private float height = 0.2f;

        public void SetHealth(float current, float max)
        {
            if (fillRenderer == null)
            {
                CreateFill();
            }

            // Health can be negative, so the fraction is clamped to 0..1.
            float fraction = max > 0 ? Mathf.Clamp01(current / max) : 0f;
            fillRenderer.transform.localScale = new Vector3(width * fraction, height, 1f);
        }

        private void CreateFill()
        {
            GameObject fillObj = new GameObject("HealthFill");
            fillObj.transform.SetParent(transform, false);

            Texture2D texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            fillRenderer = fillObj.AddComponent<SpriteRenderer>();
            fillRenderer.sprite = Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
            fillRenderer.color = Color.red;
            fillRenderer.sortingOrder = 50;
        }
    }
}
