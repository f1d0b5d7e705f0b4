// Stand-in for the Barebones master-server framework (UI): the dialog box and the loading panel, shown on Msf events.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Barebones.MasterServer
{
    public class DialogBoxData
    {
        public string Message, Button1Text = "Close", Button2Text, Button3Text;
        public Action Button1Action, Button2Action, Button3Action;
        public Action<string> InputAction;
        public bool ShowInput, ShowCloseButton = true;

        public static DialogBoxData CreateError(string message) => new DialogBoxData { Message = message };
        public static DialogBoxData CreateInfo(string message) => new DialogBoxData { Message = message };

        public static DialogBoxData CreateErrorWithCallback(string message, string button1, Action action1, string button2 = null, Action action2 = null,
            bool showCloseButton = true, string button3 = null, Action action3 = null) => new DialogBoxData
        {
            Message = message, Button1Text = button1, Button1Action = action1, Button2Text = button2, Button2Action = action2,
            ShowCloseButton = showCloseButton, Button3Text = button3, Button3Action = action3
        };

        /// Button 1 hands the typed text to onComplete; button 2 closes.
        public static DialogBoxData CreateTextInput(string message, Action<string> onComplete, string buttonText = "OK")
            => new DialogBoxData { Message = message, ShowInput = true, InputAction = onComplete, Button1Text = buttonText, Button2Text = "Close" };
    }

    /// Shows Msf.EventNames.ShowDialogBox data one at a time (later ones wait). The scene wires Panel, Text, the three
    /// buttons with their labels, Input and CloseButton (a GameObject named "CloseButton", active while a dialog is open).
    public class DialogBoxUi : MonoBehaviour
    {
        public GameObject Panel;
        public Text Text, Button1Text, Button2Text, Button3Text;
        public Button Button1, Button2, Button3, CloseButton;
        public InputField Input;
        public bool HasSubscribedToEvents;
        readonly Queue<DialogBoxData> waiting = new Queue<DialogBoxData>();
        public DialogBoxData Current { get; private set; }
        public bool IsOpen => Current != null;

        void Awake()
        {
            Button1.onClick.AddListener(() => Click(1));
            Button2.onClick.AddListener(() => Click(2));
            Button3.onClick.AddListener(() => Click(3));
            CloseButton.onClick.AddListener(Close);
            SubscribeToEvents();
            if (Current == null) Panel.SetActive(false);
        }

        public void SubscribeToEvents()
        {
            if (HasSubscribedToEvents) return;
            HasSubscribedToEvents = true;
            Msf.Events.Subscribe(Msf.EventNames.ShowDialogBox, OnEvent);
        }

        void OnDestroy() => Msf.Events.Unsubscribe(Msf.EventNames.ShowDialogBox, OnEvent);

        void OnEvent(EventsChannel.Promise promise, object data)
        {
            var d = (DialogBoxData)data;
            Debug.Log("Dialog: " + d.Message);
            if (Current != null) waiting.Enqueue(d); else Show(d);
        }

        void Show(DialogBoxData d)
        {
            Current = d;
            Panel.SetActive(true);
            Text.text = d.Message;
            Set(Button1, Button1Text, d.Button1Text);
            Set(Button2, Button2Text, d.Button2Text);
            Set(Button3, Button3Text, d.Button3Text);
            CloseButton.gameObject.SetActive(d.ShowCloseButton);
            Input.gameObject.SetActive(d.ShowInput);
            Input.text = "";
        }

        static void Set(Button b, Text label, string text)
        {
            b.gameObject.SetActive(text != null);
            label.text = text;
        }

        /// Closes the dialog (the next waiting one shows) and runs the button's callback.
        public void Click(int button)
        {
            var d = Current;
            if (d == null) return;
            var typed = Input.text;
            Close();
            if (button == 1 && d.ShowInput) d.InputAction?.Invoke(typed);
            else (button == 1 ? d.Button1Action : button == 2 ? d.Button2Action : d.Button3Action)?.Invoke();
        }

        public void Close()
        {
            Current = null;
            Panel.SetActive(false);
            if (waiting.Count > 0) Show(waiting.Dequeue());
        }
    }

    /// Shows the text of the newest unfinished Msf.EventNames.ShowLoading promise; hides when all are finished.
    public class LoadingUi : MonoBehaviour
    {
        public GameObject Panel;
        public Text Text;
        public bool HasSubscribedToEvents;
        readonly List<(EventsChannel.Promise p, string text)> open = new List<(EventsChannel.Promise, string)>();
        public bool IsOpen => open.Count > 0;

        void Awake()
        {
            SubscribeToEvents();
            Refresh();
        }

        public void SubscribeToEvents()
        {
            if (HasSubscribedToEvents) return;
            HasSubscribedToEvents = true;
            Msf.Events.Subscribe(Msf.EventNames.ShowLoading, OnEvent);
        }

        void OnDestroy() => Msf.Events.Unsubscribe(Msf.EventNames.ShowLoading, OnEvent);

        void OnEvent(EventsChannel.Promise promise, object data)
        {
            if (promise == null || promise.IsFinished) return;
            var entry = (promise, data as string);
            Debug.Log("Loading: " + entry.Item2);
            open.Add(entry);
            promise.Subscribe(() => { open.Remove(entry); Refresh(); });
            Refresh();
        }

        void Refresh()
        {
            Panel.SetActive(open.Count > 0);
            if (open.Count > 0) Text.text = open[open.Count - 1].text;
        }
    }
}
