/*
 * Shows a model as a pickable item with a subtitle inside a picking popup. InitForPicking caches
 * the popup and main loop, creates one inventory icon and sets the overlays. Clicks go through
 * Clicked, which punches the scale, asks the popup whether the pick may close and passes that
 * answer to the button sound. Clicked uses master, so it expects InitForPicking to have run first.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// SubtitledItem

public class SubtitledItem : MonoBehaviour, IPointerClickHandler {

    private InventoryIcon inventoryIcon;
    public Collection inventoryIconCollection;

    public Text subtitleText;
    public GameObject notSelectableOverlay;
    public GameObject maxedContent;
    public Text countLabel;
    public GameObject selectedItemIndicator;

    private NanoBotModel item;
    private bool selectable;
    private PickItemPopup pickItemPopup;
    private NanoMainLoop master;

    void Awake() {
        iTween.Init(gameObject);
    }

    public void OnPointerClick(PointerEventData data) {
        Clicked();
    }

    public void InitForPicking(NanoBotModel model, bool selectable, bool oldSelected, bool warp) {
        pickItemPopup = PickItemPopup.instance;
        
        master = NanoMainLoop.instance;
        transform.localScale = Vector3.one;
        inventoryIcon = inventoryIconCollection.Create<InventoryIcon>(1)[0];

        item = model;
        this.selectable = selectable;
        
        // The not-selectable overlay shows only for a real item (non-null, level 0 or more) that
        // is neither selectable nor already selected.
        notSelectableOverlay.SetActive(!selectable && ! oldSelected && item != null && item.level >= 0);

        selectedItemIndicator.SetActive(oldSelected);        
        maxedContent.SetActive(false);
        countLabel.text = string.Empty;

        inventoryIcon.InitForSubtitled(item, warp, this);

        // No item, or one with a negative level, gets no subtitle.
        subtitleText.text = (item == null || item.level < 0 ? string.Empty : item.Name());
    }

    public void Clicked() {

        iTween.PunchScale(gameObject, Vector3.one * 1.5f, 0.1f);

		var canClose = true;        
        // Without a popup or item the click still plays its sound, with canClose left true.
        if (pickItemPopup != null && item != null) {
            canClose = pickItemPopup.ItemClicked(item, selectable, gameObject);
        }

        master.nanoAudio.ButtonClicked(canClose);            
    }
}
