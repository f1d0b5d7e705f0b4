/*
 * Drives a 3D main-menu button. A click plays a sound and the press animation. The button's flag
 * fields and the shared currentPanel then pick one camera move and the new panel, and OnClick is
 * invoked last. A button that is not interactable ignores clicks and is drawn darker. A move to
 * the lobby waits in a coroutine until a suitable panel is current.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

// requires gameobjects to have Animation component and SphereCollider
public class Menu3DButton : MonoBehaviour, IPointerClickHandler {

    public enum Panel { MainMenu, Settings, Statistics, Shop, PlayMenu, Duel, Training, Servers, Lobby, Quit }

    /// <summary>
    /// Static, so every button shares one menu state; each transition checks it, so a button acts
    /// only from its expected panel.
    /// </summary>
    public static Panel currentPanel;

    public AudioClip buttonSound;

    /// <summary>
    /// These are transition flags: several may be set, but the else-if order in OnPointerClick runs
    /// only the first match.
    /// </summary>
    public bool settingsButton;
    public bool playButton;
    public bool playToMenu;
    public bool menuToShop;
    public bool settingsToMenu;
    public bool trainingToMenu;
    public bool playToTraining;
    public bool playToDuel;
    public bool menuToHs;
    public bool hSToMenu;
    public bool playToServers;
    public bool serversToPlay;
    public bool goToLobby;
    public bool quitToMenu;
    public bool exitGame;

    [Space]
    public UnityEvent OnClick;

    [SerializeField]
    private bool interactable = true;

    // defaultna biela farba v textoch tam kde je potrebne to ziskat. Potom uz sa z tejto farby vychadza pri potrebe zmeny farby
    private Color defaultColor = Color.white;

    /// <summary>
    /// Each button that becomes enabled resets the shared panel to MainMenu, even in the middle of
    /// navigation.
    /// </summary>
    public void OnEnable() {
        currentPanel = Panel.MainMenu;
    }

    void Start() {
        GetDefaultColor();

        SetInteractable(interactable);
    }

    public void VideoButtonClick() {

        Debug.Log("bukvicaaaa");
    }

  

    /// <summary>
    /// Clicks arrive through the EventSystem, which needs a physics raycaster on the camera to hit
    /// these 3D colliders.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
        // A button that is not interactable returns before the sound, the animation and OnClick.
        if (!interactable)
            return;

        // zvuk kliknutia
        AudioSource.PlayClipAtPoint(buttonSound, Camera.main.transform.position);

        // animacia stlacenia tlacidla
        gameObject.GetComponent<Animation>().Play();

        //trigger animacia na pohyb kamery medzi stvoricami
        if (settingsButton && currentPanel == Panel.MainMenu) {
            // Each branch calls the matching camera move on Kamera3DMenu and records the new
            // panel; some also prepare the content of the panel being entered.
            Kamera3DMenu.instance.PohniNaSettings();

            currentPanel = Panel.Settings;
           
        } else if (playButton && currentPanel == Panel.MainMenu) {
            Kamera3DMenu.instance.MenuToPlay();

            currentPanel = Panel.PlayMenu;
        } else if (playToMenu && currentPanel == Panel.PlayMenu) {
            Kamera3DMenu.instance.PlayToMenu();

            currentPanel = Panel.MainMenu;
        } else if (menuToShop && currentPanel == Panel.MainMenu) {
            Kamera3DMenu.instance.MenuToShop();

            currentPanel = Panel.Shop;
        } else if (settingsToMenu && currentPanel == Panel.Settings) {
            Kamera3DMenu.instance.SettingsToMenu();

            currentPanel = Panel.MainMenu;
        } else if (trainingToMenu && currentPanel == Panel.Training) {
            Kamera3DMenu.instance.TrainingToMenu();

            // Leaving Training lands on PlayMenu.
            currentPanel = Panel.PlayMenu;
        } else if (playToTraining && currentPanel == Panel.PlayMenu) {
            Kamera3DMenu.instance.PlayToTraining();

            currentPanel = Panel.Training;

            // Entering Training refreshes the hole buttons; Statistics and Servers do similar
            // setup below.
            HoleButtonOnEnable.HBOE.CustomOnEnable();
        } else if (playToDuel && currentPanel == Panel.PlayMenu) {
            Kamera3DMenu.instance.PlayToDuel();

            currentPanel = Panel.Duel;
        } else if (hSToMenu && currentPanel == Panel.Statistics) {
            Kamera3DMenu.instance.HSToMenu();

            currentPanel = Panel.MainMenu;
        } else if (menuToHs && currentPanel == Panel.MainMenu) {
            Kamera3DMenu.instance.MenuToHS();

            currentPanel = Panel.Statistics;

            StatisticsManager.instance.ZapnutiePanela();
        } else if (playToServers && currentPanel == Panel.PlayMenu) {
            Kamera3DMenu.instance.PlayToServers();

            currentPanel = Panel.Servers;

            ServerListUI.instance.ZapnutieRefresh();
        } else if (serversToPlay && currentPanel == Panel.Servers) {
            Kamera3DMenu.instance.ServersToPlay();

            currentPanel = Panel.PlayMenu;
        } else if (quitToMenu && currentPanel == Panel.Quit) {
            Kamera3DMenu.instance.QuitToMainMenu();

            currentPanel = Panel.MainMenu;
        } else if (exitGame) {
            Application.Quit();
        } else if (goToLobby) {
            PresunMaNaLobby();
        }


        // ak mame aj nejake (delegate) udalosti napojene, tak ich pustime (hlavne network client button)
        if (OnClick != null)
            OnClick.Invoke();
    }

    public void ShopBackClick() {
        // Moves the camera back only; currentPanel keeps its value here.
        Kamera3DMenu.instance.ShopToMenu();        
    }

    public void LobbyToPlay() {
        Kamera3DMenu.instance.LobbyToPlay();

        currentPanel = Panel.PlayMenu;
    }

    public void PresunMaNaLobby() {
        Debug.Log("presuvam sa na lobby");
        // The coroutine runs on this button, so deactivating its GameObject stops the wait.
        StartCoroutine(PockajNaStojatuPolohu());
        
    }

    /// <summary>
    /// Polls every 0.1 s with the camera animator disabled until the panel is one that can move to
    /// the lobby; from Quit it keeps looping and the animator stays off. From Lobby the move is
    /// started again, so it ends with the animator on.
    /// </summary>
    public System.Collections.IEnumerator PockajNaStojatuPolohu() {
        bool mam = false;
        while (!mam) {
            Kamera3DMenu.instance.animator.enabled = false;
            yield return new WaitForSeconds(0.1f);

            // Every panel except Quit qualifies, so the loop usually ends on the first check after
            // 0.1 s.
            if (currentPanel == Panel.Duel || currentPanel == Panel.MainMenu || currentPanel == Panel.PlayMenu ||
                 currentPanel == Panel.Servers || currentPanel == Panel.Settings || currentPanel == Panel.Shop ||
                 currentPanel == Panel.Statistics || currentPanel == Panel.Training || currentPanel == Panel.Lobby) {

                currentPanel = Panel.Lobby;
                Kamera3DMenu.instance.GoToLobbyPosition();
                mam = true;

            }
        }
    }

    public void SetInteractable(bool isInteractable) {
        interactable = isInteractable;

        // vyskusame text
        var textmesh = GetComponentInChildren<TextMesh>();
        // A TextMesh child takes priority; a sprite is tinted only when no TextMesh is found.
        if (textmesh != null) {
            // Text is dimmed to half brightness at 75% alpha, so white becomes (0.5, 0.5, 0.5,
            // 0.75).
            textmesh.GetComponent<MeshRenderer>().material.color = !isInteractable ?
                new Color(defaultColor.r * 0.5f, defaultColor.g * 0.5f, defaultColor.b * 0.5f, defaultColor.a * 0.75f)     : defaultColor;
        } else {
            // nemame textovy mesh, skusime teda spriteRenderer
            var spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            if (spriteRenderer != null) {
                // Sprites are dimmed harder, to a quarter, so white becomes (0.25, 0.25, 0.25,
                // 0.75).
                spriteRenderer.color = !isInteractable ?
               new Color(defaultColor.r * 0.25f, defaultColor.g * 0.25f, defaultColor.b * 0.25f, defaultColor.a * 0.75f) : defaultColor;
            }
        }
    }

    /// <summary>
    /// Must run before SetInteractable so the dimmed color comes from the real one, and Start calls
    /// them in that order. With neither a TextMesh nor a sprite, white stays the default.
    /// </summary>
    public void GetDefaultColor() {

        var textmesh = GetComponentInChildren<TextMesh>();
        if (textmesh != null) {
            defaultColor = textmesh.color;
        } else {
            // nemame textovy mesh, skusime teda spriteRenderer
            var spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            if (spriteRenderer != null) {
                defaultColor = spriteRenderer.color;
            }
        }
    }

    public void OnBackDuelClick() {

        MSFClientController.singleton.OnBackButtonDuelClick();
    }


    public void OnLobbyBackClick() {
        LobbyPlayerList.singleton.OnLeaveClick();
    }

    public bool GetInteractable()
    {
        return interactable;
    }

}
