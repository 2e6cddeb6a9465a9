/// <summary>
/// A UI that the player has open and that must close at once when an event (such as being caught)
/// takes over; PlayerController keeps the one registered.
/// </summary>
public interface IInterruptibleUI
{
    void ForceClose();
}
