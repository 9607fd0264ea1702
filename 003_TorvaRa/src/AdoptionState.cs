/*
 * Leaving adoption always hands the main state machine a fresh GameState.
 */
using UnityEngine;
using TorvaRa;

public class AdoptionState : State {

    public AdoptionState() { }

    public override void Exit() {
        house.StateMachine.ChangeState(new GameState());
    }
}
