/*
 * Runs a persistent singleton clock that counts a displayed twelve minutes down faster than real
 * time and writes the time text each frame. Every thirty displayed seconds it clears GameManager's
 * event log, applies the matched thralls' passives and plays a sound, and at zero it ends the game
 * through GameManager.
 */
using TMPro;
using UnityEngine;

public class CountdownTimer : MonoBehaviour
{
    public static CountdownTimer Instance { get; private set; }

    public string timeText;

    float totalDuration = 240f;
    float timeForNextAction = 30f;

    public AudioSource passivesAudio;

    float timeRemaining;
    float speed;
    float timeSinceLastAction = 0f;
    public bool timerStarted;

    TextMeshProUGUI timerText;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }
    void Start()
    {
        timerText = GetComponent<TextMeshProUGUI>();
        timeRemaining = 720f;
        // Speed is set only here: 720 / 240 = 3, so the displayed 12:00 runs out in 240 real
        // seconds, and SetDuration changes it only if called before Start.
        speed = timeRemaining / totalDuration;

        timerStarted = true;
    }

    void Update()
    {
        if (!timerStarted)
        {
            return;
        }

        if (timeRemaining > 0)
        {
            timeRemaining -= Time.deltaTime * speed;
            // Passive timing uses the same scaled time, so the 30-unit threshold is 10 real
            // seconds at speed 3.
            timeSinceLastAction += Time.deltaTime * speed;
            int minutes = Mathf.FloorToInt(timeRemaining / 60);
            // For example, 719.5 remaining gives 11 minutes and 59 seconds, shown as 11:59.
            int seconds = Mathf.FloorToInt(timeRemaining % 60);
            timeText = string.Format("{0:00}:{1:00}", minutes, seconds);
            timerText.text = timeText;

            if (timeSinceLastAction >= timeForNextAction)
            {
                GameManager.Instance.eventLog.text = "";

                GameManager.Instance.ApplyPassives();
                timeSinceLastAction = 0f;
                passivesAudio.Play();
            }
        }
        else
        {
            timeText = "00:00";
            timerText.text = timeText;
            // EndGame sets timerStarted to false, so this branch runs for a single frame.
            GameManager.Instance.EndGame("You got some thralls hmm?? Let's take a look shall we...");
        }
    }


    public void SetDuration(float duration)
    {
        totalDuration = duration;
    }

    public void StartTimer()
    {
        if (timerStarted == false)
        {
            timerStarted = true;
            timerText.gameObject.SetActive(true);
        }
    }
}
