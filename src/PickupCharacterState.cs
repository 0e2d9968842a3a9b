/// <summary>
/// Movement states a character can be in, from idle through jumping.
/// </summary>
public enum PickupCharacterState
{
    Idle,
    Walking,
    Trotting,
    Running,
    Jumping,
}
