/*
 * Drives the 3D menu camera. Each menu-to-menu move fires a named Animator trigger.
 * NasapatHWButtonom reads the static Menu3DButton.currentPanel, fires the reverse move and records
 * the panel it leads to. Moving to the lobby bypasses the Animator: GoToLobbyPosition turns it
 * off, and Update steers the transform until it reaches the lobby pose, then hands control back
 * and sets the panel to Lobby. The shop canvases only take clicks between MenuToShop and
 * ShopToMenu.
 */
using UnityEngine;

public class Kamera3DMenu : MonoBehaviour
{
    public static Kamera3DMenu instance;
    public AudioClip zvukKliknutia;
    public Canvas canvasBalls;
    public Canvas canvasTrails;

    public Vector3 poziciaLobbies;
    public Vector3 rotaciaLobbies;
    /// <summary>
    /// Both speeds are the largest step taken in one Update call, in world units and degrees. They
    /// are not multiplied by frame time, so they are per-frame amounts.
    /// </summary>
    public float rychlostPrePoziciu;
    public float rychlostPreRotaciu;

    public Animator animator;
    /// <summary>
    /// True while Update, not the Animator, is moving the camera toward the lobby pose.
    /// </summary>
    private bool goingToLobby = false;

    // Use this for initialization
    public void Awake()
    {
        // The lookup on this GameObject only runs when no Animator was assigned to the field.
        animator = animator ?? GetComponent<Animator>();
        // A later copy destroys its own GameObject, so instance keeps the first one.
        if (instance != null)
            GameObject.Destroy(gameObject);
        else
            instance = this;
    }

    /// <summary>
    /// Back-button handler. For most panels it fires the reverse camera move and sets currentPanel
    /// to the panel that move ends on.
    /// </summary>
    public void NasapatHWButtonom()
    {
        Debug.Log("voalnie metody hw button");
        // Duel and Lobby are handed to their own handlers, which go back to the play menu.
        if (Menu3DButton.currentPanel == Menu3DButton.Panel.Duel)
        {
            MSFClientController.singleton.OnBackButtonDuelClick();
        }
        else if (Menu3DButton.currentPanel == Menu3DButton.Panel.Lobby)
            LobbyPlayerList.singleton.OnBackClick();
        else if (Menu3DButton.currentPanel == Menu3DButton.Panel.PlayMenu)
        {
            Kamera3DMenu.instance.PlayToMenu();
            Menu3DButton.currentPanel = Menu3DButton.Panel.MainMenu;
        }
        else if (Menu3DButton.currentPanel == Menu3DButton.Panel.Servers)
        {
            Kamera3DMenu.instance.ServersToPlay();
            Menu3DButton.currentPanel = Menu3DButton.Panel.PlayMenu;
        }
        else if (Menu3DButton.currentPanel == Menu3DButton.Panel.Settings)
        {
            Kamera3DMenu.instance.SettingsToMenu();
            Menu3DButton.currentPanel = Menu3DButton.Panel.MainMenu;
        }
        else if (Menu3DButton.currentPanel == Menu3DButton.Panel.Shop)
        {
            Kamera3DMenu.instance.ShopToMenu();
            Menu3DButton.currentPanel = Menu3DButton.Panel.MainMenu;
        }
        else if (Menu3DButton.currentPanel == Menu3DButton.Panel.Statistics)
        {
            Kamera3DMenu.instance.HSToMenu();
            Menu3DButton.currentPanel = Menu3DButton.Panel.MainMenu;
        }
        else if (Menu3DButton.currentPanel == Menu3DButton.Panel.Training)
        {
            Kamera3DMenu.instance.TrainingToMenu();
            Menu3DButton.currentPanel = Menu3DButton.Panel.PlayMenu;
        }
        else if (Menu3DButton.currentPanel == Menu3DButton.Panel.MainMenu)
        {
            // On the main menu, back shows an interstitial and opens the quit panel. A second back
            // from Quit returns to the main menu.
            ReklamySkript.instance.ZobrazInterstitial();
            Kamera3DMenu.instance.MainMenuToQuit();
            Menu3DButton.currentPanel = Menu3DButton.Panel.Quit;
        }
        else if (Menu3DButton.currentPanel == Menu3DButton.Panel.Quit)
        {
            Kamera3DMenu.instance.QuitToMainMenu();
            Menu3DButton.currentPanel = Menu3DButton.Panel.MainMenu;
        }
    }

    public void OnEnable()
    {
        // The ball and trail canvases start with clicks off. MenuToShop turns them on and
        // ShopToMenu turns them off again.
        canvasBalls.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false;
        canvasTrails.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false;
    }

    public void Update()
    {
        if (goingToLobby)
        {
            // Each frame moves at most rychlostPrePoziciu. For example, a distance of 3 with a
            // step of 0.5 takes six frames.
            if (Vector3.Distance(transform.position, poziciaLobbies) >= 0.1f)
                transform.position = Vector3.MoveTowards(transform.position, poziciaLobbies, rychlostPrePoziciu);
            // Same approach for rotation, at most rychlostPreRotaciu degrees per frame.
            if (Quaternion.Angle(transform.rotation, Quaternion.Euler(rotaciaLobbies)) >= 0.1f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(rotaciaLobbies), rychlostPreRotaciu);
            // Once position and angle are both within 0.1, the loop stops. The Animator is put
            // straight into lobbyIdle with a zero-length crossfade and switched back on, and the
            // panel becomes Lobby.
            if (Vector3.Distance(transform.position, poziciaLobbies) < 0.1f && Quaternion.Angle(transform.rotation, Quaternion.Euler(rotaciaLobbies)) < 0.1f)
            {
                goingToLobby = false;
                animator.CrossFade("lobbyIdle", 0);
                animator.enabled = true;
                Menu3DButton.currentPanel = Menu3DButton.Panel.Lobby;
            }
        }
    }

    public void PrehrajZvukKliknutia()
    {
        AudioSource.PlayClipAtPoint(zvukKliknutia, transform.position);
    }

    public void PohniNaSettings()
    {
        animator.SetTrigger("pohniNaSettings");
    }

    public void SettingsToMenu()
    {
        animator.SetTrigger("settingsToMenu");
    }

    public void MenuToPlay()
    {
        animator.SetTrigger("menuToPlay");
    }

    public void PlayToMenu()
    {
        animator.SetTrigger("playToMenu");
    }

    public void MenuToShop()
    {
        animator.SetTrigger("menuToShop");
        canvasBalls.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = true;
        canvasTrails.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = true;
    }

    public void ShopToMenu()
    {
        Menu3DButton.currentPanel = Menu3DButton.Panel.MainMenu;
        animator.SetTrigger("shopToMenu");
        canvasBalls.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false;
        canvasTrails.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false;
    }

    public void TrainingToMenu()
    {
        animator.SetTrigger("trainingToMenu");
    }

    public void PlayToTraining()
    {
        animator.SetTrigger("playToTraining");
    }

    public void PlayToDuel()
    {
        animator.SetTrigger("playToDuel");
    }

    public void DuelToPlay()
    {
        animator.SetTrigger("duelToPlay");
    }

    public void HSToMenu()
    {
        animator.SetTrigger("HSToMenu");
    }

    public void MenuToHS()
    {
        animator.SetTrigger("menuToHS");
    }

    public void PlayToServers()
    {
        animator.SetTrigger("playToServers");
    }

    public void ServersToPlay()
    {
        animator.SetTrigger("serversToPlay");
    }

    public void LobbyToPlay()
    {
        animator.SetTrigger("lobbyToPlay");
    }

    public void MainMenuToQuit()
    {
        animator.SetTrigger("menuToQuit");
    }

    public void QuitToMainMenu()
    {
        animator.SetTrigger("quitToMenu");
    }

    public void GoToLobbyPosition()
    {
        // The Animator is switched off so it does not drive the transform while Update moves it.
        // Update switches it back on when the camera arrives.
        animator.enabled = false;
        goingToLobby = true;
    }

    public void GoToMainMenuPosition()
    {
        // The trigger is skipped when already on the main menu, so repeated calls do not fire it
        // again.
        if (Menu3DButton.currentPanel != Menu3DButton.Panel.MainMenu)
        {
            animator.SetTrigger("disconnectToMenu");
            Menu3DButton.currentPanel = Menu3DButton.Panel.MainMenu;
        }
    }
}
