/*
 * Builds the game-side templates and the course scenes in code. GamePrefabs makes two templates
 * under a holder the caller passes in: the GUI, whose panels and texts are stored in GUIReferences
 * and its sibling components, and the networked player with its ball, camera, controls and sound,
 * which also carries the scoreboard row template. BuildLevel lays out one course under an inactive
 * root, adds a network manager whose playerPrefab is that player template, and only then calls
 * Build.Activate, so every reference is set before any component wakes. The menu also uses
 * NetworkManager for training.
 */
using BarebonesMOBA;
using UnityEngine;
using UnityEngine.Networking;

// The in-game templates: the GUI that the local player instantiates and the networked player.
public static class GamePrefabs
{
    // Scoreboard row: 19 hole cells and 19 score cells (the 19th is the total), each with a Text child.
    static GameObject ScoreRow(Transform p)
    {
        // The row's component keeps the Holes and Scores parents; for example index 0 adds H0 and
        // S0 and index 18 adds H18 and S18, and every cell starts with the text 0.
        var row = p.Add<ScoreBoardReferences>("ScoreBoardRow");
        var t = row.transform;
        t.Go("Header").transform.Txt("Text");
        t.Go("PlayerName").transform.Txt("PlayerNameText");
        row.holesParentTransform = t.Go("Holes").transform;
        row.scoreParentTransform = t.Go("Scores").transform;
        for (int i = 0; i < 19; i++)
        {
            row.holesParentTransform.Go("H" + i).transform.Txt("Text", "0");
            row.scoreParentTransform.Go("S" + i).transform.Txt("Text", "0");
        }
        return row.gameObject;
    }

    public static GameObject Gui(Transform prefabs)
    {
        // The GUI root is made under the holder, so it runs only in copies; the references,
        // canvas, DontDestroyOnLoad and button manager components travel with each copy.
        var g = prefabs.Add<GUIReferences>("GUI");
        g.gameObject.tag = "GUI";
        g.gameObject.AddComponent<Canvas>();
        g.gameObject.AddComponent<DontDestroyOnLoad>();
        var t = g.transform;
        var bm = g.gameObject.AddComponent<ButtonManagerScript>();
        // The same inactive ScoreBoard object goes into both the GUI references and the button
        // manager, and its Rows child becomes the parent for player rows in References.
        g.scoreBoardRef = bm.ScoreBoard = t.Go("ScoreBoard", false);
        g.gameObject.AddComponent<References>().playersScoreBoardParentRef = g.scoreBoardRef.transform.Go("Rows");
        // The par row (LevelPairs): a label cell, then 18 holes and the total, each cell with a Text child.
        var par = g.scoreBoardRef.transform.Add<LevelPairs>("ParRow").transform;
        // Twenty cells: index 0 is Label with the text Par, and indexes 1 to 19 are Par1 to Par19
        // with empty text.
        for (int i = 0; i < 20; i++) par.Go(i == 0 ? "Label" : "Par" + i).transform.Txt("Text", i == 0 ? "Par" : "");
        bm.disconnectBtn = t.Btn("DisconnectButton");
        bm.restartBtn = t.Btn("RestartButton");
        g.holeTextRef = t.Txt("HoleText");
        g.RoundTimeTextRef = t.Txt("RoundTime");
        g.strokeTextRef = t.Txt("Strokes", "0").gameObject;
        g.spectatePanelRef = t.Go("Spectate", false);
        g.positionImageRef = t.Img("PositionImage").gameObject;
        g.resetButtonRef = t.Btn("ResetButton");
        g.cameraButtonRef = t.Btn("CameraButton");
        g.ballCameraButtonRef = t.Btn("BallCameraButton");
        g.trainingTextLBRef = t.Txt("TrainingLB");
        g.trainingTextEPRef = t.Txt("TrainingEP");
        g.powerBarRef = t.Img("PowerBar");
        g.waitingTextRef = t.Txt("Waiting");
        // The end-game panel and the stars panel both start inactive, and each has its own Strokes
        // and Fruits texts and its own main-menu button.
        var end = g.endGamePanelRef = t.Go("EndGame", false);
        g.strokesEndTextRef = end.transform.Txt("Strokes");
        g.bestEndTextRef = end.transform.Txt("Best");
        g.fruitsEndTextRef = end.transform.Txt("Fruits");
        g.gameEndTextRef = end.transform.Txt("Result");
        g.mainMenuEndButtonRef = end.transform.Btn("MainMenuButton");
        var stars = g.endGameStarsPanelRef = t.Go("EndGameStars", false);
        g.strokesEndStarsTextRef = stars.transform.Txt("Strokes");
        g.fruitsEndStarsTextRef = stars.transform.Txt("Fruits");
        g.starsEndParentRef = stars.transform.Go("Stars").transform;
        // Three images, Star0 to Star2; Img loads a sprite of the same name from Resources, so
        // each star looks for its own sprite.
        for (int i = 0; i < 3; i++) g.starsEndParentRef.Img("Star" + i);
        g.mainMenuEndStarsButtonRef = stars.transform.Btn("MainMenuButton");
        // the fruit won: icons (FruitController each) fly into the basket; the first to arrive ends the animation
        var fa = stars.transform.Add<FruitsAnimationController>("FruitsAnimation");
        fa.text = fa.transform.Txt("Text");
        fa.text.gameObject.AddComponent<Animation>();
        fa.kosik = fa.transform.Go("Kosik");
        // One fruit template under an inactive holder below the animation object, kept as the
        // single entry of the fruits array.
        fa.fruits = new[] { fa.transform.Holder().Add<FruitController>("Fruit").gameObject };
        // Par messages: vypisy[strokes - par + 2], [5] hole in one, [6] out of strokes; each under a hidden parent.
        var vypisy = t.Go("Vypisy", false).transform;
        var names = new[] { "Eagle", "Birdie", "Par", "Bogey", "DoubleBogey", "HoleInOne", "MaxStrokes" };
        g.vypisyRef = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            // Each message's object name and text are the same word, and index i follows the names
            // array, so index 2 is Par.
            g.vypisyRef[i] = vypisy.Txt(names[i], names[i]).gameObject;
            g.vypisyRef[i].AddComponent<Animator>();
            g.vypisyRef[i].SetActive(false);
        }
        var ends = t.Go("EndVypisy", false).transform;
        // This is the four-argument Txt below, which returns the GameObject already set to the
        // given active state, here all hidden.
        g.vypisEndLoseRef = ends.Txt("Lose", "You lose", false);
        g.vypisEndWonRef = ends.Txt("Won", "You won", false);
        g.vypisEndTiedRef = ends.Txt("Tied", "Tied", false);
        g.vypisOutOfTimeRef = ends.Txt("OutOfTime", "Out of time", false);
        g.controlsRef = t.Go("Controls");
        g.controlsRef.AddComponent<ControlsGUI>();
        return g.gameObject;
    }

    /// <summary>
    /// Differs from Build.Txt by the bool parameter with no default, so the three-argument call
    /// inside resolves to Build.Txt.
    /// </summary>
    static GameObject Txt(this Transform p, string name, string s, bool active)
    {
        var go = p.Txt(name, s).gameObject;
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// The player template: a root with network identity and player scripts, a ball child, an
    /// inactive camera and controls, and a shadow and name that follow them.
    /// </summary>
    public static GameObject Player(Transform prefabs)
    {
        var p = prefabs.Go("Player");
        var t = p.transform;
        p.AddComponent<NetworkIdentity>();
        var setup = p.AddComponent<PlayerNetworkSetup>();
        var stats = p.AddComponent<PlayerNetworkStats>();
        p.AddComponent<PlayerNetworkManager>();
        p.AddComponent<PlayerSyncPosition>();
        t.Add<AudioSource>("Audio");
        var sound = p.AddComponent<SoundManager>();
        // Each sound array holds one clip loaded from Resources/sounds; a clip that is not found
        // leaves a null element.
        sound.swingSound = new[] { Resources.Load<AudioClip>("sounds/swing") };
        sound.holeHitSound = new[] { Resources.Load<AudioClip>("sounds/hole") };
        sound.collisionHitSound = new[] { Resources.Load<AudioClip>("sounds/collision") };
        var refs = p.AddComponent<ControlsRef>();
        stats.playerNameText = t.Add<TextMesh>("Name");
        // The score row template is built under the same holder as the player, beside it and not
        // inside it.
        stats.playerScoreBoardPrefab = ScoreRow(prefabs);

        // The ball is a child of the player, and this one object is stored in stats.ball and
        // followed by the camera, the controls and the shadow.
        var ball = stats.ball = t.Go("Ball");
        ball.tag = "Ball";
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<SphereCollider>();
        ball.AddComponent<MeshRenderer>();
        ball.AddComponent<TrailRenderer>();
        ball.AddComponent<AngleCalculator>();
        ball.AddComponent<BallSlowing>();
        ball.AddComponent<BallStartSetup>();
        ball.AddComponent<BallPositionManager>();
        // The hole trigger script gets the player's own SoundManager directly.
        ball.AddComponent<HoleTriggerEnter>().soundManager = sound;
        ball.AddComponent<FruitTriggerEnter>();
        ball.AddComponent<AxeTriggerEnter>();

        // Controls and camera start inactive; the controls object is stored both in the setup
        // component and in ControlsRef.
        var controls = setup.controls = refs.controls = t.Go("Controls", false);
        controls.AddComponent<SphereCollider>();
        controls.AddComponent<LineRenderer>();
        var click = controls.AddComponent<ClickRenderLineScript>();
        setup.thisCamera = t.Go("Camera", false);
        setup.thisCamera.transform.localPosition = new Vector3(0, 8, -15); // behind and above the ball
        setup.thisCamera.AddComponent<Camera>();
        var follow = setup.thisCamera.AddComponent<CameraFollow>();
        // CameraFollow gets both the aim script and the ball's transform.
        follow.clickScript = click;
        follow.ball = ball.transform;
        controls.AddComponent<FollowTransform>().followedTransform = ball.transform; // the click area and aim line sit on the ball
        t.Add<FollowTransformWithoutY>("Shadow").followedTransform = ball.transform; // on the ground under the ball
        stats.playerNameText.gameObject.AddComponent<FollowTranformRotation>().followedTransform = setup.thisCamera.transform; // faces as the camera
        return p;
    }
}

public static partial class Scenes
{
    // One course: map m, hole h. Ball start, hole, fruits, axe, cage, scene camera and the network manager.
    static void BuildLevel(int map, int hole)
    {
        // Without a parent this is an inactive root queued for Build.Activate, named the same way
        // as the scenes RegisterAll registers.
        var course = Build.Go("Level" + map + "_Hole" + hole);
        var t = course.transform;
        var floor = t.Go("Draha");
        floor.tag = "Draha";
        var bounds = floor.AddComponent<BoxCollider>();
        // The floor's box collider, 40 wide, 1 high and 80 long, is also given to the scene camera
        // below as its bounds.
        bounds.size = new Vector3(40, 1, 80);
        var start = t.Go("BallStart");
        // The ball starts 30 units back along z and 1 above the floor's origin.
        start.transform.position = new Vector3(0, 1, -30);
        var h = t.Go("Hole");
        h.tag = "Hole";
        // Example: map 2 and hole 7 put the hole at (10, 0, 17), so each map and hole gets a
        // different hole position.
        h.transform.position = new Vector3(map * 5, 0, 10 + hole);
        h.AddComponent<SphereCollider>().isTrigger = true;
        // Particle and sound objects go under an inactive holder, so they are templates and never
        // run where they are.
        var fx = t.Holder();
        for (int i = 0; i < 3; i++)
        {
            var f = t.Add<Ovocie>("Fruit" + i);
            f.tag = "Fruit";
            // x = i * 5 - 5 gives -5, 0 and 5 for the three fruits, all on the z = 0 line.
            f.transform.position = new Vector3(i * 5 - 5, 0.5f, 0);
            f.gameObject.AddComponent<SphereCollider>().isTrigger = true;
            f.partiklac = fx.Go("Particles" + i);
            f.partiklac.AddComponent<ParticleSystem>();
            f.partiklac.AddComponent<AutoDestroyParticleSystem>();
            f.zvuk = fx.Go("Sound" + i);
            f.zvuk.AddComponent<AudioSource>();
        }
        var axe = t.Go("Axe");
        axe.tag = "Axe";
        axe.AddComponent<BoxCollider>().isTrigger = true;
        axe.AddComponent<Animator>(); // it swings; only the server animates it
        axe.AddComponent<AnimatorDestroyer>();
        t.Add<RotateScript>("Windmill"); // a turning obstacle on its Rigidbody
        var cage = t.Add<BoxKlietka>("BoxKlietka");
        cage.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        var sc = t.Add<SceneCameraScript>("SceneCamera");
        sc.gameObject.AddComponent<Camera>();
        sc.transform.position = new Vector3(0, 40, 0);
        // The scene camera sits 40 above the origin and is bounded by the floor collider made
        // above.
        sc.ohranicujuciCollider = bounds;

        // The network manager is another inactive root, so calling Activate after it wakes the
        // course and the manager together.
        NetworkManager();
        Build.Activate();
    }

    // Kept across loads (UnetNetworkManager); the menu has one for training, a level its own when loaded alone.
    static UnetNetworkManager NetworkManager()
    {
        // Build.Go without a parent makes a new inactive root in the activation list; the player
        // template goes under this manager's own holder.
        var nm = Build.Go("NetworkManager").AddComponent<UnetNetworkManager>();
        nm.playerPrefab = GamePrefabs.Player(nm.transform.Holder());
        return nm;
    }
}
