using UnityEngine;

/// <summary>
/// Base inventory component for VfG. The base inventory helps display the base model in the inventory
/// </summary>
public class BaseInventory : MonoBehaviour
{
    #region Temp Variables
    public Transform baseContainer;
    public Animator baseAnimator;

    private bool initialized;
    #endregion

    #region Awake/Update
    private void Awake()
    {
        // The object hides itself on Awake unless ShowBase already ran.
        if (!initialized)
        {
            gameObject.SetActive(false);
        }
    }

    #endregion

    public void ShowBase()
    {
        initialized = true;
        gameObject.SetActive(true);
    }
}
