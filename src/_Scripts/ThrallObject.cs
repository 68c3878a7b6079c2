/*
 * Defines a thrall asset holding profile data, dialogue questions with scored answers and a
 * passive effect. GameManager's timer-driven ApplyPassives calls TriggerEvent on each matched
 * thrall. TriggerEvent picks a behavior by thrallName and a random draw, then changes suspicion
 * through GameManager.SetSus, appends to the event log or sets a perk flag. Most helpers move
 * suspicion by this thrall's own romculrating, once for each qualifying entry in GameManager's
 * matched list.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewThralls", menuName = "Characters/Thrall")]
public class ThrallObject : ScriptableObject
{
    [Header("Basic Info")]
    public string thrallName;
    public string thrallBio;
    public float age;
    /// <summary>
    /// Added to suspicion on every answered match, and used as the step size for this thrall's
    /// passive changes.
    /// </summary>
    public float romculrating;
    public Sprite characterPortrait;

    [Header("Matching Info")]
    public bool isGirlie;
    [TextArea(2, 10)]
    public string passiveInfo;

    [Header("Dialogue")]
    public Dialogue[] answerDialogues;

    [System.Serializable]
    public struct Dialogue
    {
        public string question;
        public AnswerPair[] answers;

        public Dialogue(string questionC, AnswerPair[] answersC)
        {
            question = questionC;
            answers = answersC;
        }
    }

    [System.Serializable]
    public struct AnswerPair
    {
        public string characterAnswer;
        /// <summary>
        /// Points added to suspicion when this answer is chosen, before any perk scaling.
        /// </summary>
        public int answerPoint;

        public AnswerPair(string answer, int point)
        {
            characterAnswer = answer;
            answerPoint = point;
        }
    }

    public void TriggerEvent()
    {
        // Integer Random.Range gives 0 to 3, so == 0 is a one-in-four chance and > 1 is a
        // one-in-two chance.
        float randomAmountF = Random.Range(0, 4);
        // Names not listed fall to default and do nothing.
        switch (thrallName)
        {
            case "Malaika":
                if (randomAmountF == 0)
                {
                    GameManager.Instance.eventLog.text = GameManager.Instance.eventLog.text + thrallName + " perk given\n";
                    // The perk zeroes answer points on the next ClickYes only; the other three
                    // draws raise suspicion by this rating.
                    GameManager.Instance.malaikaPerk = true;
                }
                else
                {
                    GameManager.Instance.eventLog.text = GameManager.Instance.eventLog.text + thrallName + " increased ranking\n";
                    GameManager.Instance.SetSus(GameManager.Instance.GetSus() + romculrating);
                }
                break;
            case "Thetis":
                // Thetis sets its perk on every trigger, with no random draw.
                GameManager.Instance.eventLog.text = GameManager.Instance.eventLog.text + thrallName + " perk given\n";
                GameManager.Instance.thetisPerk = true;
                break;
            case "James":
                if (randomAmountF > 1)
                {
                    GameManager.Instance.eventLog.text = GameManager.Instance.eventLog.text + thrallName + " increased ranking\n";
                    GameManager.Instance.SetSus(GameManager.Instance.GetSus() + romculrating);
                }
                else
                {
                    GameManager.Instance.eventLog.text = GameManager.Instance.eventLog.text + thrallName + " decreased ranking\n";
                    DecreaseForGenderPassive(true);
                }
                break;
            case "Rae":
                if (randomAmountF > 1)
                {
                    GameManager.Instance.eventLog.text = GameManager.Instance.eventLog.text + thrallName + " increased ranking\n";
                    GameManager.Instance.SetSus(GameManager.Instance.GetSus() + romculrating);
                }
                else
                {
                    GameManager.Instance.eventLog.text = GameManager.Instance.eventLog.text + thrallName + " decreased ranking\n";
                    DecreaseForGenderPassive(false);
                }
                break;
            case "Alejandro":
                ChancePassive();
                break;
            case "Javier":
                if (randomAmountF > 1)
                {
                    GameManager.Instance.eventLog.text = GameManager.Instance.eventLog.text + thrallName + " increased ranking\n";
                    GameManager.Instance.SetSus(GameManager.Instance.GetSus() + romculrating);
                }
                else
                {
                    // Draws 0 and 1 subtract half of the last match's rating instead.
                    LastMatchPassive(true);
                }
                break;
            case "Ibrahmim":
                LastMatchPassive(false);
                break;
            case "Maddison":
                if (randomAmountF > 1)
                {
                    GameManager.Instance.eventLog.text = GameManager.Instance.eventLog.text + thrallName + " increased ranking\n";
                    // Draws 0 and 1 change nothing and log nothing for this thrall.
                    GameManager.Instance.SetSus(GameManager.Instance.GetSus() + romculrating);
                }
                break;
            case "Cameron":
                GenderPassive(false);
                break;
            case "Karla":
                GenderPassive(true);
                break;
            case "Amy":
                AgePassive(true);
                break;
            case "Crazie":
                AgePassive(false);
                break;
            case "Haru":
                ChancePassive();
                break;
            case "Niran":
                IncreaseRating();
                break;
            default:
                break;
        }
    }

    public void ChancePassive()
    {
        // One draw in four lowers suspicion by this rating; otherwise it rises by the same amount.
        float decreaseChance = Random.Range(0, 4);
        if (decreaseChance == 0)
        {
            GameManager.Instance.eventLog.text = GameManager.Instance.eventLog.text + thrallName + " decreased ranking\n";
            DecreaseRating();
        }
        else
        {
            GameManager.Instance.eventLog.text = GameManager.Instance.eventLog.text + thrallName + " increased ranking\n";
            IncreaseRating();
        }
    }

    /// <summary>
    /// Each matched thrall moves suspicion by this thrall's rating. With the flag set, thralls
    /// older than this one raise it and the rest lower it; without the flag, thralls of the same
    /// age or younger raise it and older ones lower it. The list includes this thrall itself, which
    /// lowers suspicion in the first case and raises it in the second.
    /// </summary>
    public void AgePassive(bool decreaseUnder21)
    {
        foreach (var thrall in GameManager.Instance.GetMatched())
        {
            if (decreaseUnder21)
            {
                // For example, with the flag set, a rating of 5 and three matches of which two are
                // older, the net change is +10 - 5 = +5.
                if (thrall.age > age)
                {
                    IncreaseRating();
                }
                else
                {
                    DecreaseRating();
                }
            }
            else
            {
                if (thrall.age <= age)
                {
                    IncreaseRating();
                }
                else
                {
                    DecreaseRating();
                }
            }
        }
    }

    /// <summary>
    /// With the flag set, each matched girl lowers suspicion by this rating and each other thrall
    /// raises it; without the flag the signs flip.
    /// </summary>
    public void GenderPassive(bool decreaseForGirl)
    {
        foreach (var thrall in GameManager.Instance.GetMatched())
        {
            if (decreaseForGirl)
            {
                if (thrall.isGirlie == true)
                {
                    DecreaseRating();
                }
                else
                {
                    IncreaseRating();
                }
            }
            else
            {
                if (thrall.isGirlie == true)
                {
                    IncreaseRating();
                }
                else
                {
                    DecreaseRating();
                }
            }
        }
    }

    public void LastMatchPassive(bool isHalved = false)
    {
        // Reads the most recent match; when called through ApplyPassives, this thrall is itself in
        // the list, so the index is at least 0.
        int lastMatchIndex = GameManager.Instance.GetMatched().Count - 1;
        ThrallObject lastMatch = GameManager.Instance.GetMatched()[lastMatchIndex];
        if (!isHalved)
        {
            GameManager.Instance.eventLog.text = GameManager.Instance.eventLog.text + thrallName + " decreased ranking\n";
            GameManager.Instance.SetSus(GameManager.Instance.GetSus() - lastMatch.romculrating);
        }
        else
        {
            GameManager.Instance.eventLog.text = GameManager.Instance.eventLog.text + thrallName + " decreased ranking by half\n";
            // For example, a last match rated 10 lowers suspicion by 5 here and by 10 in the other
            // branch.
            GameManager.Instance.SetSus(GameManager.Instance.GetSus() - (lastMatch.romculrating / 2));
        }
    }

    /// <summary>
    /// Only lowers: each matched thrall of the chosen gender subtracts this rating, and the others
    /// are ignored.
    /// </summary>
    public void DecreaseForGenderPassive(bool isBoy = true)
    {
        foreach (var thrall in GameManager.Instance.GetMatched())
        {
            if (isBoy)
            {
                if (thrall.isGirlie == false)
                {
                    DecreaseRating();
                }
            }
            else
            {
                if (thrall.isGirlie == true)
                {
                    DecreaseRating();
                }
            }
        }
    }

    /// <summary>
    /// Both helpers go through SetSus, so the slider and rating text update immediately.
    /// </summary>
    public void DecreaseRating()
    {
        GameManager.Instance.SetSus(GameManager.Instance.GetSus() - romculrating);
    }

    public void IncreaseRating()
    {
        GameManager.Instance.SetSus(GameManager.Instance.GetSus() + romculrating);
    }
}
