using UnityEngine;

public class LevelProgressCompleteBehaviour : StateMachineBehaviour
{
    // Hide the particles attached to the SourceCollection Prefab
    public override void OnStateExit( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
    {
        // Hides the particles shown after a card assignment once the level progress animation
        // ends.
        InventoryCatCollectionPanel catCollectionPanel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
        if( catCollectionPanel.Type != InventoryCatCollectionPanel.CollectionType.AssignCard ) {
            return;
        }
        // Hide particles attached to Source Collection.
        catCollectionPanel.Particles.gameObject.SetActive( false );
    }
}
