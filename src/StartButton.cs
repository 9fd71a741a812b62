/*
 * Menu handlers load scenes by fixed build index, 1 to start and 12, 22 or 32 for later chapters,
 * and show or hide a skip panel that Start hides.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartButton : MonoBehaviour
{

    [SerializeField] private GameObject SkipUI;
    
    void Start()
    {
        SkipUI.SetActive(false);
    }

    public void GameStart()
    {
        SceneManager.LoadScene(1);
    }

    public void Chapter2()
{
    SceneManager.LoadScene(12);
}

public void Chapter3()
    {
        SceneManager.LoadScene(22);
    }

    public void Chapter4()
    {
        SceneManager.LoadScene(32);
    }

    public void SkipButton()
    {
        SkipUI.SetActive(true);    
    }

    public void ExitSkip()
    {
        SkipUI.SetActive(false);
    }


}
