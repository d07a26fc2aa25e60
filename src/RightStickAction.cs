public enum RightStickAction
{
    /// <summary>
    /// Attack is 0, Shine 1, Dash 2; Attack is also the default value.
    /// </summary>
    Attack = 0,
    Shine,
    Dash,
}
