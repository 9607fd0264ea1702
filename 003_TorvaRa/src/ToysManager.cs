/*
 * Holds the inspector-assigned list of toy definitions behind a static Instance and finds a toy by
 * its ToyId. The first instance to wake becomes Instance.
 */
using System.Linq;

using UnityEngine;
using TorvaRa;
using System.Collections.Generic;

public class ToysManager : MonoBehaviour {
    #region Public variables

    [SerializeField]
    private List<ToyItem> toys;

    #endregion

    #region Properties

    public static ToysManager Instance {
        get;
        private set;
    }

    public List<ToyItem> Toys {
        get {
            return toys;
        }
    }

    #endregion

    #region Mono

    private void Awake() {
        if (Instance != null)
            return;

        Instance = this;
    }

    #endregion

    #region Interface

    public ToyItem GetToyItemFromId(string toyId) {
        // A null or empty id returns null without scanning. Otherwise the first toy with a
        // matching ToyId wins, or null if none matches.
        if (string.IsNullOrEmpty(toyId))
            return null;

        return toys.FirstOrDefault(x => x.ToyId == toyId);
    }

    #endregion
}
