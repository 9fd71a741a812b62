/*
 * Shows player health on an optional slider and text label, skipping either one when it is
 * unassigned.
 */
using UnityEngine;
using TMPro;

namespace _01.Scripts
{
    public class PlayerHealthBar : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Slider healthSlider;
        [SerializeField] private TextMeshProUGUI healthText;
        
        public void SetHealth(int current, int max)
        {
            if (healthSlider != null)
            {
                healthSlider.maxValue = max;
                healthSlider.value = current;
            }
            
            if (healthText != null)
            {
                // For current 45 and max 60 the label reads 75%; F0 rounds 2 of 3 to 67%, and a
                // max of 0 or below shows 0%.
                float percentage = max > 0 ? ((float)current / max) * 100f : 0;
                healthText.text = $"{percentage:F0}%";
            }
        }
    }
}
