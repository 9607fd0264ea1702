/*
 * Leaving room selection always hands the main state machine a fresh GameState.
 */
using UnityEngine;
using TorvaRa;

public class RoomSelectionState : State {
    public RoomSelectionState() { }

    public override void Exit() {
        house.StateMachine.ChangeState(new GameState());
    }
}
