/*
 * Hides the map's top and bottom bars while an Everyplay recording runs and shows them again once
 * it stops.
 */
using UnityEngine;
using EveryplayMiniJSON;

public class EveryplayController : MonoBehaviour
{
    private MapLogic _map;

    private MapLogic Map
    {
        get
        {
            // Looks up the map once, on first use, and caches it.
            if (_map == null)
            {
                _map = FindObjectOfType<MapLogic>();
            }
            return _map;
        }
    }

	// Use this for initialization
	void Start () {
	}

    void OnEnable()
    {
        // Handlers are added on enable and removed on disable. This keeps a disabled controller
        // from reacting and stops handlers from being added twice when it is enabled again.
        Everyplay.ReadyForRecording += OnReadyForRecording;
        Everyplay.RecordingStarted += OnRecordingStarted;
        Everyplay.RecordingStopped += OnRecordingStopped;
    }

    void OnDisable()
    {
        Everyplay.ReadyForRecording -= OnReadyForRecording;
        Everyplay.RecordingStarted -= OnRecordingStarted;
        Everyplay.RecordingStopped -= OnRecordingStopped;
    }

    void OnReadyForRecording(bool state)
    {

    }

    void OnRecordingStarted()
    {
        Debug.Log("EVERYPLAY ON RECORDING STARTED");
        Map.scaler.currentTopBar.SetActive(false);
        Map.scaler.currentBottomBar.SetActive(false);
    }

    void OnRecordingStopped()
    {
        Debug.Log("EVERYPLAY ON RECORDING STOPPED");
        Map.scaler.currentTopBar.SetActive(true);
        Map.scaler.currentBottomBar.SetActive(true);
    }
}
