/*
 * Shows mission-complete notices one at a time through a single panel, queuing missions that
 * finish while one is on screen. Each shown panel is watched frame by frame until it deactivates
 * itself; after a 0.2 second gap, the next queued mission is shown. While _coroutine is non-null a
 * show is in progress, so Show only queues. HideForce stops the chain and drops everything queued.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Utils.GameEvents;

#pragma warning disable 0649

public class MissionCompleteContainer : MonoBehaviour {
    [SerializeField]
    MissionCompletePanel _panel;
    Coroutine _coroutine;
    Queue<Mission> _queue;

    void Awake() {
        _queue = new Queue<Mission>();
    }

    public void Show(Mission mission) {
        _queue.Enqueue(mission);
        if (_coroutine == null) {
            ShowPanel(_queue.Dequeue());
        }
    }

    public void HideForce() {
        if (_coroutine != null) {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        if (_panel != null && _panel.gameObject.activeSelf) {
            _panel.HideForce();
        }

        _queue.Clear();
    }

    void ShowPanel(Mission mission) {
        if (!_panel.gameObject.activeSelf) {
            _panel.gameObject.SetActive(true);
        }

        _panel.OnShow(mission);

        Singleton<AudioManager>.Instance.PlayMissionComplete();
        _coroutine = StartCoroutine(WaitingShowInterval());
    }

    IEnumerator WaitingShowInterval() {
        while (_panel.gameObject.activeSelf) {
            yield return null;
        }

        _coroutine = StartCoroutine(WaitingHideInterval());
    }

    IEnumerator WaitingHideInterval() {
        yield return new WaitForSeconds(0.2f);

        _coroutine = null;

        if (_queue.Count > 0) {
            ShowPanel(_queue.Dequeue());
        }
    }
}
