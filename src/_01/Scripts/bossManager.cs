using UnityEngine;

namespace _01.Scripts
{
    /// <summary>
    /// 씬의 보스 매니저: 보스 처치를 플레이어에게 전달
    /// </summary>
    public class bossManager : MonoBehaviour
    {
        public void OnBossDefeated()
        {
            Player player = FindAnyObjectByType<Player>();
            if (player != null)
            {
                player.OnBossDefeated();
            }
        }
    }
}
