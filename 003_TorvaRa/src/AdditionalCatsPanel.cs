/*
 * Lets the player buy up to three extra cat slots for a room, paying in gems. ShowForRoom stores
 * the room and shows the panel, and OnShow rebuilds the slot toggles from the room's owned count.
 * Active slots always stay a prefix (first, first two, or all three): the three toggle handlers
 * switch earlier slots on or later slots off to keep it that way. After each change UpdateGemCost
 * recomputes the price. OnAddCatSlot then spends the gems and sets the room's count to the number
 * of active slots.
 */
using UnityEngine;
using TMPro;

public class AdditionalCatsPanel : Panel
{
    [SerializeField]
    private TextMeshProUGUI titleBack;
    [SerializeField]
    private TextMeshProUGUI titleFront;

    [SerializeField, Header("Slots")]
    private CatSlotButton firstSlot;
    [SerializeField]
    private CatSlotButton secondSlot;
    [SerializeField]
    private CatSlotButton thirdSlot;

    [SerializeField, Header("Adding slots")]
    private KittyButton addCatsButton;
    [SerializeField]
    private TextMeshProUGUI addCatGemCost;

    /// <summary>
    /// Set by ShowForRoom; while null, the slot check, pricing and purchase all return without
    /// doing anything.
    /// </summary>
    private RoomManager room;
    /// <summary>
    /// Cached by UpdateGemCost so OnAddCatSlot charges exactly the price that was last shown.
    /// </summary>
    private int totalGemCost;

    public delegate void CompletionDelegate();
    CompletionDelegate completionDelegate;

    protected override void OnShow()
    {
        base.OnShow();

        CheckRoomSlots();
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    /// <summary>
    /// The same name goes on both title layers. Show runs even for a null room, but the slots then
    /// keep their previous state.
    /// </summary>
    public void ShowForRoom(RoomManager room, CompletionDelegate completionDelegate = null)
    {
        this.room = room;
        this.completionDelegate = completionDelegate;

        if(room != null)
        {
            var title = room.Name;
            titleFront.text = title;
            titleBack.text = title;
        }

        Show();
    }

    private void CheckRoomSlots()
    {
        if(room == null)
        {
            return;
        }

        // Clears every slot so the owned count alone decides the starting state, whatever was
        // shown last time.
        firstSlot.IsActive = secondSlot.IsActive = thirdSlot.IsActive = false;

        // Owned slots are switched on and the next slot is pre-selected through its toggle. With 1
        // owned, the first is set and OnSecondAction turns the second on. Any other count, such as
        // 3, leaves all slots inactive and the price at zero.
        switch (room.RoomKitties.AdditionalNumberOfCats)
        {
            case 0:
                {
                    OnFirstAction();
                    break;
                }
            case 1:
                {
                    firstSlot.IsActive = true;
                    OnSecondAction();
                    break;
                }
            case 2:
                {
                    firstSlot.IsActive = true;
                    secondSlot.IsActive = true;
                    OnThirdAction();
                    break;
                }
        }

        UpdateGemCost();
    }

    /// <summary>
    /// Turning the first slot off also turns off the two after it, since later slots need it.
    /// </summary>
    public void OnFirstAction()
    {
        firstSlot.IsActive = !firstSlot.IsActive;

        if(!firstSlot.IsActive)
        {
            secondSlot.IsActive = false;
            thirdSlot.IsActive = false;
        }

        UpdateGemCost();
    }

    /// <summary>
    /// Turning the second slot on turns the first on; turning it off turns the third off.
    /// </summary>
    public void OnSecondAction()
    {
        secondSlot.IsActive = !secondSlot.IsActive;

        if (secondSlot.IsActive)
        {
            firstSlot.IsActive = true;
        }
        else
        {
            thirdSlot.IsActive = false;
        }

        UpdateGemCost();
    }

    public void OnThirdAction()
    {
        thirdSlot.IsActive = !thirdSlot.IsActive;

        if(thirdSlot.IsActive)
        {
            firstSlot.IsActive = true;
            secondSlot.IsActive = true;
        }

        UpdateGemCost();
    }

    private void UpdateGemCost()
    {
        if (room == null)
        {
            return;
        }

        var cost = 0;

        // A slot the room already owns is shown active but not charged. With 1 owned and the first
        // two active, only SecondCatCost is added.
        if(firstSlot.IsActive && room.RoomKitties.AdditionalNumberOfCats < 1)
        {
            cost += PlayerDataManager.Instance.AdditionalCats.FirstCatCost;
        }

        if (secondSlot.IsActive && room.RoomKitties.AdditionalNumberOfCats < 2)
        {
            cost += PlayerDataManager.Instance.AdditionalCats.SecondCatCost;
        }

        // The third slot is never counted as owned here, so it is charged whenever it is active.
        if (thirdSlot.IsActive)
        {
            cost += PlayerDataManager.Instance.AdditionalCats.ThirdCatCost;
        }

        totalGemCost = cost;

        addCatGemCost.text = string.Format("<sprite name=\"Gem\"> {0}", cost);

        // A zero total disables the button and stops its pulse, so nothing can be bought for free.
        addCatsButton.Interactable = totalGemCost > 0;
        addCatsButton.Pulsing = totalGemCost > 0;
    }

    public void OnAddCatSlot()
    {
        if (room == null)
        {
            return;
        }

        if (BetterSingleton<PlayerCurrency>.Instance.SpendGems(totalGemCost, string.Empty, "additionCatSlot"))
        {
            // The new total is the number of active slots; because they form a prefix, this equals
            // the highest selected slot.
            room.RoomKitties.SetAdditionalCats( (firstSlot.IsActive ? 1 : 0) + (secondSlot.IsActive ? 1 : 0) + (thirdSlot.IsActive ? 1 : 0) );
            if (completionDelegate != null)
            {
                completionDelegate();
            }
        }
        else
        {
            // Switch the shop panel to the gem tab
            var shop = Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>();
            if (shop != null)
            {
                shop.SelectTab(1);
            }
        }

        // The panel hides both after a purchase and after being sent to the shop.
        Hide();
    }
}
