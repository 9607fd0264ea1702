/// <summary>
/// A reward that hands out a value of type T when it is applied.
/// </summary>
public interface IReward<T>
{
}
