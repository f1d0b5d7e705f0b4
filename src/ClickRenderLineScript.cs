using UnityEngine;

/// <summary>
/// The local player's shot: a press on the ball and a drag aim (the line from the ball, the power bar),
/// the release shoots the ball against the drag. A press elsewhere only orbits the camera (CameraFollow).
/// </summary>
public class ClickRenderLineScript : MonoBehaviour
{
    public static ClickRenderLineScript skript;

    public float maxDlzka = 5;          // longest aim, in metres
    public float pixelovNaMeter = 60;   // drag in pixels for one metre of aim
    public float sila = 4;              // ball speed for one metre of aim
    public float polomerDotyku = 80;    // pixels around the ball where a press starts aiming

    [HideInInspector] public bool wasDraged, canceled, controlsPressed;
    [HideInInspector] public Vector2 lastTouchPos, currentTouchPos;

    Vector2 zaciatok;
    Vector3 ciel; // aim, from the ball to the line's end
    PlayerNetworkManager hrac;
    Rigidbody ball;
    Camera cam;
    LineRenderer line;
    SphereCollider kolider;

    void Awake()
    {
        skript = this;
        line = GetComponent<LineRenderer>();
        kolider = GetComponent<SphereCollider>();
    }

    void Start()
    {
        hrac = GetComponentInParent<PlayerNetworkManager>();
        ball = hrac.playerNetworkStats.ball.GetComponent<Rigidbody>();
        cam = hrac.GetComponent<PlayerNetworkSetup>().thisCamera.GetComponent<Camera>();
        ClearLineRenderer(false);
    }

    void Update()
    {
        Vector2 mys = Input.mousePosition;
        if (Input.GetMouseButtonDown(0))
        {
            zaciatok = lastTouchPos = currentTouchPos = mys;
            canceled = false;
            // aiming only on a ball at rest, while no panel has switched the click collider off
            wasDraged = kolider.enabled && ball.velocity.magnitude < .2f &&
                        Vector2.Distance(cam.WorldToScreenPoint(ball.position), mys) <= polomerDotyku;
        }
        else if (Input.GetMouseButton(0))
        {
            currentTouchPos = mys;
            if (wasDraged && !canceled)
            {
                var d = zaciatok - mys;
                ciel = (Plocha(cam.transform.right) * d.x + Plocha(cam.transform.forward) * d.y) / pixelovNaMeter;
                if (ciel.magnitude > maxDlzka) ciel = ciel.normalized * maxDlzka;
                Kresli();
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            currentTouchPos = mys;
            if (wasDraged)
            {
                if (!canceled && ciel.magnitude > .1f) Vystrel();
                lastTouchPos = mys;
            }
            wasDraged = false;
            ciel = Vector3.zero;
            ClearLineRenderer(false);
        }
    }

    static Vector3 Plocha(Vector3 v)
    {
        v.y = 0;
        return v.normalized;
    }

    void Kresli()
    {
        line.positionCount = 2;
        line.SetPosition(0, ball.position);
        line.SetPosition(1, ball.position + ciel);
        PowerBarFillControl.Fill(ciel.magnitude / maxDlzka);
    }

    void Vystrel()
    {
        var stats = hrac.playerNetworkStats;
        hrac.GetComponent<PlayerSyncPosition>().lastPosition = ball.position;
        ball.velocity = ciel * sila;
        ball.GetComponent<BallSlowing>().WasShooted();
        hrac.GetComponentInChildren<SoundManager>().PlaySwingSound();
        stats.AddOneStrokeOnActualLevel();
        // the last allowed stroke: the hole ends when the ball stops (a hole still ends it sooner)
        if (stats.GetActualStrokes() < 0)
            stats.StartCoroutine("WaitForStrokeEnd");
    }

    // The controls' buttons aim where the camera looks: after the camera turns, the aim follows.
    public void PrepocitajEndLajnyButtons()
    {
        ciel = Plocha(cam.transform.forward) * ciel.magnitude;
        if (ciel.magnitude > 0) Kresli();
    }

    // Clears the aim line; with cancel, the drag in progress shoots nothing.
    public void ClearLineRenderer(bool cancel)
    {
        line.positionCount = 0;
        PowerBarFillControl.Fill(0);
        if (cancel) canceled = true;
    }

    public void StartRender()
    {
        canceled = false;
        lastTouchPos = currentTouchPos;
    }
}
