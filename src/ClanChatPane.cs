/*
 * Runs the clan chat over a WebSocket. Showing the pane opens or reuses the socket, the send
 * button posts the input text, and incoming JSON arrays are queued for display. Socket callbacks
 * may fire off the main thread, so they only add to messageQueue under a lock or set
 * connectionFailed. Update, on the main thread, drains the queue into new message rows and shows
 * the failure box. Error and close both drop the socket, so the next OnShow builds a fresh one.
 */
using LitJson;
using UnityEngine;
using WebSocketSharp;
using System.Collections.Generic;
using UnityEngine.UI;

public class ClanChatPane : ClanPanelPane
{
    [SerializeField]
    private ClanChatMessage messagePrefab;
    [SerializeField]
    private RectTransform messagesContainer;
    [SerializeField]
    private Text btnSendText;
    [SerializeField]
    private Text messageLabelText;
    [SerializeField]
    private Text inputFieldText;
    [SerializeField]
    private Button sendMessage;
    [SerializeField]
    private InputField inputFieldMessage;

    private WebSocket webSocket;
    private List<JsonData> messageQueue;
    private volatile bool connectionFailed;

    public ClanChatPane()
        : base()
    {
        // The queue is created in the constructor so it exists before any socket callback or
        // Update can lock it.
        messageQueue = new List<JsonData>();
    }

    public override void initialize(ClanPanel cp)
    {
        // ClanPanel calls initialize again on every pane switch; this guard keeps the send
        // listener from being added more than once.
        if (Initialized)
        {
            return;
        }

        base.initialize(cp);

        sendMessage.onClick.AddListener(onSendClick);
    }

    public override void OnShow()
    {
        base.OnShow();
        initWebSocket();
        btnSendText.text = Strings.Get("UI_CLANS_SEND");
        messageLabelText.text = Strings.Get("UI_CLANS_MESSAGE");
        inputFieldText.text = Strings.Get("UI_CLANS_MESSAGE_PLACEHOLDER");
    }

    private void onSendClick()
    {
        if (webSocket != null)
        {
            if (!webSocket.IsAlive)
            {
                webSocket.Connect();
                // The socket is checked again because a failed connect can raise the error
                // handler, which sets webSocket to null.
                if (webSocket == null || !webSocket.IsAlive)
                {
                    return;
                }
            }
            if (inputFieldMessage.text.Length > 0)
            {
                webSocket.Send(inputFieldMessage.text);
                inputFieldMessage.text = string.Empty;
            }
        }
        else
        {
            GameGUI.instance.MessageBox(Strings.Get("WARNING_CHAT_CONNECTION_FAIL"), null);
        }
    }

    private void initWebSocket()
    {
        if (webSocket == null)
        {
            string url = GlobalParams.URL_CHAT + "?network=" + Singleton<Social.SocialManager>.Instance.networkId + "&session=" + Singleton<GameNetwork>.Instance.sessionId;
            webSocket = new WebSocket(url);
            webSocket.OnMessage += OnWebSocketMessage;
            webSocket.OnClose += OnWebSocketClose;
            webSocket.OnError += OnWebSocketError;
        }
        if (!webSocket.IsAlive)
        {
            foreach (Transform child in messagesContainer.transform)
            {
                Destroy(child.gameObject);
            }
            // Destroy takes effect only at the end of the frame, so the children are also detached
            // to empty the container at once before reconnecting.
            messagesContainer.DetachChildren();

            webSocket.Connect();
        }
    }

    private void OnWebSocketError(object sender, WebSocketSharp.ErrorEventArgs e)
    {
        Debug.Log("clan chat " + e.Message);
        connectionFailed = true;
        clearWebSocket();
    }

    private void OnWebSocketClose(object sender, CloseEventArgs e)
    {
        Debug.Log("clan chat " + e.Reason);
        clearWebSocket();
    }

    private void OnWebSocketMessage(object sender, MessageEventArgs e)
    {
        JsonData messages = JsonMapper.ToObject(e.Data);
        // Only an array payload is read; each element becomes one queued message, in order.
        if (messages.IsArray)
        {
            lock (messageQueue)
            {
                for (int i = 0; i < messages.Count; i++)
                {
                    messageQueue.Add(messages[i]);
                }
            }
        }
    }

    private void clearWebSocket()
    {
        if (webSocket != null)
        {
            webSocket.OnMessage -= OnWebSocketMessage;
            webSocket.OnClose -= OnWebSocketClose;
            webSocket.OnError -= OnWebSocketError;
            webSocket = null;
        }
    }

    private void NewMessage(JsonData messageData)
    {
        ClanChatMessage message = Instantiate(this.messagePrefab);
        message.ParseMessageData(messageData);
        message.transform.SetParent(messagesContainer.transform, false);
    }

    private void Update()
    {
        if (connectionFailed)
        {
            connectionFailed = false;
            GameGUI.instance.MessageBox(Strings.Get("WARNING_CHAT_CONNECTION_FAIL"), null);
        }
        lock (messageQueue)
        {
            // Messages are shown in the order they arrived, oldest first.
            while (messageQueue.Count > 0)
            {
                NewMessage(messageQueue[0]);
                messageQueue.RemoveAt(0);
            }
        }
    }
}
