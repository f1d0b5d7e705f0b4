/*
 * Exposes scene UI elements as static fields so other scripts can reach them without their own
 * inspector references. Awake copies each inspector-set instance field into its static
 * counterpart, which makes them usable from other scripts' Start methods. Start then sets up the
 * power bar in the networked client case, or shows the training-mode notice in a training match.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIReferences : MonoBehaviour
{
    /// <summary>
    /// Shared by every script; each GUIReferences instance overwrites them in its Awake, so the
    /// most recently awakened one wins.
    /// </summary>
    public static GameObject scoreBoard;

    public static Text holeText;
    public static Text RoundTimeText;

    public static GameObject strokeText;
    
    public static GameObject spectatePanel;

    public static GameObject endGamePanel;
    public static GameObject endGameStarsPanel;

    public static GameObject positionImage;

    public static Text trainingLBText;
    public static Text trainingEPText;

    public static Text strokesEndText;
    public static Text bestEndText;
    public static Text fruitsEndText;

    public static Text strokesEndStarsText;
    public static Transform starsEndParent;
    public static Text fruitsEndStarsText;

    public static Text gameEndText;

    public static Text waitingText;

    public static Button mainMenuEndButton;
    public static Button mainMenuEndStarsButton;
    public static Button resetButton;

    public static GameObject[] vypisy;

    public static Image powerBar;

    public static Button cameraButton;
    public static Button ballCameraButton;

    public static GameObject vypisEndLose;
    public static GameObject vypisEndWon;
    public static GameObject vypisEndTied;
    public static GameObject vypisOutOfTime;

    public static GameObject controls;

    /// <summary>
    /// Inspector-assigned sources for the static fields above; some names differ, for example
    /// trainingTextLBRef feeds trainingLBText.
    /// </summary>
    public GameObject scoreBoardRef;

    public Text holeTextRef;
    public Text RoundTimeTextRef;

    public GameObject strokeTextRef;

    public GameObject spectatePanelRef;

    public GameObject endGamePanelRef;
    public GameObject endGameStarsPanelRef;

    public GameObject positionImageRef;

    public Button resetButtonRef;

    public Button cameraButtonRef;
    public Button ballCameraButtonRef;

    public Text trainingTextLBRef;
    public Text trainingTextEPRef;

    public Text strokesEndTextRef;
    public Text bestEndTextRef;
    public Text fruitsEndTextRef;

    public Text strokesEndStarsTextRef;
    public Transform starsEndParentRef;
    public Text fruitsEndStarsTextRef;

    public Text gameEndTextRef;

    public Text waitingTextRef;

    public Button mainMenuEndButtonRef;
    public Button mainMenuEndStarsButtonRef;

    public GameObject[] vypisyRef;

    public Image powerBarRef;

    public GameObject vypisEndLoseRef;
    public GameObject vypisEndWonRef;
    public GameObject vypisEndTiedRef;
    public GameObject vypisOutOfTimeRef;

    public GameObject controlsRef;
    
    void Awake()
    {
        scoreBoard = scoreBoardRef;

        holeText = holeTextRef;
        RoundTimeText = RoundTimeTextRef;

        strokeText = strokeTextRef;
        
        spectatePanel = spectatePanelRef;

        endGamePanel = endGamePanelRef;
        endGameStarsPanel = endGameStarsPanelRef;

        strokesEndText = strokesEndTextRef;
        bestEndText = bestEndTextRef;
        fruitsEndText = fruitsEndTextRef;

        mainMenuEndButton = mainMenuEndButtonRef;

        resetButton = resetButtonRef;

        vypisy = vypisyRef;

        powerBar = powerBarRef;
        
        waitingText = waitingTextRef;

        gameEndText = gameEndTextRef;
        
        cameraButton = cameraButtonRef;
        ballCameraButton = ballCameraButtonRef;

        trainingLBText = trainingTextLBRef;
        trainingEPText = trainingTextEPRef;

        positionImage = positionImageRef;

        vypisEndLose = vypisEndLoseRef;
        vypisEndTied = vypisEndTiedRef;
        vypisEndWon = vypisEndWonRef;

        vypisOutOfTime = vypisOutOfTimeRef;

        starsEndParent = starsEndParentRef;
        strokesEndStarsText = strokesEndStarsTextRef;
        fruitsEndStarsText = fruitsEndStarsTextRef;
        mainMenuEndStarsButton = mainMenuEndStarsButtonRef;

        controls = controlsRef;
    }

    void Start ()
    {
        bool activeTraining = false;
        // When the MSF client controller exists, only the power bar is set up and both training
        // texts stay hidden.
        if (MSFClientController.singleton != null)
        {
            PowerBarFillControl.Initialize(powerBar);
        }
        else if (RoundManager.singleton.matchType == MatchType.Training)
        {
            // The multiplier is shown as a percentage; for example 0.5 is shown as 50.
            trainingLBText.text = "In trainning mode you get only " + (LobbyInfo.trainingMultiplier * 100) + "% of collected fruit";
            trainingEPText.text = "In trainning mode you get only " + (LobbyInfo.trainingMultiplier * 100) + "% of collected fruit";
            activeTraining = true;
        }

        // Outside training both notices are hidden.
        trainingLBText.gameObject.SetActive(activeTraining);
        trainingEPText.gameObject.SetActive(activeTraining);
    }
}
