/// <summary>
/// Cast from the animator's CurrentAttack integer, so the order sets the numbers.
/// </summary>
public enum PlayerAttacks
{
    SideGround,
    UpGround,
    SideAir,
    UpAir,
    DownAir,
}
