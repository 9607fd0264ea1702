using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Base of every screen. PanelManager finds the panels under it and shows one at a time; a modal
/// panel is shown over the active one.
/// </summary>
public abstract class Panel : MonoBehaviour
{
    public enum PanelShowType
    {
        Modal,
        FullScreen
    }

    [SerializeField] protected PanelShowType panelShowType = PanelShowType.FullScreen;
    [SerializeField] protected Animator panelAnimator;

    /// <summary>
    /// Raised when the panel finishes hiding; UIPoolManager releases panel-scoped pools on it.
    /// </summary>
    public UnityEvent PoolScopeEvent = new UnityEvent();

    private Action onHidden;

    public PanelManager.PanelState PanelState { get; private set; }

    public PanelShowType ShowType { get { return panelShowType; } }

    protected virtual void Awake()
    {
        if (panelAnimator == null)
        {
            panelAnimator = GetComponent<Animator>();
        }
    }

    public void Show()
    {
        if (PanelState == PanelManager.PanelState.ON)
        {
            return;
        }

        PanelState = PanelManager.PanelState.ON;
        gameObject.SetActive(true);
        if (panelAnimator != null)
        {
            panelAnimator.SetTrigger("Show");
        }

        OnShow();

        if (PanelManager.Instance != null)
        {
            PanelManager.Instance.PanelShown(this);
        }
    }

    /// <summary>
    /// Hiding ends in HideComplete, called at once; a PanelHideListener on the hide animation calls
    /// it again, which does nothing.
    /// </summary>
    public virtual void Hide()
    {
        if (PanelState != PanelManager.PanelState.ON)
        {
            return;
        }

        PanelState = PanelManager.PanelState.HIDING;
        OnHide();

        if (panelAnimator != null)
        {
            panelAnimator.SetTrigger("Hide");
        }

        HideComplete();
    }

    protected void HideThenDo(Action action)
    {
        onHidden += action;
        Hide();
    }

    public void HideComplete()
    {
        if (PanelState != PanelManager.PanelState.HIDING)
        {
            return;
        }

        PanelState = PanelManager.PanelState.OFF;
        gameObject.SetActive(false);
        PoolScopeEvent.Invoke();

        if (PanelManager.Instance != null)
        {
            PanelManager.Instance.PanelHidden(this);
        }

        Action action = onHidden;
        onHidden = null;
        if (action != null)
        {
            action();
        }
    }

    protected virtual void OnShow()
    {
    }

    protected virtual void OnHide()
    {
    }

    public virtual void OnBackPressed()
    {
        Hide();
    }
}
