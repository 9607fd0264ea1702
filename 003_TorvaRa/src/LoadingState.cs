/*
 * A state with no behavior of its own; it inherits the empty Enter, Execute and Exit.
 */
using UnityEngine;
using TorvaRa;

public class LoadingState : State {

}
