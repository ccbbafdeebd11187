// Stand-in for the master-server framework's UI helpers: dialog box, loading indicator, lobby chat and the master starter panel, each showing its text on its own UI objects.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Barebones.MasterServer
{
    public class DialogBoxData
    {
        public string Message;
        public string Button1Text = "Close", Button2Text, Button3Text;
        public Action Button1Action, Button2Action, Button3Action;
        /// <summary>Set for a text input dialog: Button1 passes the typed text.</summary>
        public Action<string> InputAction;

        public static DialogBoxData CreateError(string message) { return new DialogBoxData { Message = message }; }
        public static DialogBoxData CreateInfo(string message) { return new DialogBoxData { Message = message, Button1Text = "Ok" }; }

        public static DialogBoxData CreateErrorWithCallback(string message, string buttonText, Action callback)
        {
            return new DialogBoxData { Message = message, Button1Text = buttonText, Button1Action = callback };
        }

        public static DialogBoxData CreateErrorWithCallback(string message, string button1Text, Action button1Action, string button2Text, Action button2Action,
            bool showThirdButton = false, string button3Text = null, Action button3Action = null)
        {
            return new DialogBoxData
            {
                Message = message, Button1Text = button1Text, Button1Action = button1Action, Button2Text = button2Text, Button2Action = button2Action,
                Button3Text = showThirdButton ? button3Text : null, Button3Action = button3Action
            };
        }

        public static DialogBoxData CreateTextInput(string message, Action<string> callback, string buttonText = "OK")
        {
            return new DialogBoxData { Message = message, Button1Text = buttonText, InputAction = callback, Button2Text = "Close" };
        }
    }

    /// <summary>Builds missing UI children (named so the host's paths reach them).</summary>
    internal static class UiParts
    {
        public static T Add<T>(Component owner, string name) where T : Component
        {
            var child = owner.transform.Find(name);
            if (child == null) { child = new GameObject(name).transform; child.SetParent(owner.transform, false); }
            return child.GetComponent<T>() ?? child.gameObject.AddComponent<T>();
        }

        public static Button Button(Component owner, string name)
        {
            var button = Add<Button>(owner, name);
            Add<Text>(button, "Text");
            return button;
        }

        public static void SetLabel(Button button, string text)
        {
            button.gameObject.SetActive(text != null);
            var label = button.GetComponentInChildren<Text>(true);
            if (label != null) label.text = text ?? "";
        }
    }

    /// <summary>Shows Msf.EventNames.ShowDialogBox events one at a time: Message, Input, Button1..Button3.</summary>
    public class DialogBoxUi : MonoBehaviour
    {
        public Text Message;
        public InputField Input;
        public Button Button1, Button2, Button3;

        private readonly Queue<DialogBoxData> queue = new Queue<DialogBoxData>();
        private DialogBoxData current;

        public void SubscribeToEvents()
        {
            Msf.Events.Subscribe(Msf.EventNames.ShowDialogBox, arg => { if (arg is DialogBoxData data) queue.Enqueue(data); ShowNext(); });
            if (current == null) gameObject.SetActive(false);
        }

        private void EnsureUi()
        {
            if (Message == null) Message = UiParts.Add<Text>(this, "Message");
            if (Input == null) Input = UiParts.Add<InputField>(this, "Input");
            if (Button1 == null) Button1 = UiParts.Button(this, "Button1");
            if (Button2 == null) Button2 = UiParts.Button(this, "Button2");
            if (Button3 == null) Button3 = UiParts.Button(this, "Button3");
        }

        private void ShowNext()
        {
            if (current != null || queue.Count == 0) return;
            EnsureUi();
            var data = current = queue.Dequeue();
            Message.text = data.Message;
            Input.text = "";
            Input.gameObject.SetActive(data.InputAction != null);
            Setup(Button1, data.Button1Text, data.InputAction != null ? () => data.InputAction(Input.text) : data.Button1Action);
            Setup(Button2, data.Button2Text, data.Button2Action);
            Setup(Button3, data.Button3Text, data.Button3Action);
            gameObject.SetActive(true);
        }

        private void Setup(Button button, string text, Action action)
        {
            UiParts.SetLabel(button, text);
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                current = null;
                gameObject.SetActive(false);
                action?.Invoke();
                ShowNext();
            });
        }
    }

    /// <summary>Shows the message of the latest unfinished Msf.EventNames.ShowLoading promise.</summary>
    public class LoadingUi : MonoBehaviour
    {
        public Text Message;

        private readonly List<KeyValuePair<EventsChannel.Promise, string>> shown = new List<KeyValuePair<EventsChannel.Promise, string>>();

        public void SubscribeToEvents()
        {
            Msf.Events.Subscribe(Msf.EventNames.ShowLoading, (promise, arg) =>
            {
                var entry = new KeyValuePair<EventsChannel.Promise, string>(promise, arg as string ?? "Loading...");
                shown.Add(entry);
                promise.Subscribe(p => { shown.Remove(entry); Refresh(); });
                Refresh();
            });
            Refresh();
        }

        private void Refresh()
        {
            if (Message == null) Message = UiParts.Add<Text>(this, "Message");
            Message.text = shown.Count > 0 ? shown[shown.Count - 1].Value : "";
            gameObject.SetActive(shown.Count > 0);
        }
    }

    /// <summary>The lobby's chat: a text log and an input with a send button.</summary>
    public class LobbyChatUi : MonoBehaviour
    {
        public Text Messages;
        public InputField InputField;
        public Button SendButton;

        void Awake()
        {
            if (Messages == null) Messages = UiParts.Add<Text>(this, "Messages");
            if (InputField == null) InputField = UiParts.Add<InputField>(this, "Input");
            if (SendButton == null) { SendButton = UiParts.Button(this, "Send"); UiParts.SetLabel(SendButton, "Send"); }
            SendButton.onClick.AddListener(OnSendClick);
        }

        public void OnSendClick()
        {
            var lobby = Msf.Client.Lobbies.LastJoinedLobby;
            if (string.IsNullOrEmpty(InputField.text) || lobby == null || lobby.HasLeft) return;
            lobby.SendChatMessage(InputField.text);
            InputField.text = "";
        }

        public void Clear() { if (Messages != null) Messages.text = ""; }
        public void OnPlayerJoined(string username) { Append(username + " joined the lobby"); }
        public void OnPlayerLeft(string username) { Append(username + " left the lobby"); }
        public void OnMessageReceived(LobbyChatPacket packet) { Append(packet.Sender + ": " + packet.Message); }

        private void Append(string line)
        {
            if (Messages == null) return;
            Messages.text = string.IsNullOrEmpty(Messages.text) ? line : Messages.text + "\n" + line;
        }
    }

    /// <summary>The master's start panel: a port field and a start button (the project's subclass wires the click).</summary>
    public class BasicsMsfStarterUi : MonoBehaviour
    {
        public Button StartMasterButton;
        public InputField Port;
    }
}
