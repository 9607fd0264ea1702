/*
 * A pointer-driven button that fires its UnityEvent and a click sound only when the press and the
 * click happen without the pointer leaving. It drives an optional Animator through the Pressed,
 * Disabled, Pulsing and Clicked parameters. Logical interactability and the visual Disabled state
 * are tracked separately, so subclasses can change one without the other. hasExited ties the
 * handlers together: pointer down clears it, while exit or a click sets it, and the click, release
 * and drag handlers all check it. Drags that leave the button are passed to the parent hierarchy,
 * so a containing scroll view can take the gesture over.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using UnityEngine.Events;

using System.Collections;

// Use this button system instead of the unity button system.
public class KittyButton : MonoBehaviour,
    IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerClickHandler,
    IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField]
    private bool interactable = true;

    /// <summary>
    /// The value last sent to the Animator's Disabled flag. Awake sets it equal to interactable,
    /// and OnEnable applies it again.
    /// </summary>
    private bool visuallyInteractable;
    public bool Interactable
    {
        get
        {
            return interactable;
        }
        set
        {
            SetInteractableSilently(value);
            SetInteractableAnimation(value);
        }
    }

    /// <summary>
    /// Changes only the click logic. The Animator keeps its current Disabled state until
    /// SetInteractableAnimation is called.
    /// </summary>
    public virtual void SetInteractableSilently(bool value)
    {
        interactable = value;
    }

    public bool VisuallyInteractable
    {
        get
        {
            return visuallyInteractable;
        }
    }

    protected void SetInteractableAnimation(bool value)
    {
        visuallyInteractable = value;

        if (animator != null && animator.isActiveAndEnabled)
            animator.SetBool("Disabled", !value);
    }

    [SerializeField]
    private bool pulsing = false;
    private bool temporaryPulse = false;
    /// <summary>
    /// True while either the serialized flag or a timed pulse is on. Setting it false also clears
    /// the timed-pulse flag, so the animation stops at once.
    /// </summary>
    public bool Pulsing
    {
        get
        {
            return pulsing || TemporaryPulse;
        }
        set
        {
            pulsing = value;
            if (!pulsing)
                temporaryPulse = false;

            SetPulsingAnimation(value);
        }
    }

    private bool TemporaryPulse
    {
        get
        {
            return temporaryPulse;
        }
        set
        {
            temporaryPulse = value;
            SetPulsingAnimation(Pulsing);
        }
    }

    /// <summary>
    /// Pulses for the given number of seconds in real time, so it also runs while timeScale is 0.
    /// Disabling the object stops the coroutine, and OnDisable clears the flag.
    /// </summary>
    public void TimedPulse(float time)
    {
        StartCoroutine(TemporaryPulseIE(time));
    }

    private IEnumerator TemporaryPulseIE(float time)
    {
        TemporaryPulse = true;

        yield return new WaitForSecondsRealtime(time);

        TemporaryPulse = false;
    }

    protected void SetPulsingAnimation(bool value)
    {
        if (animator != null && animator.isActiveAndEnabled)
            animator.SetBool("Pulsing", value);
    }

    [SerializeField]
    string overridePressSound = string.Empty;

    [SerializeField]
    private UnityEvent onClickHandler = null;

    public UnityEvent OnClickHandler
    {
        get
        {
            return onClickHandler;
        }
    }

    protected Animator animator;
    private bool dragging = false;

    [SerializeField]
    private Image highlight;
    public Image Highlight
    {
        get
        {
            return highlight;
        }
    }

    [SerializeField]
    private bool canRotateHightlight;

    protected virtual void Awake()
    {
        animator = GetComponent<Animator>();
        visuallyInteractable = interactable;
    }

    protected virtual void Start()
    {

    }

    /// <summary>
    /// Pushes the stored flags back to the Animator when the object becomes active again, because
    /// SetBool is skipped while the Animator is inactive.
    /// </summary>
    protected virtual void OnEnable()
    {
        SetInteractableAnimation(visuallyInteractable);
        SetPulsingAnimation(Pulsing);
    }

    protected virtual void OnDisable()
    {
        temporaryPulse = false;

        Reset();
    }

    private void Update()
    {
        // Turns the highlight 50 degrees per second in unscaled time, so it keeps turning while
        // the game is paused.
        if (canRotateHightlight && highlight != null)
        {
            // We need it to have a nice little twinkle.
            highlight.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
        }
    }

    /// <summary>
    /// True whenever no press is in progress on this button. It starts true and is set by exit, by
    /// a click and by Reset; only pointer down clears it.
    /// </summary>
    private bool hasExited = true;
    /// <summary>
    /// Unity also calls a method with this name in the editor when the component is reset.
    /// </summary>
    protected void Reset()
    {
        hasExited = true;
        dragging = false;
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if (Interactable && animator != null)
            animator.SetBool("Pressed", true);

        hasExited = false;
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        // If the pointer left before release, Pressed is left alone because the exit handler
        // already cleared it.
        if (Interactable && !hasExited && animator != null)
            animator.SetBool("Pressed", false);
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (hasExited) return;

        // Ignore dragging.
        if (dragging && transform.parent != null)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.beginDragHandler);
        }

        if (Interactable && animator != null)
            animator.SetBool("Pressed", false);

        hasExited = true;
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        if (Interactable && !hasExited)
        {
            // Setting hasExited first makes any second click event for the same press do nothing.
            hasExited = true;
            Clicked(eventData);
        }
    }

    protected virtual void Clicked(PointerEventData eventData)
    {
        OnClick();
    }

    protected virtual void OnClick()
    {
        // Play the action to onclick.
        if (onClickHandler != null)
            onClickHandler.Invoke();

        // Perform the visual representation of the button click.
        PlayClick();
    }

    protected virtual void PlayClick()
    {
        if (string.IsNullOrEmpty(overridePressSound))
        {
            TorvaRa.MKAudioManager.Play("ButtonClick", "Sounds");
        }
        else
        {
            // The override is read as "Library/Name", so "Sounds/Pop" would play Pop from the
            // Sounds library. Any other number of slashes plays no sound, but the Clicked trigger
            // still fires.
            string[] lBits = overridePressSound.Split('/');
            if (lBits.Length == 2)
            {
                string lSoundLibrary = lBits[0];
                string lSoundName = lBits[1];

                TorvaRa.MKAudioManager.Play(lSoundName, lSoundLibrary);
            }
        }

        if (animator != null)
            animator.SetTrigger("Clicked");
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        // Once the pointer has left, or if no press began on this button, drag events go to the
        // parent instead. The dragging flag is recorded either way.
        if (hasExited && transform.parent != null)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.beginDragHandler);
        }
        dragging = true;
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        if (hasExited && transform.parent != null)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.dragHandler);
        }
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        if (hasExited && transform.parent != null)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.endDragHandler);
        }

        dragging = false;
    }
}
