/*
 * Runs a damageable boss. Start fills health, makes a health bar and a world-space canvas if none
 * are assigned, looks up a bossManager, stores the starting position and shows an opening line for
 * a set time. TakeDamage lowers health and refreshes the bar, and once health reaches zero or
 * below it starts Die. Die shows a farewell line, fires the defeat event, tells the manager and
 * hides the boss. ResetBoss undoes all of this so the same object can fight again.
 */
using System.Collections;
using TMPro; 
using UnityEngine;
using UnityEngine.UI;

namespace _01.Scripts
{
    public class DummyBoss : MonoBehaviour
    {
        [Header("Boss Settings")]
        [SerializeField] private float maxHealth = 100f;
        /// <summary>
        /// Not clamped, so it can go below zero. For example, with 100 health and four hits of 30
        /// it goes 70, 40, 10, -20, and the fourth hit starts Die.
        /// </summary>
        private float currentHealth;
        
        [Header("Dialog Settings")]
        [SerializeField] public string startDialog = "나는 더미 보스입니다.";
        [SerializeField] public float startDialogDuration = 2.0f;
        [SerializeField] public string deathDialog = "더미 보스 퇴장!";
        [SerializeField] public float dialogDuration = 2.5f;
        [SerializeField] private GameObject dialogTextPrefab;
        [SerializeField] private Canvas dialogCanvas;
        
        [SerializeField] private UnityEngine.Events.UnityEvent onBossDefeated;
        /// <summary>
        /// Die sets this before its first yield, so hits during the farewell delay return early.
        /// Only ResetBoss clears it.
        /// </summary>
        private bool isDead = false;
        private bossManager bossManager;
        /// <summary>
        /// Captured once in Start. ResetBoss moves the boss back here.
        /// </summary>
        private Vector3 originalPosition;
        [SerializeField] private BossHealthBar bossHealthBar;
        private void Start()
        {
            currentHealth = maxHealth;
            
            // BossHealthBar 컴포넌트 확인 및 자동 생성
            if (bossHealthBar == null)
            {
                // BossHealthBar 컴포넌트가 없으면 자식 오브젝트로 추가
                GameObject healthBarObj = new GameObject("DummyBossHealthBar");
                healthBarObj.transform.SetParent(transform);
                // Local offset, so the bar stays 2.5 units above the boss as it moves.
                healthBarObj.transform.localPosition = Vector3.up * 2.5f;
                bossHealthBar = healthBarObj.AddComponent<BossHealthBar>();
            }
            
            bossHealthBar.SetHealth(currentHealth, maxHealth);
            // Can be null when the scene has no bossManager. Die checks for that before calling
            // it.
            bossManager = FindAnyObjectByType<bossManager>();
            originalPosition = transform.position;
            InitializeDialog();
            StartCoroutine(StartDialogRoutine());
        }
        
        private void InitializeDialog()
        {
            if (dialogCanvas == null)
            {
                GameObject canvasObj = new GameObject("BossDialogCanvas");
                dialogCanvas = canvasObj.AddComponent<Canvas>();
                dialogCanvas.renderMode = RenderMode.WorldSpace;
                canvasObj.AddComponent<CanvasScaler>();
                // The created canvas is not parented, so it stays where the boss was at Start.
                dialogCanvas.transform.position = transform.position + Vector3.up * 2f;
            }
        }
        
        private IEnumerator StartDialogRoutine()
        {
            if (dialogTextPrefab != null && dialogCanvas != null)
            {
                GameObject dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                dialogObj.transform.position = transform.position + Vector3.left * 2f;
                
                TextMeshProUGUI textComponent = dialogObj.GetComponent<TextMeshProUGUI>();
                if (textComponent != null)
                {
                    textComponent.text = startDialog;
                }
                
                // Without the prefab or canvas the routine ends at once and shows nothing.
                yield return new WaitForSeconds(startDialogDuration);
                Destroy(dialogObj);
            }
        }
        
        public void TakeDamage(float damage)
        {
            if (isDead) return;
            
            currentHealth -= damage;
            
            bossHealthBar.SetHealth(currentHealth, maxHealth);
            
            if (currentHealth <= 0 && !isDead)
            {
                // StartCoroutine runs Die up to its first yield right away, so isDead is already
                // true when TakeDamage returns.
                StartCoroutine(Die());
            }
        }
        
        private IEnumerator Die()
        {
            isDead = true;
            
            if (dialogTextPrefab != null && dialogCanvas != null)
            {
                GameObject dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                dialogObj.transform.position = transform.position + Vector3.left * 2f;
                
                TextMeshProUGUI textComponent = dialogObj.GetComponent<TextMeshProUGUI>();
                if (textComponent != null)
                {
                    textComponent.text = deathDialog;
                }
                
                // Without the prefab or canvas there is no farewell delay, and the event fires at
                // once.
                yield return new WaitForSeconds(dialogDuration);
                
                Destroy(dialogObj);
            }
            
            onBossDefeated?.Invoke();
            
            if (bossManager != null)
            {
                bossManager.OnBossDefeated();
            }
            
            // Deactivating stops this object's coroutines. Start does not run again when ResetBoss
            // reactivates it, so the opening line is not shown again.
            gameObject.SetActive(false);
        }
        
        public void ResetBoss()
        {
            // A reset during the farewell delay cancels the pending defeat event, manager call and
            // deactivation.
            StopAllCoroutines();
            
            currentHealth = maxHealth;
            bossHealthBar.SetHealth(currentHealth, maxHealth);
            isDead = false;
            transform.position = originalPosition;
            gameObject.SetActive(true);
        }
    }
}
