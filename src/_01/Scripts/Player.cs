using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;

namespace _01.Scripts
{
    /// <summary>
    /// 플레이어 클래스
    /// 플레이어의 기본 기능을 담당 (체력, 피해, 죽음 등)
    /// </summary>
    public class Player : MonoBehaviour
    {
        [Header("Player Health")]
        [SerializeField] private int maxHealth = 5;
        private int currentHealth;

        [Header("UI")]
        [SerializeField] private PlayerHealthBar playerHealthBar;

        [Header("Death Effect")]
        [SerializeField] private Image blackScreenImage;
        [SerializeField] private AudioSource bgmAudioSource;
        [SerializeField] private float fadeDuration = 2f;
        [SerializeField] private float slowTimeScale = 0.2f;
        [SerializeField] private float waitAfterBlack = 0.5f;

        private bossManager bossManager;
        private bool isDead;

        private void Start()
        {
            bossManager = FindAnyObjectByType<bossManager>();

            currentHealth = maxHealth;

            // UI 초기화
            if (playerHealthBar != null)
            {
                playerHealthBar.SetHealth(currentHealth, maxHealth);
            }
        }

        /// <summary>
        /// 플레이어가 피해를 받는 메서드 (레거시 메서드)
        /// 새로운 코드는 TakeDamage()를 사용하세요
        /// </summary>
        public void TakePlayerDamage(int damage)
        {
            currentHealth -= damage;
            // The clamp keeps health in 0..maxHealth, so a negative damage heals and never pushes
            // health above the max.
            currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);

            if (playerHealthBar != null)
            {
                playerHealthBar.SetHealth(currentHealth, maxHealth);
            }

            // Die ignores hits after the first death, so only one death coroutine runs.
            if (currentHealth <= 0)
            {
                Die();
            }
        }

        /// <summary>
        /// 플레이어가 피해를 받는 메서드
        /// </summary>
        /// <param name="damage">받을 피해량</param>
        public void TakeDamage(int damage)
        {
            currentHealth -= damage;
            currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);

            if (playerHealthBar != null)
            {
                playerHealthBar.SetHealth(currentHealth, maxHealth);
            }

            if (currentHealth <= 0)
            {
                Die();
            }
        }

        /// <summary>
        /// 플레이어 체력 회복
        /// </summary>
        public void Heal(int amount)
        {
            currentHealth += amount;
            currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);

            if (playerHealthBar != null)
            {
                playerHealthBar.SetHealth(currentHealth, maxHealth);
            }
        }

        /// <summary>
        /// 플레이어 사망 처리
        /// </summary>
        private void Die()
        {
            if (isDead) return;
            isDead = true;
            // Runs as a coroutine so the fade and the wait happen over several frames before the
            // scene reloads.
            StartCoroutine(DieEffectCoroutine());
        }

        /// <summary>
        /// 사망 시 슬로우 → 검은 화면 페이드인 → 잠깐 유지 → 재시작
        /// </summary>
        private System.Collections.IEnumerator DieEffectCoroutine()
        {
            Debug.Log("플레이어 사망! 스테이지 재시작");

            // The starting volume is captured once so the fade lerps from it to zero. With no
            // audio source, 1 is a placeholder that is never applied.
            float startVolume = bgmAudioSource != null ? bgmAudioSource.volume : 1f;

            // 1) 페이드인(검은 화면) 먼저
            if (blackScreenImage != null)
            {
                // Alpha is set to 0 before the fade begins, so the screen never flashes black from
                // a value left over from earlier.
                blackScreenImage.gameObject.SetActive(true);

                Color c = blackScreenImage.color;
                c.a = 0f;
                blackScreenImage.color = c;

                float timer = 0f;

                // 느리게 갔다가 멈춘 상태에서 페이드인 진행
                Time.timeScale = slowTimeScale;

                while (timer < fadeDuration)
                {
                    // With timeScale at slowTimeScale (0.2), scaled delta time would make a 2 s
                    // fade take about 10 s. Unscaled time keeps it at fadeDuration of real time.
                    timer += Time.unscaledDeltaTime; // Time.timeScale 영향 안 받게
                    float t = Mathf.Clamp01(timer / fadeDuration);

                    c.a = t;
                    blackScreenImage.color = c;

                    // BGM도 같이 내려가게(선택)
                    if (bgmAudioSource != null)
                    {
                        bgmAudioSource.volume = Mathf.Lerp(startVolume, 0f, t);
                    }

                    yield return null;
                }

                // 2) 검은 화면 유지
                c.a = 1f;
                // After the loop alpha could stop just below 1, so it is forced fully opaque here.
                blackScreenImage.color = c;

                // 사망 순간엔 BGM 무음 유지 (선택)
                if (bgmAudioSource != null)
                {
                    bgmAudioSource.volume = 0f;
                }

                // A realtime wait, because a scaled wait would last 1/slowTimeScale times longer
                // while time is slowed.
                yield return new WaitForSecondsRealtime(waitAfterBlack);
            }
            else
            {
                // 화면 연출 없으면 그냥 짧은 대기 후 진행
                Time.timeScale = slowTimeScale;

                // Without a black screen image, the slow motion and BGM fade still run for the
                // same length of time, so both branches take the same time.
                float timer = 0f;
                while (timer < fadeDuration)
                {
                    timer += Time.unscaledDeltaTime;
                    float t = Mathf.Clamp01(timer / fadeDuration);

                    if (bgmAudioSource != null)
                    {
                        bgmAudioSource.volume = Mathf.Lerp(startVolume, 0f, t);
                    }

                    yield return null;
                }

                if (bgmAudioSource != null)
                {
                    bgmAudioSource.volume = 0f;
                }

                yield return new WaitForSecondsRealtime(waitAfterBlack);
            }

            // 3) 원래 시간 복원 후 스테이지 재시작
            Time.timeScale = 1f;
            // timeScale is reset first because Time.timeScale is global and survives the scene
            // reload. Left at 0.2, the restarted stage would run slowly.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        /// <summary>
        /// 체력 초기화 (필요시 사용)
        /// </summary>
        public void ResetHealth()
        {
            currentHealth = maxHealth;

            if (playerHealthBar != null)
            {
                playerHealthBar.SetHealth(currentHealth, maxHealth);
            }
        }

        /// <summary>
        /// 보스 처치 시 호출되는 메서드
        /// </summary>
        public void OnBossDefeated()
        {
            Debug.Log("플레이어 승리! 보스 처치 완료");
        }
    }
}
