/*
 * Lists every treat from TreatsManager as a cell in a scroll view and shows the player's cookie,
 * cupcake and jelly mice counts at the top. Cells are built on each show and destroyed on hide.
 * UpdateAmounts refreshes the counters, either all at once or for one treat with a pulse
 * animation. The index helpers map a pack amount or a treat to its position in the configured
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Ralleno.Framework20;
using TorvaRa;
using TorvaRa.DTO;
using TorvaRa.Networking.Response;
using TorvaRa.Networking.Response.UserData;
using TorvaRa.Networking.CustomResponse;

public class ShopTreatsPanel : Panel
{
    //Scroll-view

    [SerializeField]
    [Header("Scroll-view")]
    private Transform scrollContent;

    [SerializeField]
    private ShopTreatCell shopTreatCellPrefab;

    //Currency - top-left

    [SerializeField]
    [Header("Treats")]
    private Transform cookie;

    [SerializeField]
    private TextMeshProUGUI cookieAmount;

    [SerializeField]
    private Transform cupcake;

    [SerializeField]
    private TextMeshProUGUI cupcakeAmount;

    [SerializeField]
    private Transform jellyMice;

    [SerializeField]
    private TextMeshProUGUI jellyMiceAmount;

    /// <summary>
    /// Created on the first show and reused afterwards; emptied on each hide.
    /// </summary>
    private List < ShopTreatCell > cells;

    private TreatItem selectedTreat;
    private int selectedTreatAmount;
    private int selectedTreatIndex;

    protected override void OnShow()
	{
		base.OnShow();

		FillItems();
	}

	protected override void OnHide()
	{
		ClearItems();

		base.OnHide();
	}

	private void ClearItems()
	{
		if ( scrollContent == null )
			return;
		
		foreach ( Transform t in scrollContent )
		{
			Destroy( t.gameObject );
		}

		cells.Clear();
	}

	private void FillItems()
	{
		if ( cells == null ) 
		{
			cells = new List < ShopTreatCell > ();
		}

        ShopTreatCell cell;

		foreach ( TreatItem item in TreatsManager.Instance.Treats )
		{
			cell = Instantiate < ShopTreatCell > ( shopTreatCellPrefab, scrollContent );

			if ( cell == null )
				continue;

			// Each cell starts with the first configured pack amount.
			cell.Configure( item, PlayerDataManager.Instance.Treats.PackAmounts[0] );
            UpdateAmounts();
			cells.Add( cell );
		}
    }

    private int GetTreatPackCost()
    {
        // The price comes from this panel's selected treat and selected pack amount fields.
        return PlayerDataManager.Instance.Treats.GetTreatCostWithPack(selectedTreat, selectedTreatAmount);
    }

    private string GetTreatAmount(string treatName)
    {
        // Looks the treat up by its display name and returns the count as text.
        return string.Format("{0}", BetterSingleton<PlayerTreats>.Instance.GetTreat(treatName).amount);
    }

    private void SetTrigger( ref Transform transform )
    {
        // The transform must carry an Animator that has a "TreatPulse" trigger.
        transform.GetComponent<Animator>().SetTrigger("TreatPulse");
    }

    public void UpdateAmounts(Treat treat = null)
    {
        // With no argument, all three counters refresh without animation; with a treat, only its
        // counter refreshes and its icon pulses, and an unknown name changes nothing.
        if ( treat == null )
        {
            cookieAmount.text = GetTreatAmount("Cookie");
            cupcakeAmount.text = GetTreatAmount("Cupcake");
            jellyMiceAmount.text = GetTreatAmount("Jelly Mice");
        }
        else
        {
            switch (treat.name)
            {
                case "Cookie":
                    cookieAmount.text = GetTreatAmount(treat.name);
                    SetTrigger(ref cookie);
                    break;
                case "Cupcake":
                    cupcakeAmount.text = GetTreatAmount(treat.name);
                    SetTrigger(ref cupcake);
                    break;
                case "Jelly Mice":
                    jellyMiceAmount.text = GetTreatAmount(treat.name);
                    SetTrigger(ref jellyMice);
                    break;
            }
        }
    }

    private int GetPackIndex( int pack )
    {
        int i = 0;

        // Returns the first position whose amount equals pack; with PackAmounts {5, 10, 25}, pack
        // 10 gives 1 and pack 7 gives -1.
        foreach( int amount in PlayerDataManager.Instance.Treats.PackAmounts )
        {
            if ( pack == amount )
                return i;

            i++;
        }

        return -1;
    }

    private int GetTreatIndex( TreatItem treat )
    {
        int i = 0;

        foreach( TreatItem item in TreatsManager.Instance.Treats )
        {
            // Treats match by TreatId, not by reference.
            if ( treat.TreatId == item.TreatId )
                return i;

            i++;
        }

        return -1;
    }

    /// <summary>
    /// Shows Info page prefab of the cat biscuits
    /// </summary>
    public void OnInfo()
    {
        Singleton<PanelManager>.Instance.ShowPanel(typeof(TreatsInfoPanel), false);
    }
}
