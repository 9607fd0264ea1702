/**
 * ExplorationState represents the general state of a cat that is free-roaming
 * around the house.
 *
 */

using UnityEngine;

/// <summary>
/// Exploration never runs its own logic; each Execute immediately hands over to VisitingState.
/// </summary>
public class ExplorationState : State
{
	// ---------------------------------------------- //
	// State methods
	// ---------------------------------------------- //

	public override void Execute ()
	{
		Exit ();
	} // Execute()


	public override void Exit ()
	{
		house.StateMachine.ChangeState (new VisitingState ());
	} // Exit()

} // ExplorationState
