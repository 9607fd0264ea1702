using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI objects shown only while an event of one category is themed on a panel.
/// </summary>
[Serializable]
public class ThemeUIGroup
{
    [SerializeField]
    private SpecialEventManager.EventCategory eventCategory = SpecialEventManager.EventCategory.None;

    [SerializeField]
    private List<GameObject> themeObjects;

    /// <summary>
    /// Shows the groups matching the event's category and hides every other group. A null event
    /// counts as category None.
    /// </summary>
    public static void UpdateThemeUI(List<ThemeUIGroup> themeUIGroups, SpecialEvent specialEvent)
    {
        if (themeUIGroups == null)
        {
            return;
        }

        SpecialEventManager.EventCategory category = specialEvent != null ? specialEvent.EventCategory : SpecialEventManager.EventCategory.None;

        foreach (ThemeUIGroup themeUIGroup in themeUIGroups)
        {
            if (themeUIGroup == null || themeUIGroup.themeObjects == null)
            {
                continue;
            }

            foreach (GameObject themeObject in themeUIGroup.themeObjects)
            {
                if (themeObject != null)
                {
                    themeObject.SetActive(themeUIGroup.eventCategory == category);
                }
            }
        }
    }
}
