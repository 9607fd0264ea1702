using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the panels under it, shows and hides them by type and tracks the active one.
/// </summary>
public class PanelManager : Singleton<PanelManager>
{
    public enum PanelState
    {
        OFF,
        ON,
        HIDING
    }

    public delegate void PanelDelegate(Panel panel);

    public event PanelDelegate onPanelShown;
    public event PanelDelegate onPanelHidden;

    [SerializeField] private Transform scalarParent;

    private readonly Dictionary<Type, Panel> panels = new Dictionary<Type, Panel>();
    private readonly List<Panel> shownPanels = new List<Panel>();

    /// <summary>
    /// Parent for panels and reward effects created at runtime.
    /// </summary>
    public Transform ScalarParent
    {
        get { return scalarParent != null ? scalarParent : transform; }
    }

    protected override void Awake()
    {
        base.Awake();
        RegisterPanels();
    }

    private void RegisterPanels()
    {
        foreach (Panel panel in GetComponentsInChildren<Panel>(true))
        {
            if (!panels.ContainsKey(panel.GetType()))
            {
                panels.Add(panel.GetType(), panel);
            }
        }
    }

    public T GetPanel<T>() where T : Panel
    {
        return GetPanel(typeof(T)) as T;
    }

    public Panel GetPanel(Type panelType)
    {
        Panel panel;
        if (panels.TryGetValue(panelType, out panel) && panel != null)
        {
            return panel;
        }

        // Panels added after Awake are picked up on first use.
        RegisterPanels();
        panels.TryGetValue(panelType, out panel);
        if (panel == null)
        {
            Debug.LogError("[PanelManager] No panel of type " + panelType.Name);
        }
        return panel;
    }

    /// <summary>
    /// hideActivePanel false shows the panel over the active one.
    /// </summary>
    public void ShowPanel(Type panelType, bool hideActivePanel = true)
    {
        Panel panel = GetPanel(panelType);
        if (panel == null)
        {
            return;
        }

        Panel activePanel = GetActivePanel();
        if (hideActivePanel && activePanel != null && activePanel != panel)
        {
            activePanel.Hide();
        }

        panel.Show();
    }

    public void HidePanel(Type panelType)
    {
        Panel panel = GetPanel(panelType);
        if (panel != null)
        {
            panel.Hide();
        }
    }

    /// <summary>
    /// The panel shown last that is still showing, or null.
    /// </summary>
    public Panel GetActivePanel()
    {
        shownPanels.RemoveAll(p => p == null || p.PanelState != PanelState.ON);
        return shownPanels.Count > 0 ? shownPanels[shownPanels.Count - 1] : null;
    }

    public bool IsPanelActive<T>() where T : Panel
    {
        Panel panel;
        return panels.TryGetValue(typeof(T), out panel) && panel != null && panel.PanelState == PanelState.ON;
    }

    /// <summary>
    /// Creates a copy of the scene's panel of type T under parent.
    /// </summary>
    public static T CreatePanelInstance<T>(Transform parent) where T : Panel
    {
        T template = Instance.GetPanel<T>();
        if (template == null)
        {
            return null;
        }
        return Instantiate(template, parent);
    }

    public void PanelShown(Panel panel)
    {
        shownPanels.Remove(panel);
        shownPanels.Add(panel);
        if (onPanelShown != null)
        {
            onPanelShown(panel);
        }
    }

    public void PanelHidden(Panel panel)
    {
        shownPanels.Remove(panel);
        if (onPanelHidden != null)
        {
            onPanelHidden(panel);
        }
    }
}
