/*
 * Drives turn order and the human player's input. Start places player 0's barn near the map
 * interior. Each Update steps the current player, and hands over to the next as soon as the player
 * reports finished; after the last player it calls OnTurnEnd, which counts rounds and detects game
 * over. The rest of Update hides the round panel on AI turns and refreshes it on human ones,
 * toggles the game menu on Escape, and turns right-clicks on terrain into move or attack
 * coroutines for a selected unit of the human current player.
 */
using UnityEngine;
using System.Collections;

public class RoundManager : SceneSingleton<RoundManager>
{
    /// <summary>
    /// Passed by ref to FindUndoneUnit; when that returns true, the unit written here is selected
    /// and the camera is centred on it.
    /// </summary>
    private Unit m_UndoneUnit = null;
    /// <summary>
    /// The unit the movable-field overlay was last drawn for, so the overlay is rebuilt only when
    /// the selection changes.
    /// </summary>
    private Unit m_LastSelectedUnit = null;
    private int m_CurrentPlayerIdx = 0;
    /// <summary>
    /// Starts as -1 and is reset to it on AI turns, so the round panel is shown again on the next
    /// human frame.
    /// </summary>
    private ActionState m_LastActionState = (ActionState)(-1);
    [SerializeField] private bool m_GameOver = false;
    [SerializeField] private Barn m_BarnPrefab;

    public Player[] Players;
    [System.NonSerialized] public int RoundCount = 0; 

    public Player CurrentPlayer { get { return Players[m_CurrentPlayerIdx]; } }

    /// <summary>
    /// Units selects the next unfinished unit and centres the camera on it; Production opens the
    /// barn panel for the current player's barn; the other states do nothing.
    /// </summary>
    public void ExecuteActionState(ActionState state)
    {
        switch (state)
        {
            case ActionState.Units:
                if (CurrentPlayer.FindUndoneUnit(ref m_UndoneUnit))
                {
                    BarnProduction.Instance.Deactivate();
                    m_LastSelectedUnit = null;
                    HexMap.Instance.SelectedUnit = m_UndoneUnit;
                    CameraBehaviour.Instance.transform.position = m_UndoneUnit.transform.position;
                }
                break;
            case ActionState.Production:
                BarnProduction.Instance.Activate(CurrentPlayer.MyBarn);
                CameraBehaviour.Instance.transform.position = CurrentPlayer.MyBarn.transform.position;
                break;
            case ActionState.Upgrade:
                break;
            default:
                break;
        }
    }

    public void OnClickFinishRound()
    {
        BarnProduction.Instance.Deactivate();
        CurrentPlayer.Done();
    }

    /// <summary>
    /// Picks a random array-space tile: with GridSize 40, spread is 10, so each component is 13
    /// plus a value in 0..9. The tile is then converted to axial coordinates before it is looked
    /// up.
    /// </summary>
    private void Start()
    {
        var spread = HexMap.Instance.GridSize / 4;
        var index = new RSIndex(Random.Range(0, spread), Random.Range(0, spread));
        index += new RSIndex(HexMap.Instance.GridSize / 3, HexMap.Instance.GridSize / 3);


        index = index.FromArrayIndex();
        var field = HexMap.Instance.GetField(index);
        var position = CivMath._2DTo3D(field.Position);

        var barn = (Barn)Instantiate(m_BarnPrefab, position, Quaternion.AngleAxis(Random.value * 360f, Vector3.up));
        barn.transform.parent = HexMap.Instance.transform;
        // Only player 0 receives a barn here, and OnTurnEnd reads that barn's hit points.
        barn.Owner = Players[0];
        barn.HexIndex = index;

        HexMap.Instance.SetHexFieldEntity(index, barn.HexSize, barn);
        Players[0].MyBarn = barn;
        CameraBehaviour.Instance.transform.position = barn.transform.position;
    }

    private void Update()
    {
        if (!m_GameOver)
        {

            if (m_CurrentPlayerIdx < 0 || m_CurrentPlayerIdx >= Players.Length)
            {
                m_CurrentPlayerIdx = 0;
            }

            // Several players can finish within one frame; the loop stops at the first player who
            // is still busy.
            while (m_CurrentPlayerIdx < Players.Length)
            {
                var player = Players[m_CurrentPlayerIdx];

                if (!player.IsRunning)
                {
                    player.BeginTurn();
                }

                player.UpdateTurn();

                if (player.IsFinish)
                {
                    player.EndTurn();
                    if (m_CurrentPlayerIdx + 1 == Players.Length)
                    {
                        // Setting -1 before the increment below wraps the index to 0, so player 0
                        // begins the new round in the same frame.
                        m_CurrentPlayerIdx = -1;
                        OnTurnEnd();
                    }
                }
                else
                {
                    break;
                }

                m_CurrentPlayerIdx += 1;
            }

            // Update roundPanel.
            if (CurrentPlayer.IsAI)
            {
                m_LastActionState = (ActionState)(-1);
                UIRoundManager.Instance.Hide();

                // Combat music plays on AI turns only while that player has units.
                if (CurrentPlayer.MyUnits.Count> 0 && MusicManager.InstanceExist)
                    MusicManager.Instance.PlayCombat();
            }
            else
            {
                // The panel is redrawn only when the human player's action state changes, not
                // every frame.
                if (m_LastActionState != CurrentPlayer.MyState)
                {
                    m_LastActionState = CurrentPlayer.MyState;
                    UIRoundManager.Instance.Show(CurrentPlayer);
                }

                if(MusicManager.InstanceExist)
                    MusicManager.Instance.PlayNormal();
            }
        }

        // UIGameMenu
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (UIGameMenu.Instance.Shown)
            {
                UIGameMenu.Instance.Hide();
            }
            else
            {
                UIGameMenu.Instance.Show();
            }
        }

        // UIUnitManager + Select Tiles
        var unit = HexMap.Instance.SelectedUnit;
        if (unit != null)
        {
            UIUnitManager.Instance.Show(unit);
        }
        else
        {
            UIUnitManager.Instance.Hide();
            HexMapOverlay.Instance.HideMoveableFields();
            m_LastSelectedUnit = null;
        }

        // Path/Combat
        if (unit != null && unit.Owner == CurrentPlayer && !CurrentPlayer.IsAI)
        {
            // Select Tiles
            if (unit != m_LastSelectedUnit)
            {
                m_LastSelectedUnit = unit;
                HexMapOverlay.Instance.ShowMoveableFields(unit.HexIndex, unit.CurrentActionPoints);
            }

            // Skip
            if (Input.GetKeyUp(KeyCode.X))
            {
                unit.SkipTurn = true;
            }

            if (HexMap.Instance.IsMouseOnTerrain)
            {
                var field = HexMap.Instance.CurrentField;

                // Requires an open field other than the unit's own, an idle unit and a
                // right-button press this frame; an empty field means walk, and an occupied one
                // means walk and attack.
                if (!field.Block && unit.CurrentState == Unit.State.Idle && field.Index != unit.HexIndex && Input.GetMouseButtonDown(1))
                {
                    if (field.Entity == null)
                    {
                        // MOVE
                        StartCoroutine(WalkTo(unit, field.Index));
                    }
                    else
                    {
                        // ATTACK
                        StartCoroutine(WalkToAndAttack(unit, field.Entity));
                    }
                }
            }
        }
        else
        {
            m_LastSelectedUnit = null;
        }
    }

    /// <summary>
    /// Game over is decided only by player 0's barn reaching zero hit points; RoundCount still
    /// increments on that turn.
    /// </summary>
    private void OnTurnEnd()
    {
        // Analyze Score
        if (Players[0].MyBarn.CurrentHitPoints <= 0)
        {
            m_GameOver = true;

            UIGameOver.Instance.Show();
        }

        // Store Data
        RoundCount += 1;
    }


    /// <summary>
    /// Walks the path one tile at a time, reading movePath from Count-2 down to 0. The list is
    /// therefore treated as target-first, with the unit's current tile as its last entry.
    /// </summary>
    private IEnumerator WalkTo(Unit unit, RSIndex target)
    {
        var movePath = new System.Collections.Generic.List<RSIndex>();
        HexMap.Instance.CalculatePath(unit.HexIndex, target, unit.HexSize, unit, null, movePath);

        var moveIndex = movePath.Count - 2;
        var inMovement = true;
        while (inMovement)
        {
            // Waits while the previous step is still animating before issuing the next one.
            if (unit.CurrentState == Unit.State.Walk)
            {
                yield return null;
                continue;
            }

            if (moveIndex >= 0)
            {
                var targetIndex = movePath[moveIndex];
                moveIndex -= 1;
                // A false return from the unit stops the walk, for example when it can move no
                // further.
                inMovement = unit.WalkTo(targetIndex, false);

                if (inMovement && HexMap.Instance.SelectedUnit == unit)
                {
                    // The overlay is hidden during movement and rebuilt at the end from the new
                    // tile and remaining action points.
                    HexMapOverlay.Instance.HideMoveableFields();
                }
            }
            else
            {
                break;
            }

            yield return null;
        }

        if (HexMap.Instance.SelectedUnit == unit)
        {
            HexMapOverlay.Instance.ShowMoveableFields(unit.HexIndex, unit.CurrentActionPoints);
        }
    }

    /// <summary>
    /// Like WalkTo, except that it stops at index 1, so it never steps onto the target's tile.
    /// Before each step it checks whether an enemy target is already within reach.
    /// </summary>
    private IEnumerator WalkToAndAttack(Unit unit, HexEntity target)
    {
        var movePath = new System.Collections.Generic.List<RSIndex>();
        HexMap.Instance.CalculatePath(unit, target, movePath);

        var moveIndex = movePath.Count - 2;
        var inAttackRange = false;
        var inMovement = true;
        while (inMovement)
        {
            if (unit.CurrentState == Unit.State.Walk)
            {
                yield return null;
                continue;
            }

            if (unit.Owner != target.Owner && unit.IsInRange(target))
            {
                inAttackRange = true;
                break;
            }

            if (moveIndex > 0)
            {
                var targetIndex = movePath[moveIndex];
                moveIndex -= 1;
                inMovement = unit.WalkTo(targetIndex, false);

                if (inMovement && HexMap.Instance.SelectedUnit == unit)
                {
                    HexMapOverlay.Instance.HideMoveableFields();
                }
            }
            else
            {
                break;
            }

            yield return null;
        }

        if (inAttackRange)
        {
            // Waits for the attack to finish so that the overlay shows the action points left
            // after it.
            yield return StartCoroutine(unit.Attack(target));
        }

        if (HexMap.Instance.SelectedUnit == unit)
        {
            HexMapOverlay.Instance.ShowMoveableFields(unit.HexIndex, unit.CurrentActionPoints);
        }
    }
}
