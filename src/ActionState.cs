/// <summary>
/// The human player's turn states, in the order Player.UserTurn steps through them.
/// </summary>
public enum ActionState
{
	Upgrade,
	Production,
	Units,
	Waiting,
	Finish,
}
