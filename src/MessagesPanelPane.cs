using UnityEngine;

/// <summary>
/// One page of the mail window: the list its rows go into, and the tab type that shows it.
/// </summary>
public class MessagesPanelPane : MonoBehaviour
{
    public RectTransform _content;

    public MessagesPanel.MessagePanelTabType type;
}
