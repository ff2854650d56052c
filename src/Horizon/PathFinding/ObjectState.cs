namespace Horizon.PathFinding
{
    /// <summary>
    /// States of a mover. Wait comes first, so a new mover starts in Wait.
    /// </summary>
    public enum ObjectState
    {
        Wait,
        Idle,
        requestMove,
        requestMoveNavLine,
        Moving,
        MovingUseMouse,
        DoOther,
        FinishOther,
        Think
    }
}
