/*
 * Types the intro text one character at a time with a sound for each character. After a one-second
 * pause it shows an exit panel, and 0.55 seconds later it loads the next scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class IntroTypewriter : MonoBehaviour
{
    public TextMeshProUGUI textComponent;
    public float typeSpeed = 0.05f;
    public string fullText;
    public string nextSceneName;
    public AudioSource typeSFX;
    public GameObject exitPanel;

    void Start()
    {
        StartCoroutine(TypeIntroAndTransition());
    }

    IEnumerator TypeIntroAndTransition()
    {
        int totalLength = fullText.Length;
        int currentLength = 0;

        while (currentLength < totalLength)
        {
            typeSFX.Play();
            currentLength++;
            textComponent.text = fullText.Substring(0, currentLength);
            // With 40 characters at 0.05 seconds each, typing takes about 2 seconds; empty text
            // skips straight to the pause.
            yield return new WaitForSeconds(typeSpeed);
        }

        yield return new WaitForSeconds(1f);
        exitPanel.SetActive(true);
        yield return new WaitForSeconds(0.55f);
        SceneManager.LoadScene(nextSceneName);
    }
}
