using TorvaRa;
using UnityEngine;

/// <summary>
/// This state is used once all first time sequences have been completed
/// </summary>
public class FTUCompletedState : State {

	/// <summary>
	/// Terminal state: does nothing, so the introductions end until GameState is re-entered.
	/// </summary>
	public FTUCompletedState() { }
}
