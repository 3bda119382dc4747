/*
 * Adds a tap animation, a click sound and enabled/highlighted visuals to the Button on the same
 * object. Start loads the "button_click" prefab from Resources, instantiates it under this button
 * and uses its Animator for the tap effect. It also instantiates normalPrefab if set. SetEnabled
 * drives the Button's interactable flag and a faded canvas. SetHighlighted forces the button
 * enabled, toggles the normal container and swaps sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class NanoButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler {
    [Tooltip("No need to set unless blocked also set")] public Sprite normalButtonSprite;
    public Sprite blockedButtonSprite;
    public CanvasGroup fadedCanvasOnBlock;
    public RectTransform normalPrefab;
    RectTransform normalContainer = null;
    public bool highlighted = false;
    NanoAudio nanoAudio;
    bool buttonEnabled = true;
	Button _button = null;
	public Animator tapAnimator;
	/// <summary>
	/// The Button component is looked up on first use and cached.
	/// </summary>
	Button uButton {
		get {
			if (_button == null)
				_button = GetComponent<Button>();
			return _button;
		}
	}
	
	/// <summary>
	/// The tap effect object is hidden each time the button is enabled; OnPointerDown turns it back
	/// on.
	/// </summary>
	void OnEnable() {
		if (tapAnimator != null)
			tapAnimator.gameObject.SetActive(false);
	}

	void Start() {
		nanoAudio = NanoMainLoop.instance.nanoAudio;

		GameObject buttonClickPrefab = Resources.Load("button_click") as GameObject;
		RectTransform particleTransform = PUtils.CleanInstantiateRectTransform(buttonClickPrefab.GetComponent<RectTransform>(), transform, true);
		// This replaces any animator assigned in the inspector.
		tapAnimator = particleTransform.gameObject.GetComponent<Animator>();
		
		if (normalPrefab != null) {
			normalContainer = PUtils.CleanInstantiateRectTransform(normalPrefab, transform);
			// The current highlight is applied now that the container exists.
			SetHighlighted(highlighted);
		}
	}
	
	public void OnPointerDown(PointerEventData eventData) {
		if (!buttonEnabled) {
			return;
		}
		
		tapAnimator.gameObject.SetActive(true);
    	tapAnimator.SetTrigger("play");
	}

	/* This is called when button is clicked. */ 
	public void OnPointerClick(UnityEngine.EventSystems.PointerEventData data) {
		if (!buttonEnabled) {
			return;
		}
		
		// The highlighted flag is passed to the audio system.
		nanoAudio.ButtonClicked(highlighted);
	}

	public void SetEnabled(bool buttonEnabled) {
		this.buttonEnabled = buttonEnabled;
		uButton.interactable = buttonEnabled;
		if (fadedCanvasOnBlock != null) {
			// A blocked button is drawn at half opacity.
			if (buttonEnabled) { fadedCanvasOnBlock.alpha = 1.0f; } else { fadedCanvasOnBlock.alpha = 0.5f; }
		}
	}
	public void SetHighlighted(bool highlighted) {
		// Highlighting also enables the button; removing the highlight leaves the enabled state
		// unchanged.
		if (highlighted) { 
			SetEnabled(true);
		}
		this.highlighted = highlighted;
		Image image = gameObject.GetComponent<Image>();
		if (normalContainer != null) {
			normalContainer.gameObject.SetActive(highlighted);
		}
		// Sprites are swapped only when the Image and both sprites exist.
		if (image != null && normalButtonSprite != null && blockedButtonSprite != null) {
			image.sprite = highlighted ? normalButtonSprite : blockedButtonSprite;
		}
	}
}
