using System;
using UnityEngine;

/// <summary>
/// This class is used to manage states
/// </summary>
public class StateMachine {
	private IState currentState;

	public StateMachine() {}

	/// <summary>
	/// Changes to a new state
	/// </summary>
	/// <param name="newState">New state.</param>
	public void ChangeState(IState newState) {
		// Uses reference equality: a new instance of the same state type still re-enters.
		if (newState == currentState) {
			return;	
		} else {
			// The previous state's Exit is not called here; the states call ChangeState from
			// inside their own Exit.
			currentState = newState;
			currentState.Enter();
		}
	}
	
	/// <summary>
	/// Executes the current state
	/// </summary>
	public void Update() {
		if (currentState != null) {
			currentState.Execute();
		}
	}

	/// <summary>
	/// Gets the current state
	/// </summary>
	/// <returns>The current state.</returns>
	public IState GetCurrentState() {
		return currentState;
	}

	/// <summary>
	/// Returns true if the current state is the same type as the specified state
	/// </summary>
	/// <returns><c>true</c>, if state was ised, <c>false</c> otherwise.</returns>
	/// <param name="state">State.</param>
	public bool IsState(Type state) {
		// Throws if no state has been set yet. The type must match exactly; subclasses do not
		// match.
		return currentState.GetType() == state;
	}
}
