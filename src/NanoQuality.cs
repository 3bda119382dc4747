/*
 * Picks a quality level on Awake, stores it in the static qualityLevel, and maps low to Unity
 * quality index 0 and high to index 1; GetQualityBasedOnDevice returns high in every case.
 */
using UnityEngine;

public class NanoQuality : MonoBehaviour {
    public enum NanoQualityLevel {
        low,
        high
    }

    public static NanoQualityLevel qualityLevel;

    void Awake() {
        qualityLevel = GetQualityBasedOnDevice();
        if (qualityLevel == NanoQualityLevel.low) {
            QualitySettings.SetQualityLevel(0);   // Fastest is lowest quality, iOS
        } else if (qualityLevel == NanoQualityLevel.high) {
            QualitySettings.SetQualityLevel(1);   // Not the fastest, iOS
        }
    }

    NanoQualityLevel GetQualityBasedOnDevice() {
        return NanoQualityLevel.high;
    }
}
