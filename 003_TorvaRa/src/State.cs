/*
 * Base for every state: the constructor stores the HouseController singleton in the protected
 * house field, and Enter, Execute and Exit do nothing unless a subclass overrides them.
 * StateMachine calls Enter on each change and Execute on each update.
 */
using UnityEngine;
using TorvaRa;

public class State : IState {
    protected HouseController house;

    public State() {
        if (house == null) {
            house = HouseController.Instance;
        }
    }

    public virtual void Enter() { }

    public virtual void Execute() { }

    public virtual void Exit() { }
}
