/*
 * Shows a game-loop explanation panel and completes when that panel is hidden. PrepareMoment
 * subscribes to PanelManager's onPanelHidden before opening the panel. TriggerComplete
 * unsubscribes, completes the moment and triggers RR7_Renovation.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "StoryMomentRoomRenovationExploreLoop.asset", menuName = "KittyKeeper/StoryMoments/MomentRoomRenovationExploreLoop")]
public class StoryMomentRoomRenovationExploreLoop : StoryMoment
{
  [SerializeField]
  [Header("Game loop")]
  private GameLoopPanel.GameLoop loopToShow;

  public override bool IsUIMoment()
  {
    return true;
  }

  private void ShowLoop()
  {
    GameLoopPanel panel = PanelManager.Instance.GetPanel<GameLoopPanel>();
    // With no GameLoopPanel, nothing is shown and the moment stays open.
    if (panel == null)
      return;
    panel.ShowWithGameLoop(this.loopToShow);
  }

  public override void PrepareMoment(bool firstMomentAfterRestart = false)
  {
    if (this.prepared)
      return;
    base.PrepareMoment(false);
    // Removing first keeps a single subscription.
    PanelManager.Instance.onPanelHidden -= new PanelManager.PanelDelegate(this.OnPanelHidden);
    PanelManager.Instance.onPanelHidden += new PanelManager.PanelDelegate(this.OnPanelHidden);
    this.ShowLoop();
  }

  private void OnPanelHidden(Panel panel)
  {
    // Any GameLoopPanel being hidden completes the moment, not only the one opened here.
    if (!(panel is GameLoopPanel))
      return;
    this.TriggerComplete();
  }

  public override void TriggerMoment()
  {
    base.TriggerMoment();
  }

  protected override void TriggerComplete()
  {
    PanelManager.Instance.onPanelHidden -= new PanelManager.PanelDelegate(this.OnPanelHidden);
    StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
    base.TriggerComplete();
    StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.RR7_Renovation, true);
  }
}
