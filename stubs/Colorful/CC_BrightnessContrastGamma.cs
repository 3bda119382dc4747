// Stand-in for the Colorful image effect CC_BrightnessContrastGamma: src only holds it in a field, so it is
// an empty component.
using UnityEngine;

public class CC_BrightnessContrastGamma : MonoBehaviour
{
}
