/*
 * Plays training games and checks the rules of a hole: aiming and shooting by mouse drag, the
 * stroke limit, par messages, stars and fruit, hazards that reset the ball, restarting, the
 * scoreboard and watching other players, the cameras and the ball's helper scripts. Each test logs
 * in through Menu and starts a game through Play. Play picks the map, start hole and hole count in
 * MapManager, then waits for the local player and its hole text. Shot, Hit and NextHole then drive
 * the game: Shot feeds mouse input over separate frames, Hit sends a trigger message to the ball
 * without physics, and NextHole runs the clock past the delay between holes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Training games: the menu scene logged in at the master, its training panel's play button, the game as a UNET host.
public class TrainingTests : GameTest
{
    /// <summary>
    /// muted is static and one test here turns it on, so each test starts with sound on for the
    /// audio checks.
    /// </summary>
    public TrainingTests() { SoundMute.muted = false; }

    static PlayerNetworkStats Me => PlayerReferences.localPlayer.GetComponent<PlayerNetworkStats>();
    static Rigidbody Ball => Me.ball.GetComponent<Rigidbody>();
    static Camera Cam => Me.GetComponent<PlayerNetworkSetup>().thisCamera.GetComponent<Camera>();
    static AudioSource Audio => Me.GetComponentInChildren<AudioSource>();
    /// <summary>
    /// The first collider with this tag; First throws if there is none.
    /// </summary>
    static Collider Tagged(string tag) => Object.FindObjectsOfType<Collider>().First(c => c.CompareTag(tag));
    /// <summary>
    /// Text of the first child of the i-th child, the layout of a scoreboard cell.
    /// </summary>
    static string Cell(Transform t, int i) => t.GetChild(i).GetChild(0).GetComponent<Text>().text;
    static readonly Vector3 start = new Vector3(0, 1, -30); // the course's BallStart

    static void Menu()
    {
        Forget("TrainingAnn");
        Master();
        Client("TrainingAnn");
    }

    /// <summary>
    /// The defaults give map 0, starting from hole 1, with all 18 holes.
    /// </summary>
    static void Play(int map = 0, int startHole = 1, int holes = 18)
    {
        MapManager.singleton.OnMapClickIndex(map);
        MapManager.singleton.SetStartHole(startHole);
        MapManager.singleton.SetPocetJamiek(holes);
        Object.FindObjectsOfType<Button>().First(b => b.name == "TrainingPlayButton").onClick.Invoke();
        // Waits for the local player and the hole text, then runs one more frame before the test
        // acts.
        Assert.True(Until(() => PlayerReferences.localPlayer && GUIReferences.holeText?.text == "Hole " + startHole));
        EngineLoop.Frame();
    }

    // Press at the ball's screen point (+dx), drag dy pixels down (the aim goes forward), release.
    static void Shot(float dy = 120, float dx = 0, bool release = true)
    {
        Ball.velocity = Vector3.zero; // no physics: the ball rests between shots
        // The ball's screen point moved dx pixels sideways; the press, the drag and the release
        // each get their own frame so they are read as separate input events.
        var p = (Vector2)Cam.WorldToScreenPoint(Ball.position) + new Vector2(dx, 0);
        Input.SetMouse(true, p); EngineLoop.Frame();
        Input.SetMouse(true, p - new Vector2(0, dy)); EngineLoop.Frame();
        if (release) { Input.SetMouse(false, p - new Vector2(0, dy)); EngineLoop.Frame(); }
    }

    /// <summary>
    /// Sends the ball the trigger message as if it had entered the first collider with the tag,
    /// then runs a frame.
    /// </summary>
    static void Hit(string tag) { Me.ball.SendMessage("OnTriggerEnter", Tagged(tag)); EngineLoop.Frame(); }

    static void NextHole(int n)
    {
        // 3 seconds of clock pass the wait before the next hole; the hole has loaded once both the
        // hole text and the scene name end in the new number.
        EngineLoop.AdvanceClock(3);
        Assert.True(Until(() => GUIReferences.holeText.text == "Hole " + n && SceneManager.GetActiveScene().name.EndsWith("_Hole" + n)));
        EngineLoop.Frame();
    }

    [Fact]
    public void PlayStartsTheChosenMapHoleAndPlayer()
    {
        Menu();
        LobbyInfo.myBallIndex = 1; // colorBallRed
        // Map 1 from hole 3 for 2 holes loads Level1_Hole3 with a limit of 12 strokes.
        Play(1, 3, 2);
        var r = RoundManager.singleton;
        Assert.Equal(("Level1_Hole3", MatchType.Training, 1, 12, 2), (SceneManager.GetActiveScene().name, r.matchType, r.level, r.maxStrokesPerRound, r.pocetJamiek));
        Assert.True(UnetNetworkManager.sSingleton.isServer && Me.isLocalPlayer);
        var setup = Me.GetComponent<PlayerNetworkSetup>();
        Assert.True(setup.controls.activeSelf && setup.thisCamera.activeSelf && ButtonManagerScript.singleton.CompareTag("GUI"));
        // The menu camera is off while the game camera is on.
        Assert.False(MSFClientController.singleton.menuCamera.activeSelf);
        var row = References.playersScoreBoardParent.transform.GetChild(0);
        Assert.Equal(("TrainingAnn", "TrainingAnn"), (row.Find("PlayerName").Find("PlayerNameText").GetComponent<Text>().text, Me.playerNameText.text));
        Assert.Equal((Color.red, start), (Me.ball.GetComponent<MeshRenderer>().material.color, Ball.position));
    }

    [Fact]
    public void DragAimsAndReleaseShootsOneStroke()
    {
        Menu();
        Play();
        var line = ClickRenderLineScript.skript.GetComponent<LineRenderer>();
        Shot(release: false);
        Assert.Equal((2, 0.4f), (line.positionCount, GUIReferences.powerBar.fillAmount)); // 120 px = 2 m of 5
        Input.SetMouse(false, Input.mousePosition); EngineLoop.Frame();
        Assert.True((Ball.velocity - new Vector3(0, 0, 8)).magnitude < .01f); // 2 m, speed 4x, forward
        Assert.Equal(0, line.positionCount);
        // One stroke shows in the stroke text, in the first scoreboard cell and in the total at
        // index 18.
        Assert.Equal(("1", "1", 1), (GUIReferences.strokeText.GetComponent<Text>().text, Cell(Me.playerScoreBoard.GetComponent<ScoreBoardReferences>().holesParentTransform, 0), Me.totalStrokes[18]));
        Assert.Equal((Me.GetComponent<SoundManager>().swingSound[0], 1), (Audio.lastClip, Audio.playCount));
        // a rolling ball, a press away from it, or a panel over it: no shot
        var p = (Vector2)Cam.WorldToScreenPoint(Ball.position);
        // The ball still moves at 8 from the last shot, since its velocity is not cleared here;
        // then comes a press 100 px to the side, then a shot with a panel open; none of them adds
        // a stroke to index 0.
        Input.SetMouse(true, p); EngineLoop.Frame(); Input.SetMouse(true, p - new Vector2(0, 120)); EngineLoop.Frame(); Input.SetMouse(false, p); EngineLoop.Frame();
        Shot(dx: 100);
        ButtonManagerScript.singleton.ShowPreGui();
        Shot();
        Assert.Equal(1, Me.totalStrokes[0]);
    }

    [Fact]
    public void LastStrokeWithoutTheHoleEndsItAtTheLimit()
    {
        Menu();
        Play(0, 1, 2);
        // 12 strokes reach the limit; the hole's entry becomes -13 and the total 13, one more than
        // the strokes taken.
        for (int i = 0; i < 12; i++) Shot();
        Assert.Equal((-13, 13), (Me.totalStrokes[0], Me.totalStrokes[18]));
        Ball.velocity = Vector3.zero;
        // With the ball stopped, the out-of-strokes message shows after 0.3 s of clock, and aiming
        // stays off until the next hole.
        EngineLoop.AdvanceClock(.3f);
        Assert.True(Until(() => GUIReferences.vypisy[6].activeSelf)); // out of strokes
        Assert.False(ClickRenderLineScript.skript.enabled);
        NextHole(2); // counted as completed
        Assert.True(ClickRenderLineScript.skript.enabled);
    }

    [Fact]
    public void HolesShowParMessagesKeepBestStarsAndEndWithTheFruitShare()
    {
        Menu();
        // Hole 2 of map 0 already has 3 stars saved.
        var kept = PlayerPrefsConstants.HoleStars(0, 2);
        PlayerPrefs.SetInt(kept, 3);
        var balance = CurrencyManager.Balance;
        Play(0, 2, 2); // hole 2 par 2, hole 3 par 5
        // Hole 2 takes three strokes on par 2, a bogey, with a fruit picked up on the way.
        Shot(); Hit("Fruit"); Shot(); Shot(); Hit("Hole");
        Assert.True(GUIReferences.vypisy[3].activeSelf); // bogey
        // The hole sound plays and the saved 3 stars stay, because the best count is kept.
        Assert.Equal((Me.GetComponent<SoundManager>().holeHitSound[0], 3), (Audio.lastClip, PlayerPrefs.GetInt(kept)));
        NextHole(3);
        Shot(); Hit("Hole");
        Assert.True(GUIReferences.vypisy[5].activeSelf); // a hole in one on par 5 shows its message
        Assert.Equal(3, PlayerPrefs.GetInt(PlayerPrefsConstants.HoleStars(0, 3)));
        EngineLoop.AdvanceClock(3);
        Assert.True(Until(() => GUIReferences.endGameStarsPanel.activeSelf));
        // 4 strokes in all; the fruit picked on hole 2 ends as 8 fruit, added to the balance and
        // shown as +8 with one flying fruit.
        Assert.Equal(("4", "8", balance + 8), (GUIReferences.strokesEndStarsText.text, GUIReferences.fruitsEndStarsText.text, CurrencyManager.Balance));
        Assert.Equal(3, GUIReferences.starsEndParent.Cast<Transform>().Count(s => s.gameObject.activeSelf)); // 4 under par 7
        var won = GUIReferences.endGameStarsPanel.GetComponentInChildren<FruitsAnimationController>();
        Assert.Equal(("+8", 1), (won.text.text, won.GetComponentsInChildren<FruitController>().Length));
        Assert.True(Until(() => !won)); // the fruit reaches the basket and ends the animation
    }

    [Fact]
    public void FruitScoresAxeAndCagePutTheBallBack()
    {
        Menu();
        Play();
        var fruit = Tagged("Fruit");
        Shot();
        // The fruit's own trigger and the ball's trigger both fire for the same fruit, yet the 40
        // points count once, both on the hole and in the total.
        fruit.SendMessage("OnTriggerEnter", Me.ball.GetComponent<Collider>());
        Hit("Fruit");
        Assert.False(fruit);
        Assert.Equal((40, 40), (Me.totalScore[0], Me.totalScore[18]));
        // Counts the spawned particle and sound objects.
        int Effects() => Object.FindObjectsOfType<Transform>().Count(t => t.name == "Particles0(Clone)" || t.name == "Sound0(Clone)");
        Assert.Equal(2, Effects());
        EngineLoop.AdvanceClock(1.1f);
        Assert.True(Until(() => Effects() == 1)); // the particles end themselves (AutoDestroyParticleSystem)
        // Hitting the Axe or leaving the cage returns the ball to start, wherever it was.
        Ball.position = new Vector3(5, 1, 0);
        Hit("Axe");
        Assert.Equal(start, Ball.position);
        Ball.position = new Vector3(99, -20, 0);
        Object.FindObjectOfType<BoxKlietka>().OnTriggerExit(Me.ball.GetComponent<Collider>());
        Assert.Equal(start, Ball.position);
    }

    [Fact]
    public void RestartResetsOnlyTheHoleAndReloadsIt()
    {
        Menu();
        Play();
        // Hole 1 ends with 1 stroke and 40 points; on hole 2, a fruit and 12 strokes come before
        // the restart.
        Shot(); Hit("Fruit"); Hit("Hole");
        NextHole(2);
        Hit("Fruit");
        for (int i = 0; i < 12; i++) Shot(); // the stroke limit too
        ButtonManagerScript.singleton.restartBtn.onClick.Invoke();
        // Two frames let the hole reload.
        EngineLoop.Frame(); EngineLoop.Frame();
        // Only hole 2 is reset: its strokes and score return to 0, and the totals keep hole 1's 1
        // stroke and 40 points. The ball is back at start and the three fruits are there again.
        Assert.Equal((0, 1, 0, 40), (Me.totalStrokes[1], Me.totalStrokes[18], Me.totalScore[1], Me.totalScore[18]));
        Assert.Equal(("0", start, 3), (GUIReferences.strokeText.GetComponent<Text>().text, Ball.position, Object.FindObjectsOfType<Ovocie>().Length));
        EngineLoop.AdvanceClock(1);
        EngineLoop.Frame();
        Assert.False(GUIReferences.vypisy[6].activeSelf); // the limit's end was stopped
    }

    [Fact]
    public void ScoreboardCountsPanelsWatchesPlayersAndLeaveGoesToTheMenu()
    {
        Menu();
        Play();
        var bm = ButtonManagerScript.singleton;
        var click = ClickRenderLineScript.skript.GetComponent<SphereCollider>();
        // Open panels are counted: opening two and closing one keeps the click collider off, and
        // the second close turns it on.
        bm.ShowPreGui(); bm.ShowPreGui(); bm.CloseScoreBoard();
        Assert.False(click.enabled); // one panel still open
        bm.CloseScoreBoard();
        Assert.True(click.enabled && !bm.ScoreBoard.activeSelf);
        // another player's copy: watching it shows its camera and strokes
        var other = Object.Instantiate(UnetNetworkManager.sSingleton.playerPrefab).GetComponent<PlayerNetworkStats>();
        EngineLoop.Frame();
        other.playerName = "TrainingZed";
        for (int i = 0; i < 19; i++) other.totalStrokes.Add(i == 0 ? 4 : 0);
        // Watching the other player switches to its camera and its stroke count; PreviousPlayer
        // comes back to the local player, now marked as spectated.
        bm.NextPlayer();
        Assert.Equal((true, false, "4"), (other.GetComponent<PlayerNetworkSetup>().thisCamera.activeSelf, Cam.gameObject.activeSelf, GUIReferences.strokeText.GetComponent<Text>().text));
        bm.PreviousPlayer();
        Assert.True(Me.isSpectated && Cam.gameObject.activeSelf);
        var ads = ReklamySkript.interstitials;
        // Leaving loads NewMenu, removes the game's singletons and the local player, brings back
        // the menu camera and shows one interstitial.
        bm.disconnectBtn.onClick.Invoke();
        Assert.True(Until(() => SceneManager.GetActiveScene().name == "NewMenu" && State() == "BetweenGames" && !PlayerReferences.localPlayer));
        Assert.True(MSFClientController.singleton.menuCamera.activeSelf && !ButtonManagerScript.singleton && !RoundManager.singleton);
        Assert.Equal(ads + 1, ReklamySkript.interstitials);
        // the menu's copies that destroy themselves never start: the shop's unlock panel is the kept one's
        Object.FindObjectsOfType<ShopElementsInit>().First(e => e.name == "footballBall").GetComponent<Button>().onClick.Invoke();
        Assert.True(ShopManager.sUnlockPanel.gameObject.activeInHierarchy);
    }

    [Fact]
    public void CameraOrbitsBySensitivitySceneCameraPansInBoundsAndMuteSilences()
    {
        Menu();
        // Sensitivity 100 gives a factor of 10 in the game, just as 80 gives 8 in the settings.
        Object.FindObjectOfType<CameraSensitivityControl>().OnSensitivityChanged(100);
        Play();
        var before = Cam.transform.position - Ball.position;
        // A 10-pixel horizontal drag away from the ball orbits the camera by about 10 × 10 ×
        // Deg2Rad ≈ 1.75 degrees, checked to one decimal place, and takes no stroke.
        Input.SetMouse(true, new Vector2(100, 100)); EngineLoop.Frame();
        Input.SetMouse(true, new Vector2(110, 100)); EngineLoop.Frame();
        Input.SetMouse(false, new Vector2(110, 100)); EngineLoop.Frame();
        var after = Cam.transform.position - Ball.position;
        Assert.Equal(10 * Mathf.Deg2Rad * 10, Mathf.Acos(Vector3.Dot(before.normalized, after.normalized)) * Mathf.Rad2Deg, 1); // 10 px, sensitivity 10
        Assert.Equal(0, Me.totalStrokes[0]);
        GUIReferences.cameraButton.onClick.Invoke();
        var sc = Object.FindObjectOfType<SceneCameraScript>();
        Assert.True(sc.gameObject.activeSelf && !Cam.gameObject.activeSelf && GUIReferences.positionImage.activeSelf);
        var from = sc.transform.position;
        // The finger moves by (-10, -20) pixels and the scene camera pans by (3, 0, 6): 0.3 units
        // a pixel, opposite in direction, on x and z.
        Input.SetTouches(new Touch { phase = TouchPhase.Began, position = new Vector2(500, 500) }); EngineLoop.Frame();
        Input.SetTouches(new Touch { phase = TouchPhase.Moved, position = new Vector2(490, 480) }); EngineLoop.Frame();
        Assert.Equal(from + new Vector3(3, 0, 6), sc.transform.position);
        // A move that would leave the bounds is not applied at all, so the position stays where it
        // was.
        Input.SetTouches(new Touch { phase = TouchPhase.Moved, position = new Vector2(490, 0) }); EngineLoop.Frame();
        Assert.Equal(from + new Vector3(3, 0, 6), sc.transform.position); // beyond the course's bounds
        GUIReferences.ballCameraButton.onClick.Invoke();
        Assert.True(!sc.gameObject.activeSelf && Cam.gameObject.activeSelf);
        // Muted, a shot still counts but plays no sound.
        Object.FindObjectOfType<SoundMute>().MuteSoundClick();
        Shot();
        Assert.Equal((1, 0), (Me.totalStrokes[0], Audio.playCount));
    }

    [Fact]
    public void BallHelpersFollowTurnMeasureTheSlopeAndSlow()
    {
        Menu();
        Play();
        var mill = Object.FindObjectOfType<RotateScript>().transform;
        // The RotateScript object's rotation and the player's Shadow are read before the ball is
        // moved.
        var (turned, shadow) = (mill.rotation, Me.transform.Find("Shadow"));
        var y = shadow.position.y;
        Ball.position = new Vector3(3, 2, 4);
        // At 40 degrees a second, 0.25 s gives 10 degrees; the range up to 14 allows for the two
        // extra frames.
        EngineLoop.AdvanceClock(.25f); EngineLoop.Frame(); EngineLoop.Frame();
        Assert.InRange(Quaternion.Angle(turned, mill.rotation), 10, 14); // 40 degrees a second
        // The aiming object follows the ball, the shadow takes the ball's x and z at its own
        // height, and the name label faces the same way as the camera.
        Assert.Equal((Ball.position, new Vector3(3, y, 4), Cam.transform.rotation), (ClickRenderLineScript.skript.transform.position, shadow.position, Me.playerNameText.transform.rotation));
        Assert.True(Object.FindObjectOfType<AnimatorDestroyer>().GetComponent<Animator>()); // training is its own server
        Assert.Equal((140f, CollisionDetectionMode.Continuous), (Ball.maxAngularVelocity, Ball.collisionDetectionMode));
        // contacts: slope from the lowest point of a "Draha" contact; a slow ball on a flat track loses 30% a step
        var slope = new Vector3(0, .866f, .5f); // 30 degrees
        float Stay(string tag, float v, params Vector3[] normals)
        {
            Ball.velocity = new Vector3(0, 0, v);
            // Contact i sits at height -i, so the last normal given is the lowest contact.
            Me.ball.SendMessage("OnCollisionStay", new Collision(Tagged(tag), normals.Select((n, i) => new ContactPoint(new Vector3(0, -i, 0), n)).ToArray()));
            return Ball.velocity.z;
        }
        var angle = Me.ball.GetComponent<AngleCalculator>();
        // On a flat Draha contact, a ball at 0.4 keeps 70%: 0.4 × 0.7 = 0.28.
        Assert.Equal(.28f, Stay("Draha", .4f, Vector3.up), 4);
        Assert.Equal((.4f, 0f), (Stay("Axe", .4f, slope), angle.GetAngle())); // other tags: ignored
        // The slope contact is the lowest, so the angle comes from its normal, about 30 degrees,
        // and the ball is not slowed.
        Assert.Equal((.4f, .52f * Mathf.Rad2Deg), (Stay("Draha", .4f, Vector3.up, slope), angle.GetAngle())); // too steep
        Assert.Equal(.6f, Stay("Draha", .6f, Vector3.up)); // too fast
        Shot();
        Assert.Equal(.4f, Stay("Draha", .4f, Vector3.up)); // a second's pause after a shot
        // Once 1.1 s have passed, the slowing applies again.
        EngineLoop.AdvanceClock(1.1f); EngineLoop.Frame();
        Assert.Equal(.28f, Stay("Draha", .4f, Vector3.up), 4);
    }
}
