/*
 * Holds image slots and on/off blueprint sprites set in the inspector; it has no behaviour of its
 * own.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

// ShowBlueprints
[UsedImplicitly]
public class ShowBlueprints : MonoBehaviour {

    public Image[] blueprints;

    public Sprite blueprint_on;
    public Sprite blueprint_off;  

}
