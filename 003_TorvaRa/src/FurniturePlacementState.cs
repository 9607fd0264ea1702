/*
 * Leaving furniture placement always hands the main state machine a fresh GameState.
 */
using UnityEngine;
using TorvaRa;

public class FurniturePlacementState : State {
    public FurniturePlacementState() { }

    public override void Exit() {
        house.StateMachine.ChangeState(new GameState());
    }
}
