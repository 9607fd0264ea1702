/// <summary>
/// A state of a StateMachine.
/// </summary>
public interface IState
{
    void Enter();
    void Execute();
    void Exit();
}
