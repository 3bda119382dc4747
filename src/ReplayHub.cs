/*
 * Tracks replay recording state and a persisted master switch. Start registers the static
 * instance, and Init loads the switch from PlayerPrefs. Recording and sharing calls do no real
 * recording here: StartRecording only runs its callback, and IsRecording is always false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ReplayHub : MonoBehaviour {
    public enum State {
        notReady,       // Prepping
        notAsked,       // Recording not yet asked from client
        ok,             // Can record at will
        cannotRecord,   // we're NOT allowed to record
        recording, 
        failed,
        stopped,        // stopRecording called
        shared          // Sent to an external application
    }

    readonly string PREF_KEY = "nano-replay-master";

    State state;
    public static ReplayHub instance;
    Action afterReady;

    public bool masterOn { get; private set; }

    void Start() {
        instance = this;
        state = State.notReady;
    }

    public void Init() {
        // Init acts only once, from notReady, and leaves the state at cannotRecord.
        if (state != State.notReady)
            return;

        state = State.cannotRecord;
        // The switch is stored as 1 or 0 by SetMasterControl; a missing key reads as off.
        masterOn = PlayerPrefs.GetInt(PREF_KEY, 0) > 0;
    }

    public void SetMasterControl(bool on) {
        masterOn = on;
        PlayerPrefs.SetInt(PREF_KEY, on ? 1 : 0);
        PlayerPrefs.Save();
    }

    public bool IsRecording() {
        return false;
    }

    public void StartRecording(Action cb) {
        if (NanoMeta.debugLogging)
            Debug.Log("Calling ReplayHub start recording, state " + state);

        // The callback runs at once, without changing state.
        cb();
    }

    void RecordingStartedEvent() {
        state = State.recording;
        afterReady();
    }

    void RecordingFailedToStartEvent(string reason) {
        state = State.failed;
        afterReady();
    }

    public void StopRecording() {
    }

    void RecordingStoppedEvent() {
        state = State.stopped;
    }

    public bool CanShare() {
        // Since IsRecording is always false, sharing is possible only from the stopped state.
        return state == State.stopped || IsRecording();
    }

    public void StartSharing() {
    }

    void PreviewFinishedEvent(List<string> actions) {
        if (NanoMeta.debugLogging)
            Debug.Log("Preview ended with " + actions.Count + " actions");
    }

    public void FinishRecording() {
        if (state == State.recording) {
            StopRecording();
        }
    }

    public static bool Usable() {
        // Usable is false before Start, and also after Init, since Init sets cannotRecord.
        return instance != null && instance.state != State.cannotRecord;
    }
}
