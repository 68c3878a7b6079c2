/*
 * Drives a grid icon for one matched thrall, showing its portrait and, on ShowThrallDetails,
 * writing its portrait, name, age, gender and passive into GameManager's detail panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThrallManager : MonoBehaviour
{
    public ThrallObject thrall;
    private Image iconImage;

    void Start()
    {
        iconImage = GetComponent<Image>();
    }

    void Update()
    {
        // Refreshed each frame, so the sprite follows whichever thrall is assigned.
        if (thrall != null)
        {
            iconImage.sprite = thrall.characterPortrait;
        }
    }

    public void ShowThrallDetails()
    {
        string gender = " (F)";

        if (thrall.isGirlie == false)
        {
            gender = " (M)";
        }

        GameManager.Instance.GetThrallPortrait().sprite = thrall.characterPortrait;
        GameManager.Instance.GetThrallNameDisplay().text = thrall.name + ", " + thrall.age.ToString() + gender;
        GameManager.Instance.GetThrallPassiveDisplay().text = "Passive:\nEvery 00:30, " + thrall.passiveInfo;
    }
}
