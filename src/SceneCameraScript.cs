/*
 * Drives an optional overhead camera that the player pans with one finger and zooms with a
 * two-finger pinch, kept inside a bounding collider and a height range. Start and Update wait
 * until both the local player's Ball and the GUI camera button exist, wire the two toggle buttons,
 * and then deactivate the camera. ShowSceneCamera and HideSceneCamera swap it with the camera
 * stored in the static lastPlayerCamera, which SetLastPlayerCamera must fill first. While the
 * camera is active, the position image is kept over the ball's screen position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SceneCameraScript : MonoBehaviour
{
    [Tooltip("najdalsie mozne priblizenie, najvyssia Y hodnota")]
    public float minimalnyZoom;
    [Tooltip("najblizsie mozne priblizenie, najnizsia Y hodnota")]
    public float maximalnyZoom = 45;
    public Button sceneCameraOn;
    public Button sceneCameraOff;
    /// <summary>
    /// Only its world bounds on x and z are read, to limit panning.
    /// </summary>
    public BoxCollider ohranicujuciCollider;
    /// <summary>
    /// Static, so every instance shares the camera it swaps with.
    /// </summary>
    public static GameObject lastPlayerCamera;
    /// <summary>
    /// Despite the Vector3 initializer, these are 2D screen positions of the panning touch.
    /// </summary>
    Vector2 lastPos = Vector3.zero;
    Vector2 newPos;
    Vector3 newCameraPos;
    public float moveSpeed = 0.3f;
    public float rychlostZoomu = 0.5f;
    Camera thisCam;
    private GameObject ball;
    private bool cakajNaSpawn;
    private bool cakajNaGui;

    void Start()
    {
        // Lets the camera rise at most 5 units above where it starts.
        minimalnyZoom = transform.position.y + 5;
        thisCam = GetComponent<Camera>();
        if (PlayerReferences.localPlayer != null)
            ball = PlayerReferences.localPlayer.transform.Find("Ball").gameObject;
        else
            cakajNaSpawn = true;
        if (GUIReferences.ballCameraButton != null)
        {
            HandleSceneCameraStart();
        }
        else
        {
            cakajNaGui = true;
        }
        // The object stays active while waiting, so Update can keep polling, and is hidden only
        // once both references are found.
        if (!cakajNaSpawn && !cakajNaGui)
            gameObject.SetActive(false);
        if (GUIReferences.positionImage != null)
            GUIReferences.positionImage.SetActive(false);
    }

    void Update()
    {
        // Each branch hides the camera only if the other wait has already finished, so
        // deactivation happens once both are resolved.
        if (cakajNaSpawn && PlayerReferences.localPlayer != null)
        {
            ball = PlayerReferences.localPlayer.transform.Find("Ball").gameObject;
            cakajNaSpawn = false;
            if (!cakajNaGui)
                gameObject.SetActive(false);
        }
        if (cakajNaGui && GUIReferences.ballCameraButton != null)
        {
            HandleSceneCameraStart();
            cakajNaGui = false;
            if (!cakajNaSpawn)
                gameObject.SetActive(false);
        }
    }

    void LateUpdate()
    {
        // A single touch pans the camera, two touches zoom, and any other count does nothing.
        if (Input.touches.Length == 1)//pohyb kamery
        {
            foreach (var touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)//pri zaciatku zapise poziciu dotyku
                {
                    newPos = touch.position;
                }
                else if (touch.phase == TouchPhase.Moved)//pri dotyku urobi novy vektor smeru posunu od poslednej zapisanej pozicie
                {
                    lastPos = touch.position;  //posunie poziciu dotyku na novu, kedze meni jeho posun
                    // Start minus current, so the camera moves against the drag: a finger moving
                    // from (100,100) to (110,100) with moveSpeed 0.3 gives (-3,0), and the camera
                    // moves 3 units toward negative x.
                    Vector2 movementVector = (newPos - lastPos) * moveSpeed;
                    newCameraPos = new Vector3(movementVector.x, 0, movementVector.y);
                    // Runs before the camera moves this frame.
                    RepositionPositionImage();
                    // Each axis is checked separately, and a step that would leave the bounds is
                    // skipped rather than clamped.
                    if (transform.position.x + newCameraPos.x <= ohranicujuciCollider.bounds.max.x)
                    {
                        if (transform.position.x + newCameraPos.x >= ohranicujuciCollider.bounds.min.x)
                        {
                            transform.position += new Vector3(newCameraPos.x, 0, 0);
                        }
                    }
                    if (transform.position.z + newCameraPos.z <= ohranicujuciCollider.bounds.max.z)
                    {
                        if (transform.position.z + newCameraPos.z >= ohranicujuciCollider.bounds.min.z)
                        {

                            transform.position += new Vector3(0, 0, newCameraPos.z);
                        }
                    }
                    // Makes the next Moved delta start from this frame's position, not from where
                    // the touch began.
                    newPos = lastPos;//resetne novy vektor posunu na nulu
                }
            }
        }
        else if (Input.touches.Length == 2)//zoom
        {
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            // Subtracting deltaPosition rebuilds where each finger was last frame.
            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

            float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
            float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

            // Spreading the fingers makes this negative and lowers the camera: distances 200 then
            // 220 with rychlostZoomu 0.5 give -10 on y.
            float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
            // The move is applied only if the new height stays within both limits, and an
            // overshooting step is dropped whole.
            if (transform.position.y + deltaMagnitudeDiff * rychlostZoomu <= minimalnyZoom)
                if (transform.position.y + (deltaMagnitudeDiff * rychlostZoomu) >= maximalnyZoom)
                {
                    transform.position += new Vector3(0, (deltaMagnitudeDiff * rychlostZoomu), 0);
                    RepositionPositionImage();
                }
        }
    }
    void HandleSceneCameraStart()
    {
        //scena
        sceneCameraOff = GUIReferences.ballCameraButton;
        sceneCameraOn = GUIReferences.cameraButton;
        sceneCameraOff.gameObject.SetActive(false);
        sceneCameraOn.gameObject.SetActive(true);
        // Clearing the listeners first keeps repeated calls from stacking duplicate handlers.
        sceneCameraOff.onClick.RemoveAllListeners();
        sceneCameraOn.onClick.RemoveAllListeners();
        sceneCameraOff.onClick.AddListener(HideSceneCamera);
        sceneCameraOff.onClick.AddListener(ButtonManagerScript.singleton.ZapniOvladanie);
        sceneCameraOn.onClick.AddListener(ShowSceneCamera);
        sceneCameraOn.onClick.AddListener(ButtonManagerScript.singleton.VypniOvladanie);
    }
    public void ShowSceneCamera()
    {
        gameObject.SetActive(true);
        // Throws if SetLastPlayerCamera has not been called.
        lastPlayerCamera.SetActive(false);
        gameObject.SetActive(true);
        ShowPositionImage(true);
        sceneCameraOff.gameObject.SetActive(true);
        sceneCameraOn.gameObject.SetActive(false);
    }
    public void HideSceneCamera()
    {
        gameObject.SetActive(false);
        lastPlayerCamera.SetActive(true);
        gameObject.SetActive(false);
        ShowPositionImage(false);
        sceneCameraOff.gameObject.SetActive(false);
        sceneCameraOn.gameObject.SetActive(true);
    }

    public void ShowPositionImage(bool show)
    {
        if (show)
        {
            RepositionPositionImage();
            GUIReferences.positionImage.SetActive(true);
        }
        else
        {
            GUIReferences.positionImage.SetActive(false);
        }
    }

    public void RepositionPositionImage()
    {
        // Skips positioning when this instance is a server and MSFClientController.singleton is
        // null.
        if (UnetNetworkManager.sSingleton.isServer && MSFClientController.singleton == null)
        {
            return;
        }
        if (ball == null)
        {
            Debug.Log("nemam lopticku");
            return;
        }
        // Converts the ball's world position to screen pixels through this camera, then moves the
        // image there.
        Vector2 positionOnScreen = thisCam.WorldToScreenPoint(ball.transform.position);
        GUIReferences.positionImage.transform.position = positionOnScreen;
    }

    public static void SetLastPlayerCamera(GameObject cam)
    {
        lastPlayerCamera = cam;
    }
}
