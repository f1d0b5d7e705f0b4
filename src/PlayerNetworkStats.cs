/*
 * Keeps one golf player's networked state: name, ball and trail look, current hole, and per-hole
 * stroke and score lists, each 19 entries long with slot 18 holding the running total. The local
 * player's client sets values through Commands. The server writes the SyncVars and SyncLists, and
 * hooks and ClientRpcs then refresh the HUD, the ball material and this player's scoreboard row on
 * clients. Start must run first: it creates the scoreboard row and asks the server to fill both
 * lists. All later index reads on the lists rely on that fill. Each stroke or score change adjusts
 * slot 18 by the difference, and CmdFindScorePosition then re-sorts the row among its siblings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public partial class PlayerNetworkStats : NetworkBehaviour
{
    public TextMesh playerNameText;
    public GameObject ball;
    /// <summary>
    /// Resolved lazily in UpdateActualStrokeText when Start skipped it on a server that has no
    /// MSFClientController.
    /// </summary>
    [HideInInspector] public Text actualStrokesText;
    [SyncVar(hook = "OnPlayerNameChanged")] public string playerName;
    [SyncVar(hook = "ClientUpdateBall")] public int ballIndex;
    [SyncVar(hook = "ClientUpdateTrail")] public int trailIndex;
    private readonly Color localColor = Color.white;
    [SyncVar(hook = "OnHoleIndexChanged")]
    public int actualHoleIndex;
    /// <summary>
    /// Filled with 19 zeros by CmdStrokeListCreate. Indices 0-17 are holes and 18 is their sum; a
    /// hole that hit the stroke limit is stored negative.
    /// </summary>
    public SyncListInt totalStrokes = new SyncListInt();
    /// <summary>
    /// Same 19-slot layout as totalStrokes, with fruit points per hole and their sum in slot 18.
    /// </summary>
    public SyncListInt totalScore = new SyncListInt();
    public GameObject playerScoreBoardPrefab;
    [HideInInspector]
    public GameObject playerScoreBoard;
    [HideInInspector]
    public GameObject playersScoreBoardParent;
    public int currentLevel;
    public bool isSpectated;

    /// <summary>
    /// The SyncVars are set here so the local copy is right at once, then sent by Command, because
    /// SyncVar changes only flow from server to clients.
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        if (!isLocalPlayer) return;
        // With a master-server connection the account username is used; otherwise the locally
        // stored name.
        if (Barebones.MasterServer.Msf.Connection.IsConnected)
            playerName = Barebones.MasterServer.Msf.Client.Auth.AccountInfo.Username;
        else playerName = ReklamySkript.uzivatelskeMeno; //local
        CmdPlayerNameUpdate(playerName);
        ballIndex = LobbyInfo.myBallIndex;
        trailIndex = LobbyInfo.myTrailIndex;
        CmdUpdateBall(ballIndex);
        CmdUpdateTrail(trailIndex);
    }

    private void Start()
    {
        // The GUI stroke text is skipped when this instance is the server and no
        // MSFClientController exists.
        if (!(UnetNetworkManager.sSingleton.isServer && MSFClientController.singleton == null))
            actualStrokesText = GUIReferences.strokeText.GetComponent<Text>();
        playersScoreBoardParent = References.playersScoreBoardParent;
        totalStrokes.Callback = OnStrokeChanged;
        totalScore.Callback = OnScoreChanged;
        // The hooks are called by hand so that values already synced at spawn are applied to the
        // name label, ball and trail.
        OnPlayerNameChanged(playerName);
        ClientUpdateBall(ballIndex);
        ClientUpdateTrail(trailIndex);
        CreatePlayerScoreBoardInstance();
        // Only the owning client colours its row and asks the server to build the stroke and score
        // lists.
        if (!isLocalPlayer) return;
        ChangeScoreboardTextColor();
        CreateStrokeList();
        CmdScoreListCreate();
    }

    [ClientRpc]
    public void RpcSetLevelAndStartHole(int level, int startHole, bool isRandomObjects)
    {
        currentLevel = level;
        if (isLocalPlayer)
        {
            // startHole is 1-based; the server keeps a 0-based index and rejects values outside
            // 0-17.
            CmdChangeActualHoleOnServer(startHole - 1);
            UpdateHoleText();
        }
    }

    private void ChangeScoreboardTextColor()
    {
        // The row's header text, every hole cell and every score cell are recoloured with
        // localColor.
        var holesParentTransform = playerScoreBoard.GetComponent<ScoreBoardReferences>().holesParentTransform;
        var scoreParentTransform = playerScoreBoard.GetComponent<ScoreBoardReferences>().scoreParentTransform;
        playerScoreBoard.transform.GetChild(0).GetChild(0).GetComponent<Text>().color = localColor;
        for (var i = 0; i < holesParentTransform.childCount; i++)
            holesParentTransform.GetChild(i).GetChild(0).GetComponent<Text>().color = localColor;
        for (var i = 0; i < scoreParentTransform.childCount; i++)
            scoreParentTransform.GetChild(i).GetChild(0).GetComponent<Text>().color = localColor;
    }

    private void CreatePlayerScoreBoardInstance()
    {
        playerScoreBoard = Instantiate(playerScoreBoardPrefab);
        playerScoreBoard.transform.SetParent(playersScoreBoardParent.transform, false);
        // The row is named after playerName as it stands in Start; OnPlayerNameChanged later
        // updates only the label text.
        playerScoreBoard.name = playerName + "ScoreBoard";
        playerScoreBoard.transform.Find("PlayerName").Find("PlayerNameText").GetComponent<Text>().text = playerName;
    }

    #region stroke funtions
    
    public void AddOneStrokeOnActualLevel()
    {
        // Reads the current hole's count and sends count+1; the server applies the stroke limit
        // and fixes the total.
        CmdUpdateStrokeOnActualLevel(totalStrokes[actualHoleIndex] + 1);
    }
    private void ResetStrokesOnActualLevel()
    {
        CmdUpdateStrokeOnIndex(actualHoleIndex, 0); // the total keeps the other holes
        UpdateActualStrokeText(totalStrokes[actualHoleIndex].ToString());
        // Child 18 of the holes parent is the total cell, matching slot 18 of totalStrokes.
        playerScoreBoard.GetComponent<ScoreBoardReferences>().holesParentTransform.GetChild(actualHoleIndex).GetChild(0)
            .GetComponent<Text>().text = totalStrokes[actualHoleIndex].ToString();
        playerScoreBoard.GetComponent<ScoreBoardReferences>().holesParentTransform.GetChild(18).GetChild(0)
            .GetComponent<Text>().text = totalStrokes[18].ToString();
    }

    public void UpdateActualStrokeText(string text)
    {
        // Fetched here when Start skipped it, so callers such as SetSpectated do not meet a null
        // reference.
        if (actualStrokesText == null) actualStrokesText = GUIReferences.strokeText.GetComponent<Text>();
        actualStrokesText.text = text;
    }

    private void CreateStrokeList()
    {
        CmdStrokeListCreate();
    }
    #endregion

    #region Commands

    private void OnPlayerNameChanged(string name)
    {
        // As a SyncVar hook it must store the value itself so that playerName matches the synced
        // state.
        playerName = name;
        playerNameText.text = name;
        gameObject.name = name;
        // The scoreboard row may not exist yet when the hook fires before Start.
        if (playerScoreBoard != null)
            playerScoreBoard.transform.Find("PlayerName").Find("PlayerNameText").GetComponent<Text>().text =
                playerName;
    }

    [Command]
    public void CmdPlayerNameUpdate(string name)
    {
        playerName = name;
    }

    [Command]
    private void CmdStrokeListCreate()
    {
        // Adds 19 entries: 18 holes plus the total at 18. A second call would append 19 more and
        // leave slot 18 as the first total.
        for (var i = 0; i < 19; i++)
            totalStrokes.Add(0);
    }
    
    [Command]
    private void CmdScoreListCreate()
    {
        for (var i = 0; i < 19; i++)
            totalScore.Add(0);
    }

    private void UpdateScoreboardHolesOnServer(int index)
    {
        var holesParentTransform = playerScoreBoard.GetComponent<ScoreBoardReferences>().holesParentTransform;
        // Mathf.Abs shows a capped hole as its positive count, so -7 reads 7.
        holesParentTransform.GetChild(index).GetChild(0).GetComponent<Text>().text =
            Mathf.Abs(totalStrokes[index]).ToString();
        holesParentTransform.GetChild(18).GetChild(0).GetComponent<Text>().text = totalStrokes[18].ToString();
    }

    private void UpdateScoreboardScoresOnServer(int index)
    {
        var scoreParentTransform = playerScoreBoard.GetComponent<ScoreBoardReferences>().scoreParentTransform;
        scoreParentTransform.GetChild(index).GetChild(0).GetComponent<Text>().text = Mathf.Abs(totalScore[index])
            .ToString();
        scoreParentTransform.GetChild(18).GetChild(0).GetComponent<Text>().text = totalScore[18].ToString();
    }
    
    [Command]
    public void CmdUpdateStrokeOnIndex(int index, int value)
    {
        // Out-of-range indices are dropped, which also covers a list that is not yet filled.
        if (index < 0 || index >= totalStrokes.Count) return;
        var maxStrokesPlusOne = RoundManager.singleton.maxStrokesPerRound + 1;
        // Reaching the limit caps the hole. With maxStrokesPerRound 6, stored 5 and value 6, the
        // total gains 7-5=2 and the hole becomes -7. Slot 18 itself is never capped.
        if (index != 18 && value >= RoundManager.singleton.maxStrokesPerRound)
        {
            totalStrokes[18] += maxStrokesPlusOne - totalStrokes[index];
            value = -(RoundManager.singleton.maxStrokesPerRound + 1);
        }
        else
            totalStrokes[18] += value - Mathf.Abs(totalStrokes[index]); // the stroke limit is kept negative

        totalStrokes[index] = value;
        UpdateScoreboardHolesOnServer(index);
    }
    
    [Command]
    public void CmdUpdateStrokeOnActualLevel(int value)
    {
        var maxStrokesPlusOne = RoundManager.singleton.maxStrokesPerRound + 1;
        // Same cap as CmdUpdateStrokeOnIndex, but the old hole value is subtracted as stored,
        // without Mathf.Abs.
        if (value >= RoundManager.singleton.maxStrokesPerRound)
        {
            totalStrokes[18] += maxStrokesPlusOne - totalStrokes[actualHoleIndex];
            value = -maxStrokesPlusOne;
        }
        else
            totalStrokes[18] += value - totalStrokes[actualHoleIndex];

        totalStrokes[actualHoleIndex] = value;
        UpdateScoreboardHolesOnServer(actualHoleIndex);
    }

    [Command]
    public void CmdSetMaxStrokesOnActualLevel()
    {
        var maxStrokesPlusOne = RoundManager.singleton.maxStrokesPerRound + 1;
        // Mathf.Abs makes the delta correct even when the hole is already capped. With a cap of 7
        // and a stored -7, the total gains 0.
        totalStrokes[18] += maxStrokesPlusOne - Mathf.Abs(totalStrokes[actualHoleIndex]);
        totalStrokes[actualHoleIndex] = -maxStrokesPlusOne;
        UpdateScoreboardHolesOnServer(actualHoleIndex);
    }

    private IEnumerator WaitForStrokeEnd()
    {
        // Runs on the owning client. It waits until the ball settles, then records the hole as
        // failed at the stroke limit.
        var rb = ball.GetComponent<Rigidbody>();
        Debug.LogWarning("cakam konstantny cas na to kym sa pohne lopticka - mozno vypnut controls");
        // Aiming is turned off so no new stroke can start while waiting.
        gameObject.GetComponentInChildren<ClickRenderLineScript>().enabled = false;
        // The 0.2 s pause lets the ball pick up speed; without it the speed check could pass at
        // once while the ball is still at rest.
        yield return new WaitForSeconds(.2f);
        while (rb.velocity.magnitude >= .2)
            yield return null;
        // The hole's score is zeroed and its strokes set to the cap before the server is told the
        // round is complete.
        CmdUpdateScoreOnActualLevel(0);
        CmdSetMaxStrokesOnActualLevel();
        GetComponent<PlayerNetworkManager>().CmdProvideRoundCompletedToServer(true);
        // Entry 6 of vypisy is shown here; HoleEnd uses entries 0-5.
        var vypis = GUIReferences.vypisy[6];
        vypis.transform.parent.gameObject.SetActive(true);
        vypis.SetActive(true);
        vypis.GetComponent<Animator>().SetTrigger("Show");
        StartCoroutine("VypniGO", vypis);
    }

    [Command]
    public void CmdSetScoreboardCompleted(bool completed)
    {
        RpcSetScoreboardCompleted(completed);
    }

    [ClientRpc]
    public void RpcSetScoreboardCompleted(bool completed)
    {
        // Bold marks a hole that is not completed. The cell is chosen by this client's copy of
        // actualHoleIndex.
        playerScoreBoard.GetComponent<ScoreBoardReferences>().holesParentTransform.GetChild(actualHoleIndex).GetChild(0)
            .GetComponent<Text>().fontStyle = !completed ? FontStyle.Bold : FontStyle.Normal;
    }

    [Command]

    public void CmdChangeActualHoleOnServer(int hole)
    {
        // Only holes 0-17 are valid; 18 is the total slot.
        if (hole < 0 || hole >= 18) return;
        actualHoleIndex = hole;
    }

    [Client]
    private void OnHoleIndexChanged(int holeIndex)
    {
        // Stored by hand because the hook replaces the automatic assignment; the HUD hole label
        // then follows.
        actualHoleIndex = holeIndex;
        UpdateHoleText();
    }

    [ClientCallback]
    public void FruitHited()
    {
        if (!isLocalPlayer) return;
        // Each fruit adds 40 to the current hole's score, e.g. 40 becomes 80, and the server adds
        // the same 40 to slot 18.
        CmdUpdateScoreOnActualLevel(totalScore[actualHoleIndex] + 40);
    }
    
    private void ResetFruitsOnActualLevel()
    {
        CmdUpdateScoreOnActualLevel(0); // the total keeps the other holes
        playerScoreBoard.GetComponent<ScoreBoardReferences>().scoreParentTransform.GetChild(actualHoleIndex).GetChild(0)
            .GetComponent<Text>().text = totalScore[actualHoleIndex].ToString();
    }
    
    [Command]
    public void CmdUpdateScoreOnActualLevel(int value)
    {
        // Adds the difference to the total. Replacing 80 with 0 lowers slot 18 by 80.
        totalScore[18] += value - totalScore[actualHoleIndex];
        totalScore[actualHoleIndex] = value;
        UpdateScoreboardScoresOnServer(actualHoleIndex);
    }
    
    [Command]
    public void CmdUpdateScoreOnIndex(int index, int value)
    {
        // Same range check as CmdUpdateStrokeOnIndex, and the same fix of the total.
        if (index < 0 || index >= totalScore.Count) return;
        totalScore[18] += value - totalScore[index];
        totalScore[index] = value;
        UpdateScoreboardScoresOnServer(index);
    }

    [Command]
    public void CmdUpdateBall(int index)
    {
        ballIndex = index;
    }

    [Command]
    public void CmdUpdateTrail(int index)
    {
        trailIndex = index;
    }

    [ClientCallback]
    private void ClientUpdateBall(int index)
    {
        ballIndex = index;
        // Only the field is stored on a server with no MSFClientController, where no ball visuals
        // are drawn.
        if (UnetNetworkManager.sSingleton.isServer && MSFClientController.singleton == null) return;
        // The texture suffix is the randomObjectIndex from PlayerNetworkManager, not the ball
        // index.
        ChangeTextureForObject(GetComponent<PlayerNetworkManager>().randomObjectIndex);
    }

    public void SetSpectated(bool spectated)
    {
        isSpectated = spectated;
        // Mathf.Abs keeps a capped hole from showing as a negative count.
        UpdateActualStrokeText(Mathf.Abs(totalStrokes[actualHoleIndex]).ToString());
    }

    public void ChangeTextureForObject(int index)
    {
        if (UnetNetworkManager.sSingleton.isServer && MSFClientController.singleton == null) return;
        // An out-of-range ballIndex, such as before the shop list is built, leaves the material
        // unchanged.
        if (ballIndex < 0 || ballIndex >= ShopManager.singleton.ballsParent.transform.childCount) return;
        var ballName = ShopManager.singleton.ballsParent.transform.GetChild(ballIndex).GetComponent<ShopElementsInit>()
            .stringName;
        Texture texture = null;
        // These plain-colour balls use no texture and get their look only from the colour below.
        // Other balls load "playerTextures/" + name + index, so ball "x" with index 3 loads
        // "playerTextures/x3".
        if (ballName == "defaultBall" || ballName == "colorBallRed" || ballName == "colorBallBlue" ||
            ballName == "colorBallGreen" || ballName == "colorBallPurple" || ballName == "colorBallYellow")
            texture = null;
        else
            texture = Resources.Load("playerTextures/" + ballName + index, typeof(Texture)) as Texture;
        var ballRenderer = ball.GetComponent<MeshRenderer>();
        // Reading Renderer.material gives this renderer its own material instance, so other balls
        // keep their look.
        var mat = ballRenderer.material;
        mat.mainTexture = texture;
        mat.color = ShopManager.singleton.ballsParent.transform.GetChild(ballIndex).GetComponent<InfoTextureColor>()
            .color;
    }

    [ClientCallback]
    private void ClientUpdateTrail(int index)
    {
        trailIndex = index;
        if (UnetNetworkManager.sSingleton.isServer && MSFClientController.singleton == null) return;
        // Out-of-range indices leave the trail unchanged; otherwise colour and texture come from
        // the trail's InfoTextureColor.
        if (trailIndex < 0 || trailIndex >= ShopManager.singleton.trailsParent.transform.childCount) return;
        var trailRenderer = ball.GetComponent<TrailRenderer>();
        trailRenderer.material.color = ShopManager.singleton.trailsParent.transform.GetChild(trailIndex)
            .GetComponent<InfoTextureColor>().color;
        trailRenderer.material.mainTexture = ShopManager.singleton.trailsParent.transform.GetChild(trailIndex)
            .GetComponent<InfoTextureColor>().texture;
    }

    public int GetActualStrokes()
    {
        // Returns the raw value, which is negative once the hole is capped.
        return totalStrokes[actualHoleIndex];
    }
   
    [Command]
    public void CmdFindScorePosition()
    {
        var stopLoop = false;
        // Sorting reads other players' totals from the text of their scoreboard cells, not from
        // their lists. A total of 0 counts as not yet played and always ranks behind.
        var newIndex = playerScoreBoard.transform.GetSiblingIndex();
        var index = playerScoreBoard.transform.GetSiblingIndex();
        index--;
        var score = 0;
        // Moves the row up while the row above has a higher total or 0. Own total 10, above 12
        // then 9: stops at the 9, one place up.
        while (index >= 0 && (totalStrokes[18] < (score = int.Parse(playersScoreBoardParent.transform.GetChild(index).GetComponent<ScoreBoardReferences>().holesParentTransform.GetChild(18).GetChild(0).GetComponent<Text>().text)) || score == 0))
        {
            newIndex = index;
            index--;
            stopLoop = true;
        }

        // The row moves down only when it did not move up, past rows with a lower nonzero total.
        if (!stopLoop)
        {
            index = playerScoreBoard.transform.GetSiblingIndex();
            index++;
            while (index < playersScoreBoardParent.transform.childCount && totalStrokes[18] > (score = int.Parse(playersScoreBoardParent.transform.GetChild(index).GetComponent<ScoreBoardReferences>().holesParentTransform.GetChild(18).GetChild(0).GetComponent<Text>().text)) && score != 0)
            {
                newIndex = index;
                index++;
            }
        }
        
        index = playerScoreBoard.transform.GetSiblingIndex();

        // On equal stroke totals, a higher fruit score places the row earlier.
        if (stopLoop) //is before
        {
            index--;
            while (index >= 0 && totalStrokes[18] == int.Parse(playersScoreBoardParent.transform.GetChild(index).GetComponent<ScoreBoardReferences>().holesParentTransform.GetChild(18).GetChild(0).GetComponent<Text>().text) && totalScore[18] > int.Parse(playersScoreBoardParent.transform.GetChild(index).GetComponent<ScoreBoardReferences>().scoreParentTransform.GetChild(18).GetChild(0).GetComponent<Text>().text))
            {
                newIndex = index;
                index--;
            }
        }
        else //is After
        {
            index++;
            while (index < playersScoreBoardParent.transform.childCount && totalStrokes[18] == int.Parse(playersScoreBoardParent.transform.GetChild(index).GetComponent<ScoreBoardReferences>().holesParentTransform.GetChild(18).GetChild(0).GetComponent<Text>().text) && totalScore[18] < int.Parse(playersScoreBoardParent.transform.GetChild(index).GetComponent<ScoreBoardReferences>().scoreParentTransform.GetChild(18).GetChild(0).GetComponent<Text>().text))
            {
                newIndex = index;
                index++;
            }
            // The row has moved neither up nor down by strokes, so ties above are checked as well.
            index = playerScoreBoard.transform.GetSiblingIndex();
            index--;
            while (index >= 0 && totalStrokes[18] == int.Parse(playersScoreBoardParent.transform.GetChild(index).GetComponent<ScoreBoardReferences>().holesParentTransform.GetChild(18).GetChild(0).GetComponent<Text>().text) && totalScore[18] > int.Parse(playersScoreBoardParent.transform.GetChild(index).GetComponent<ScoreBoardReferences>().scoreParentTransform.GetChild(18).GetChild(0).GetComponent<Text>().text))
            {
                newIndex = index;
                index--;
            }
        }

        // The server moves its own copy, then each client moves its copy by the same sibling
        // index.
        playerScoreBoard.transform.SetSiblingIndex(newIndex);
        RpcSetScoreboardSiblingIndex(newIndex);
    }

    [ClientRpc]
    public void RpcSetScoreboardSiblingIndex(int index)
    {
        playerScoreBoard.transform.SetSiblingIndex(index);
    }
    #endregion

    public void HoleEnd()
    {
        // A finished hole stops the wait for the stroke limit.
        StopCoroutine("WaitForStrokeEnd");
        // Difference between the strokes and LevelPairs.levelPairs for this level and hole.
        // Differences from -2 to +2 map to vypisy 0-4: 2 strokes against 3 gives -1, entry 1. A
        // one-stroke hole uses entry 5, and any other difference shows nothing.
        var vypis = totalStrokes[actualHoleIndex] - LevelPairs.levelPairs[currentLevel, actualHoleIndex];
        if (Mathf.Abs(vypis) > 2 && totalStrokes[actualHoleIndex] != 1) return;
        GameObject go;
        if (totalStrokes[actualHoleIndex] != 1)
            go = GUIReferences.vypisy[vypis + 2];
        else go = GUIReferences.vypisy[5];
        go.transform.parent.gameObject.SetActive(true);
        go.SetActive(true);
        go.GetComponent<Animator>().SetTrigger("Show");
        // Started by name so the same coroutine hides the message after its animation.
        StartCoroutine("VypniGO", go);
    }

    public IEnumerator VypniGO(GameObject go)
    {
        var anim = go.GetComponent<Animator>();
        // Waits for the length of the current state on layer 0, after the Show trigger was set.
        yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);
        go.SetActive(false);
        go.transform.parent.gameObject.SetActive(false);
    }

    public void UpdateHoleText()
    {
        GUIReferences.holeText.text = "Hole " + (actualHoleIndex + 1);
    }

    public void UpdateHoleText(string text)
    {
        GUIReferences.holeText.text = text;
    }

    internal void RestartHole()
    {
        // Resets both values through Commands. The cells written right after these calls show the
        // list values as they stand at that moment.
        ResetStrokesOnActualLevel();
        ResetFruitsOnActualLevel();
        var holesParentTransform = playerScoreBoard.GetComponent<ScoreBoardReferences>().holesParentTransform;
        holesParentTransform.GetChild(actualHoleIndex).GetChild(0).GetComponent<Text>().color = localColor;
    }

    private void OutOfTimeVypis()
    {
        GUIReferences.vypisOutOfTime.transform.parent.gameObject.SetActive(true);
        GUIReferences.vypisOutOfTime.SetActive(true);
    }

    private void OnDestroy()
    {
        // The scoreboard row lives under a shared parent, so it is removed with the player.
        Destroy(playerScoreBoard);
    }
}
