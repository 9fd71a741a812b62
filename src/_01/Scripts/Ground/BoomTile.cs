/*
 * Reloads the active scene by its build index whenever an object tagged Player collides with this
 * tile's non-trigger collider.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace _01.Scripts.Ground
{
    public class BoomTile : MonoBehaviour
    {
        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.gameObject.CompareTag("Player"))
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
        }
    }
}
