/*
 * Runs the hold-both-buttons tutorial screen. While both buttons report pressed, Update counts
 * down from 4 seconds, plays a short beep each time the whole-second value changes, and ends with
 * a long beep. Ending sets the static hasDoneTutorial flag, deactivates this object and asks
 * UIManager to show the gameplay UI. Start does the same straight away. Releasing either button
 * restarts the count.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialScreen : MonoBehaviour
{
    [SerializeField]
    private TutorialButton leftButton;
    [SerializeField]
    private TutorialButton rightButton;
    [SerializeField]
    private Text countdownText;

    public static bool hasDoneTutorial = false;

    private float timeToHold = 4f;	// I know the tutorial says we need you to hold both for 3 seconds but I've made it 4 secs because of some frame lagging (y)

    // Use this for initialization
    void Start()
    {
        DidTutorial();
    }

    void DidTutorial()
    {
        hasDoneTutorial = true;
        this.gameObject.SetActive(false);
        UIManager.Instance().ShowGameplayUI();
    }

    // Update is called once per frame
    void Update()
    {
        bool shouldShowCountdown = (leftButton.isPressed && rightButton.isPressed);
        if (shouldShowCountdown)
        {
            // Show countdown 3 seconds before ready to play bunnet
            int previousTimeToHold = (int)timeToHold;
            timeToHold -= Time.deltaTime;
            int currentTimeToHold = (int)timeToHold;
            if(timeToHold <= 1f)
            {
                // Ready to play = big beep
                SoundManager.PlaySound2D(GameSound.Tutorial_LongBeep);
                DidTutorial();
                return;
            }
            else if(currentTimeToHold != previousTimeToHold)
            {
                // Tick every second! = little beep
                SoundManager.PlaySound2D(GameSound.Tutorial_ShortBeep);
            }
            countdownText.text = ((int)timeToHold).ToString();
        }
        else
        {
            // Any frame without both buttons held resets the countdown to its full length and
            // blanks the text.
            timeToHold = 4f;
            countdownText.text = string.Empty;
        }
    }
}
