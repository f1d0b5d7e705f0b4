/*
 * Menu UI controller kept as a singleton: it swaps the active main panel, tracks stacked pop-up
 * windows and handles the Escape key. Windows opened with ShowWindow form a stack, so a touch
 * outside the top window, or HideWindow, returns to the one beneath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Barebones.MasterServer;
using Barebones.Networking;
using Barebones.Logging;
using UnityEngine.SceneManagement;

public class LobbyPanelManager : MonoBehaviour
{
    public static LobbyPanelManager singleton;

    /// <summary>
    /// Also the starting active panel and the one ShowMenu returns to.
    /// </summary>
    public GameObject panels; // pre crafting a shop
    public GameObject panelParent;
    public DialogBoxUi dialogBox;
    public LoadingUi loading;

    private GameObject currentActivePanel;

    private RectTransform topWindow;
    /// <summary>
    /// Earlier windows; topWindow itself is never on the stack.
    /// </summary>
    private Stack<RectTransform> windows = new Stack<RectTransform>();

    void Awake ()
    {
        // A duplicate re-subscribes the existing singleton's dialog box and loading UI after
        // clearing their flags, then destroys itself.
        if (singleton != null)
        {
            Debug.LogWarning(GetType() + " | Awake() instancia singletonu uz existuje -> destroy");
            singleton.dialogBox.HasSubscribedToEvents = false;
            singleton.dialogBox.SubscribeToEvents();
            singleton.loading.HasSubscribedToEvents = false;
            singleton.loading.SubscribeToEvents();
            // Instancia singletonu uz existuje
            Destroy(gameObject);
            return;
        }

        // Priradenie singletonu
        singleton = this;

        // Zaregistrovanie eventu na shownutie message boxu
        dialogBox.SubscribeToEvents();
        loading.SubscribeToEvents();
    }

    void Start ()
    {
        currentActivePanel = panels;
    }

    void Update ()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape is handled only in scenes whose name contains "Menu".
            if (SceneManager.GetActiveScene().name.Contains("Menu"))
            {
                if (currentActivePanel == null)
                    return;
                
                // GameObject.Find returns only an active object, so Escape presses any close
                // button that is visible.
                GameObject go = GameObject.Find("CloseButton");
                if (go != null)
                {
                    go.GetComponent<Button>().onClick.Invoke();
                    return;
                }
                // On the main menu an interstitial is requested before the camera handler runs.
                if (Menu3DButton.currentPanel == Menu3DButton.Panel.MainMenu)
                    ReklamySkript.instance.ZobrazInterstitial();
                Kamera3DMenu.instance.NasapatHWButtonom();
            }
            
        }


        // Close windows
        if (topWindow != null && Input.touches.Length > 0 && Input.GetTouch(0).phase == TouchPhase.Began)
        {
            // If top window is open and it clicked outside hide it 
            if (topWindow.gameObject.activeSelf && !RectTransformUtility.RectangleContainsScreenPoint(topWindow, Input.touches[0].position))
            {
                HideWindow(topWindow);
            }
        }
    }

    /// <summary>
    /// Passing null only hides the current panel and leaves none active.
    /// </summary>
    public void SwitchPanelTo(GameObject panel)
    {
        if (currentActivePanel != null)
        {
            currentActivePanel.SetActive(false);
        }

        currentActivePanel = panel;
        if (panel != null)
        {
            panel.SetActive(true);
        }
    }

    public void ShowWindow(RectTransform window)
    {
        // The window's parent is what gets shown or hidden.
        window.parent.gameObject.SetActive(true);
        if (topWindow != null)
        {
            windows.Push(topWindow);
        }

        // Make it new top window
        topWindow = window;
    }

    public void HideWindow(RectTransform window)
    {
        // Pops the stack even if window is not the top one.
        window.parent.gameObject.SetActive(false);

        // Find next top window
        if (windows.Count > 0)
        {
            topWindow = windows.Pop();
        }
        else
        {
            topWindow = null;
        }
    }

    public void HideMenu ()
    {
        HidePanel(panels);
        ShopManager.singleton.Show(false);
    }
    public void ShowMenu()
    {
        // Hides whichever panel is current before restoring panels as current.
        HidePanel(currentActivePanel);
        currentActivePanel = panels;
        ShowPanel(currentActivePanel);
        ShowPanel(panels);
        ShopManager.singleton.Show(true);
    }

    public void ShowPanel (GameObject panel)
    {
        panel.SetActive(true);
    }
    public void HidePanel (GameObject panel)
    {
        panel.SetActive(false);
    }
}
