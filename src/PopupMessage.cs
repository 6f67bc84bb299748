/*
 * Shows short text notices in a layout, removing each about four seconds after it was added and
 * keeping at most ten at once. Text objects are wrapped in Message, which records when each was
 * shown, and recycled through _cache. A per-frame coroutine runs while _messages is non-empty and
 * retires the oldest message once it has expired.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

public class PopupMessage : MonoBehaviour {
    public const int MAX_MESSAGES = 10;
    public const float DURATION = 4f;

    [SerializeField]
    Text _messageObjectPrefab;
    [SerializeField]
    RectTransform _layoutTransform;
    [SerializeField]
    RectTransform _cacheTransform;

    Queue<Message> _messages;
    Stack<Message> _cache;

    void Awake() {
        _messages = new Queue<Message>(MAX_MESSAGES);
        _cache = new Stack<Message>(MAX_MESSAGES);

        // The prefab Text itself becomes the first pooled message.
        Message messageObject = new Message(_messageObjectPrefab);
        RemoveTextToCache(messageObject);
    }

    IEnumerator OnTimeIntervalCoroutine() {
        while (_messages.Count > 0) {
            // At most one message leaves per frame, and since the queue is in time order, only its
            // head needs checking. For example, with messages added at 0 s and 1 s, the first goes
            // on the first frame after 4 s and the second after 5 s.
            if (Time.time - _messages.Peek().time > DURATION) {
                RemoveLastMessage();
            }

            yield return null;
        }
    }

    public void AddMessage(string message) {
        // At ten messages the oldest is dropped before adding, so the count never exceeds
        // MAX_MESSAGES.
        if (_messages.Count >= MAX_MESSAGES) {
            RemoveLastMessage();
        }

        Message m = AddTextFromCache(message);
        m.time = Time.time;

        _messages.Enqueue(m);

        // Starts the expiry loop when the queue goes from empty to one message; the loop stops by
        // itself once the queue empties.
        if (_messages.Count == 1) {
            StartCoroutine(OnTimeIntervalCoroutine());
        }
    }

    void RemoveLastMessage() {
        Message message = _messages.Dequeue();
        RemoveTextToCache(message);
    }

    Message AddTextFromCache(string text) {
        Message message = null;

        if (_cache.Count > 0) {
            message = _cache.Pop();
        }
        else {
            GameObject newMessageObject = Instantiate(_messageObjectPrefab.gameObject) as GameObject;
            message = new Message(newMessageObject.GetComponent<Text>());
        }

        message.SetParent(_layoutTransform);
        message.SetText(text);

        return message;
    }

    void RemoveTextToCache(Message message) {
        message.SetParent(_cacheTransform);
        _cache.Push(message);
    }

    private class Message {
        private Text _text;
        private Transform _transform;
        public float time;

        public Message(Text text) {
            _text = text;
            _transform = text.transform;
        }

        /// <summary>
        /// SetParent keeps the world transform by default, which can alter localScale; resetting it
        /// keeps each message at its prefab size.
        /// </summary>
        public void SetParent(Transform parent) {
            _transform.SetParent(parent);
            _transform.localScale = Vector3.one;
        }

        public void SetText(string message) {
            _text.text = message;
        }
    }
}
