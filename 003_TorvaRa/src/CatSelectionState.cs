/*
 * Leaving cat selection always hands the main state machine a fresh GameState.
 */
using UnityEngine;
using TorvaRa;

public class CatSelectionState : State {

    public CatSelectionState() { }

    public override void Exit() {
        house.StateMachine.ChangeState(new GameState());
    }
}
