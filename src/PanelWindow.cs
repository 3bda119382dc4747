/*
 * Runs a UI panel's show and hide transition. SetShown flips the target state and sets a
 * direction, and Update then moves a 0 to 1 transition value toward its goal over fadeInSeconds,
 * applying it to the CanvasGroup alpha and, for zoom effects, to content scale and position. When
 * a hide reaches zero, the object is deactivated and Deactivated runs. Prepare must run before
 * SetShown or back handling, because it caches the main loop that they call into.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelWindow : MonoBehaviour
{
	public enum PopinEffect
	{
		fadeOnly,
		zoomIn,
		zoomOut,
		none,
	}
	public enum TransitionSoundEffect
	{
		none,
		popup,
		fullScreen
	}
	public bool instantAppear;
	public PopinEffect effect;
	public TransitionSoundEffect soundEffect;
	public PopupId id;
	public Transform effectContent;
	public bool showMetaHeader;
	public bool showBackButton;
	public bool showTotalStars;

	public bool isShown { get; protected set; }
	public PopupId returnPopupId { get; protected set; }

	CanvasGroup canvasGroup;
	bool initialized;

	public static readonly float fadeInSeconds = 0.2f;
	/// <summary>
	/// Holds +1 while showing and -1 while hiding; it is zero until the first SetShown, so Update
	/// makes no progress before then.
	/// </summary>
	int multiplier;
	float transition;
	/// <summary>
	/// Forces one Update pass after a state change even if transition already sits at its goal, so
	/// that change is still applied.
	/// </summary>
	bool swapState;

	protected Vector2 zoomInOrigin;
	protected RectTransform zoomInRect;

	protected NanoMainLoop master;

	void Update()
	{
		if (effect != PopinEffect.none) {
			// goal is either 1 or zero
			if (swapState || (multiplier > 0 && transition < 1f) || (multiplier < 0 && transition > 0f)) {
				swapState = false;
				// With fadeInSeconds 0.2 and a 0.05 s frame, each pass moves transition by 0.25,
				// so a full fade takes four frames. Unscaled time keeps it moving when timeScale
				// is zero.
				transition = Mathf.Clamp01(transition + multiplier * Time.unscaledDeltaTime / fadeInSeconds);

				canvasGroup.alpha = transition;

				if(effect == PopinEffect.zoomIn) {
					effectContent.localScale = Vector3.one * transition;
					if(zoomInOrigin != Vector2.zero) {
						// Slides the content from zoomInOrigin at transition 0 to its anchor at
						// transition 1.
						zoomInRect.anchoredPosition = zoomInOrigin * (1f-transition);
					}
				} else if(effect == PopinEffect.zoomOut) {
					// Scales from 6 at transition 0 down to 1 at transition 1.
					effectContent.localScale = Vector3.one * (6f - transition * 5f);
				}

				// Only a finished hide gets here; resetting the scale keeps a zoom from leaving
				// the content shrunk or enlarged.
				if(transition == 0f && !isShown) {
					gameObject.SetActive(false);
					effectContent.localScale = Vector3.one;
					Deactivated();
				}
			}
		}

		ExtraUpdate();
	}

	protected virtual void ExtraUpdate()
	{
	}

	/// <summary>
	/// Scales the pointed object's centre by 1136 / Screen.height and subtracts half the screen
	/// width and 568, half of 1136, giving an offset from screen centre. On a 640 by 1136 screen
	/// the scale is 1, so a centre at (320, 568) gives origin zero, and Update then skips the
	/// slide.
	/// </summary>
	protected void SetZoomInOrigin(GameObject pointed)
	{
		if(pointed == null) {
			// no source object - no zoom-in origin
			zoomInOrigin = Vector2.zero;
		}
		else {
			// pushed it
			Vector2 worldPos = PUtils.CenterOfRectInWorld(pointed);
			float scale = 1136f / Screen.height;
			float halfScreenWidth = (Screen.width/2) * scale;

			// edge to origin
			zoomInOrigin = new Vector2(
					worldPos.x*scale - halfScreenWidth,
					worldPos.y*scale - 568f);
			if(NanoMeta.debugLogging) Debug.Log("zoomIn origin set to " + zoomInOrigin);
		}

		// Fetched lazily here, before Update can read it for a non-zero origin.
		if(zoomInRect == null)
			zoomInRect = effectContent.GetComponent<RectTransform>();
		zoomInRect.anchoredPosition = zoomInOrigin * (1f-transition);
	}

	/// <summary>
	/// Adds a CanvasGroup only for animated panels. With no effect, transition stays at 1 and
	/// Update never fades.
	/// </summary>
	public void Init()
	{
		if(effect != PopinEffect.none) {
			canvasGroup = gameObject.AddComponent<CanvasGroup>();
			if(effectContent == null)
				effectContent = transform;
			transition = instantAppear ? 1f : 0f;
			canvasGroup.alpha = transition;
		} else {
			transition = 1f;
		}

		initialized = true;
	}

	protected virtual void Deactivated()
	{
	}

	/// <summary>
	/// Starts the panel hidden, with the main menu as the default back target.
	/// </summary>
	public virtual void Prepare()
	{
		gameObject.SetActive(false);
		master = NanoMainLoop.instance;
		returnPopupId = PopupId.mainMenu;
	}

	/// <summary>
	/// Ignores clicks unless this window is active. A returnPopupId of none pops the manager's
	/// stack, configureDefense goes through the map, and any other id is shown directly, which
	/// clears the stack.
	/// </summary>
	public virtual void BackButtonClicked()
	{
		if(!master.popups.IsActive(id))
			return;

		if(returnPopupId == PopupId.none) {
			master.popups.Pop(id);
		} else if(returnPopupId == PopupId.configureDefense) {
			// extended version that turns on configure flag, buttons etc
			master.map.StartConfigure();
		} else {
			master.popups.Show(returnPopupId);
		}
	}

	public virtual string BackButtonTitle()
	{
		return master.popups.BackButtonTitleById(returnPopupId);
	}

	public void SetShown(bool shown)
	{
		if(!initialized)
			Init();

		// Repeated calls with the current state do nothing.
		bool changeToState = isShown != shown;
		if(changeToState) {
			swapState = true;

			isShown = shown;
			if(shown) {
				gameObject.SetActive(true);
				multiplier = 1;
				// Set just below 1, so the forced Update pass clamps it to full visibility at once
				// instead of fading.
				if(instantAppear)
					transition = 0.999f;

				ExtraShow();

				if(soundEffect == TransitionSoundEffect.popup)
					master.nanoAudio.Play(master.nanoAudio.ui.openPopup, NanoAudio.ChannelType.Ui);
				else if(soundEffect == TransitionSoundEffect.fullScreen)
					master.nanoAudio.Play(master.nanoAudio.ui.openFullScreen, NanoAudio.ChannelType.Ui);
			} else {
				// With no effect, Update never finishes a hide, so deactivation happens here.
				if(effect == PopinEffect.none) {
					gameObject.SetActive(false);
					Deactivated();
				}

				if(soundEffect == TransitionSoundEffect.popup)
					master.nanoAudio.Play(master.nanoAudio.ui.closePopup, NanoAudio.ChannelType.Ui);

				multiplier = -1;

				// A zero-delay Invoke defers the close report until after this call returns.
				Invoke("ReportClose", 0);
			}
		}
	}

	void ReportClose()
	{
		master.PopupClosed(id);
	}

	protected virtual void ExtraShow()
	{
	}

	public void CloseMeClick()
	{
		master.popups.Pop(id);
	}
}
