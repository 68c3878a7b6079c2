/*
 * Holds the persistent state of a matching round. It loads thrall assets and shows one at a time.
 * A yes opens a dating page whose shuffled answers are bound to buttons, and the chosen answer's
 * points plus the thrall's rating are added to suspicion before the next thrall is shown. A no
 * just drops the thrall. CountdownTimer calls ApplyPassives on its interval, and ThrallObject
 * passives read and write suspicion through GetSus, SetSus and GetMatched, or set one-shot perk
 * flags that the next ClickYes consumes. An empty pool, reaching 100 suspicion or the timer ending
 * all lead to EndGame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    public AudioSource[] audioSources;

    /// <summary>
    /// Pool of thralls still to be shown; each yes or no removes the current one.
    /// </summary>
    public List<ThrallObject> thralls = new List<ThrallObject>();
    float matchesMade = 0;
    /// <summary>
    /// Counts down on both yes and no, while matchesMade counts only answered yeses.
    /// </summary>
    float matchesLeft = 14;
    /// <summary>
    /// Update keeps this within 0 to 100 each frame; values written between frames can exceed that
    /// range until then.
    /// </summary>
    float suspicion;
    [SerializeField] int day = 1;

    [SerializeField] ThrallObject currentThrall;
    [SerializeField] Image portrait;

    /// <summary>
    /// Thralls accepted through an answer, in match order; ApplyPassives and the ThrallObject
    /// passives iterate it.
    /// </summary>
    [SerializeField] List<ThrallObject> matchedThralls = new List<ThrallObject>();

    [Header("Player UI")]
    [SerializeField] TextMeshProUGUI playerSuspicionText;
    [SerializeField] Slider playerSuspicionSlider;
    [SerializeField] TextMeshProUGUI matchesLeftDisplay;
    [SerializeField] TextMeshProUGUI thrallsLeftDisplay;

    [Header("Thralls UI")]
    [SerializeField] TextMeshProUGUI introDisplay;
    [SerializeField] TextMeshProUGUI bioDisplay;
    [SerializeField] TextMeshProUGUI rankDisplay;
    [SerializeField] TextMeshProUGUI passiveDisplay;

    [SerializeField] Image thrallPortrait;
    [SerializeField] TextMeshProUGUI thrallNameDisplay;
    [SerializeField] TextMeshProUGUI thrallPassiveDisplay;
    [SerializeField] TextMeshProUGUI activatedPassivesDisplay;

    [Header("DatingCanv UI")]
    [SerializeField] TextMeshProUGUI datingNameDisplay;
    [SerializeField] TextMeshProUGUI datingQuestionDisplay;
    [SerializeField] Image datingThrallPortrait;

    [Header("Ending UI")]
    [SerializeField] TextMeshProUGUI resultDisplay;
    [SerializeField] TextMeshProUGUI timeDisplay;
    [SerializeField] TextMeshProUGUI matchesDoneDisplay;

    [Header("General UI")]
    [SerializeField] GameObject[] canvases;
    [SerializeField] GameObject iconPrefab;
    [SerializeField] Transform charGrid;
    [SerializeField] Button[] answerButtons;
    public TextMeshProUGUI eventLog;

    /// <summary>
    /// One-shot perks set by ThrallObject passives and cleared at the end of the next ClickYes.
    /// </summary>
    public bool malaikaPerk = false;
    public bool thetisPerk = false;

    /// <summary>
    /// The first instance becomes the singleton and survives scene loads; any later copy destroys
    /// its own GameObject.
    /// </summary>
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
        // Picks a random starting thrall; an empty pool leaves currentThrall unset and only logs
        // an error.
        thralls = LoadThrallObjects();

        if (thralls.Count > 0)
        {
            int randomIndex = Random.Range(0, thralls.Count);
            currentThrall = thralls[randomIndex];
            AssignThrall(currentThrall);
        }
        else
        {
            Debug.LogError("Thrall list is empty!");
        }
    }

    void Update()
    {
        // The clamp runs per frame, so SetSus and UpdateSuspicion write the unclamped value to the
        // text and slider first.
        suspicion = Mathf.Clamp(suspicion, 0, 100);
    }

    public void ClickYes()
    {
        DisplayPage(2);
        datingNameDisplay.text = currentThrall.thrallName;
        datingThrallPortrait.sprite = currentThrall.characterPortrait;

        // Picks one question from the current thrall; with an empty answerDialogues array the
        // index access throws.
        int randomIndex = Random.Range(0, currentThrall.answerDialogues.Length);
        ThrallObject.Dialogue selectedDialogue = currentThrall.answerDialogues[randomIndex];
        datingQuestionDisplay.text = datingNameDisplay.text + " says: " + selectedDialogue.question;

        // Shuffling a copy randomizes the button order without reordering the asset's own answers
        // array.
        ThrallObject.AnswerPair[] shuffled = ShuffleAnswers(selectedDialogue.answers);

        audioSources[0].Play();

        //Malaika passive
        for (int i = 0; i < answerButtons.Length; i++)
        {
            // Buttons beyond the answer count are hidden; for example, four buttons and three
            // answers leave the fourth inactive.
            if (i < shuffled.Length)
            {
                answerButtons[i].gameObject.SetActive(true);
                answerButtons[i].GetComponentInChildren<TextMeshProUGUI>().text = shuffled[i].characterAnswer;

                // Declared inside the loop so each listener captures its own value rather than the
                // last iteration's.
                float answerPoint;
                if (malaikaPerk == true)
                {
                    // Malaika's perk zeroes the answer points, but UpdateSuspicion still adds the
                    // thrall's own rating.
                    answerPoint = 0;
                    // Listeners are cleared first because the same buttons are rebound on every
                    // ClickYes.
                    answerButtons[i].onClick.RemoveAllListeners();
                    answerButtons[i].onClick.AddListener(() => UpdateSuspicion(answerPoint));
                }
                else
                {
                    if (thetisPerk == true)
                    {
                        // Thetis's perk scales the points by three quarters, so an answer worth 8
                        // adds 6.
                        answerPoint = shuffled[i].answerPoint * .75f;
                    }
                    else
                    {
                        answerPoint = shuffled[i].answerPoint;
                    }
                    answerButtons[i].onClick.RemoveAllListeners();
                    answerButtons[i].onClick.AddListener(() => UpdateSuspicion(answerPoint));
                }
            }
            else
            {
                answerButtons[i].gameObject.SetActive(false);
            }

        }
        // Each perk lasts for one dating round.
        malaikaPerk = false;
        thetisPerk = false;
    }

    ThrallObject.AnswerPair[] ShuffleAnswers(ThrallObject.AnswerPair[] answers)
    {
        // Clone copies the struct elements, so the swaps below never touch the source array.
        ThrallObject.AnswerPair[] shuffled = (ThrallObject.AnswerPair[])answers.Clone();

        // Perform Fisher-Yates shuffle
        for (int i = shuffled.Length - 1; i > 0; i--)
        {
            // Integer Random.Range excludes its upper bound, so j falls in 0..i, as the
            // Fisher-Yates shuffle requires.
            int j = Random.Range(0, i + 1);

            // Swap shuffled[i] with shuffled[j]
            ThrallObject.AnswerPair temp = shuffled[i];
            shuffled[i] = shuffled[j];
            shuffled[j] = temp;
        }

        return shuffled;
    }

    void UpdateSuspicion(float answerPoint)
    {
        audioSources[2].Play();

        // For example, an answer worth 5 from a thrall rated 10 raises suspicion from 40 to 55.
        suspicion += answerPoint + currentThrall.romculrating;
        matchesLeft--;
        matchesMade++;

        playerSuspicionText.text = "Your RomculRating: " + suspicion.ToString();

        matchesLeftDisplay.text = matchesLeft.ToString();

        // The match is recorded and removed from the pool before a replacement is drawn, so the
        // same thrall cannot come up again.
        matchedThralls.Add(currentThrall);

        thralls.Remove(currentThrall);

        // The icon receives its thrall after Instantiate; ThrallManager copies the portrait in
        // Update, so the late assignment still shows.
        GameObject icon = Instantiate(iconPrefab, charGrid);
        ThrallManager iconControl = icon.GetComponent<ThrallManager>();
        iconControl.thrall = currentThrall;

        if (thralls.Count > 0)
        {
            int randomIndex = Random.Range(0, thralls.Count);
            currentThrall = thralls[randomIndex];
            AssignThrall(currentThrall);
            DisplayPage(0);
        }
        else
        {
            EndGame("I'm so proud of you... Alucmor... Look at all these lovely thralls!");
            Debug.LogWarning("No more thralls left to assign!");
        }

        // Checked after the next thrall is assigned, so when both endings apply this text replaces
        // the one above.
        if (suspicion >= 100)
        {
            EndGame("What is the meaning of this! There are people with pitchforks outside!!");
        }

        // The slider receives the raw sum; the clamp in Update changes only the field.
        playerSuspicionSlider.value = suspicion;
    }

    public void ClickNo()
    {
        // Skipping uses up a match without adding suspicion or a matchedThralls entry, and the
        // current page stays as it is.
        audioSources[1].Play();

        matchesLeft--;
        matchesLeftDisplay.text = matchesLeft.ToString();

        thralls.Remove(currentThrall);

        if (thralls.Count > 0)
        {
            int randomIndex = Random.Range(0, thralls.Count);
            currentThrall = thralls[randomIndex];
            AssignThrall(currentThrall);
        }
        else
        {
            EndGame("I'm so proud of you... Alucmor... Look at all these lovely thralls!");
            Debug.LogWarning("No more thralls left to assign!");
        }
    }

    public static List<ThrallObject> LoadThrallObjects()
    {
        // Loads every ThrallObject asset under a Resources folder named Thralls.
        ThrallObject[] thralls = Resources.LoadAll<ThrallObject>("Thralls");
        List<ThrallObject> thrallList = new List<ThrallObject>(thralls);

        foreach (ThrallObject thrall in thrallList)
        {
            if (thrall != null && !thrallList.Contains(thrall))
            {
                thrallList.Add(thrall);
            }
        }

        return thrallList;
    }

    public void AssignThrall(ThrallObject thrall)
    {
        currentThrall = thrall;

        // Defaults to female and switches only when isGirlie is false.
        string gender = " (F)";

        if (currentThrall.isGirlie == false)
        {
            gender = " (M)";
        }

        // The intro line uses the asset's object name, not thrallName.
        introDisplay.text = thrall.name + ", " + thrall.age.ToString() + gender;
        bioDisplay.text = thrall.thrallBio;
        rankDisplay.text = "RomculRating: " + thrall.romculrating.ToString();
        // The 00:30 label matches CountdownTimer's 30-unit interval in displayed time.
        passiveDisplay.text = "Every 00:30, " + thrall.passiveInfo;

        portrait.sprite = thrall.characterPortrait;
    }

    public void ApplyPassives()
    {
        // Each matched thrall fires its event in match order, so later ones see rating changes and
        // perk flags from earlier ones.
        foreach (var thrall in matchedThralls)
        {
            thrall.TriggerEvent();
        }
    }

    public void DisplayPage(int page)
    {
        switch (page)
        {
            // Pages 0 and 1 also move EventSystem selection to their canvas; 2 and 3 only log.
            case 0:
                FindObjectOfType<EventSystem>().SetSelectedGameObject(canvases[0]);
                Debug.Log("Selected " + page);
                break;
            case 1:
                FindObjectOfType<EventSystem>().SetSelectedGameObject(canvases[1]);
                Debug.Log("Selected " + page);
                break;
            case 2:
                Debug.Log("Selected " + page);
                break;
            case 3:
                Debug.Log("Selected " + page);
                break;
        }

        // An invalid index logs an error and leaves every canvas as it was.
        if (canvases == null || page < 0 || page >= canvases.Length)
        {
            Debug.LogError("Index out of range or objects array is null");
            return;
        }

        for (int i = 0; i < canvases.Length; i++)
        {
            if (canvases[i] != null)
            {
                // Enables only the chosen canvas and disables the others; null entries are
                // skipped.
                canvases[i].SetActive(i == page);
            }
        }
    }

    /// <summary>
    /// These accessors let ThrallManager icons fill the detail panel without holding their own UI
    /// references.
    /// </summary>
    public TextMeshProUGUI GetThrallNameDisplay()
    {
        return thrallNameDisplay;
    }
    public TextMeshProUGUI GetThrallPassiveDisplay()
    {
        return thrallPassiveDisplay;
    }

    public Image GetThrallPortrait()
    {
        return thrallPortrait;
    }

    public TextMeshProUGUI GetDatingCanvName()
    {
        return datingNameDisplay;
    }

    public TextMeshProUGUI GetDatingQuestionDisplay()
    {
        return datingQuestionDisplay;
    }

    public Image GetDatingThrallPortrait()
    {
        return datingThrallPortrait;
    }

    public float GetSus()
    {
        return suspicion;
    }

    /// <summary>
    /// Writes the slider, field and text together without clamping, so passives can push the value
    /// past 0 or 100 until the next Update.
    /// </summary>
    public void SetSus(float newSus)
    {
        playerSuspicionSlider.value = newSus;
        suspicion = newSus;
        playerSuspicionText.text = "Your RomculRating: " + suspicion.ToString();
    }

    public List<ThrallObject> GetMatched()
    {
        return matchedThralls;
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    public void EndGame(string endText)
    {
        // Stops the timer first so CountdownTimer.Update does no further ticks or passives, then
        // shows page 3 with matchesMade and the frozen time text.
        CountdownTimer.Instance.timerStarted = false;
        DisplayPage(3);
        matchesDoneDisplay.text = matchesMade.ToString();
        timeDisplay.text = CountdownTimer.Instance.timeText;
        resultDisplay.text = endText;
    }
}
