/*
 * Builds a square grid of hex fields in axial (R,S) coordinates, converts between those
 * coordinates and world positions, and records which entity or obstacle occupies each field. Awake
 * fills the grid, blocks the fields under child HexObstacle objects and passes the grid to the
 * Pathfinder. Each frame, Update casts the mouse ray onto the terrain to find the hovered field
 * and moves the hover marker. On left-button release it selects the unit on that field and opens
 * or closes barn production. Other classes read fields through GetField and request paths through
 * the locked CalculatePath methods.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using AOT;
using AStar;

using System;
using System.Collections.Generic;


/// <summary>
/// Because this is a struct, GetField and CurrentField hold copies, so changes must be written into
/// m_Grid itself.
/// </summary>
public struct HexField
{
	public RSIndex Index;
	public Vector2 Position;

	public HexEntity Entity;

	public bool Block;

	public HexField(RSIndex index, Vector2 position)
	{
		Index = index;
		Position = position;

		Entity = null;
		Block = false;
	}
}


public class HexMap : SceneSingleton<HexMap>
{
	public int GridSize = 32;
	public int FieldSize = 4;

	private HexField[,] m_Grid;
	private Pathfinder m_Pathfinder;

	[System.NonSerialized]
	public Vector2 HexDir;

	public bool IsMouseOnTerrain;

	public Vector3 MousePointer;
	public RSIndex FieldPointer;
	public Vector3 FieldPosition;

	public HexField CurrentField;

	public GameObject HexHover;
	public GameObject HexSelect;

	public Unit SelectedUnit;
	public Barn SelectedBarn;


	protected override void Awake()
	{
		base.Awake();

		// Step for one S index. Normalizing (sqrt(3)/4, 3/4) gives (0.5, 0.866), so with FieldSize
		// 4 HexDir is (2, 3.46) and neighbouring field centres lie 4 units apart.
		HexDir = FieldSize * new Vector2(Mathf.Sqrt(3) / 2 / 2, 3f / 4f).normalized;

		HexHover.transform.localScale = Vector3.one * 0.3f * this.FieldSize;

		m_Grid = new HexField[GridSize, GridSize];
		
		for (int r = 0; r < GridSize; r++)
		{
			for (int s = 0; s < GridSize; s++)
			{
				// Array slot [r,s] is converted with FromArrayIndex, so each stored Index is in
				// map coordinates rather than array coordinates.
				RSIndex index = new RSIndex(r, s).FromArrayIndex();
				m_Grid[r,s] = new HexField(index, SamplePosition(index));
			}
		}

		m_Pathfinder = new Pathfinder(GridSize, GridSize, m_Grid);

		//Load all HexObstacle...
		HexObstacle[] obs = GetComponentsInChildren<HexObstacle>();

		for(int i=0;i<obs.Length;i++)
		{
			RSIndex ind = SampleIndex(CivMath._3DTo2D(obs[i].transform.position));
			// The obstacle's HexSize is the radius of the blocked area; fields that fall outside
			// the grid are skipped.
			SetHexFieldBlock(ind, obs[i].HexSize);
		}
	}
	
	void Update()
	{
		LayerMask mask= 1 << LayerMask.NameToLayer("Terrain");
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;

		// Reset every frame, so hover and click handling only run when this frame's ray hits a
		// field inside the grid.
		IsMouseOnTerrain = false;
		// The UI test comes first, so while the pointer is over UI the field pointer keeps its
		// previous value.
		if (!IsMouseOverUI() && Physics.Raycast(ray, out hit, 500f, mask.value))
		{
			MousePointer = hit.point;

			FieldPointer = SampleIndex(CivMath._3DTo2D(MousePointer));

			// SampleIndex can return indices off the map where the terrain extends past the grid;
			// those hits are ignored.
			if (FieldPointer.ToArrayIndex().IsInRange(GridSize))
			{
				FieldPosition = CivMath._2DTo3D(SamplePosition(FieldPointer));

				// Snapshot of the grid entry taken this frame.
				CurrentField = GetField(FieldPointer);

				IsMouseOnTerrain = true;
			}
		}

		// The barn ray skips the UI test, so SelectedBarn is refreshed every frame regardless of
		// the pointer.
		mask = 1 << LayerMask.NameToLayer("Barn");
		SelectedBarn = null;
		if(Physics.Raycast(ray, out hit, 500f, mask.value))
		{
			SelectedBarn = hit.transform.GetComponentInParent<Barn>();
		}

		if (IsMouseOnTerrain)
		{
			HexHover.SetActive(true);
			HexHover.transform.position = FieldPosition;
			
			if (Input.GetMouseButtonUp(0))
			{
				// The 'as' cast yields null for an empty field or a non-unit entity, which clears
				// the selection.
				this.SelectedUnit = CurrentField.Entity as Unit;

				// Production follows the barn ray, not the clicked field.
				if (SelectedBarn != null)
				{
					SceneSingleton<BarnProduction>.Instance.Activate(SelectedBarn);
				}
				else
				{
					SceneSingleton<BarnProduction>.Instance.Deactivate();                  
				}
			}
		}
		else
		{
			HexHover.SetActive(false);
		}
	}

	/// <summary>
	/// Writes entity into every field within radius hex steps of source. The s range is also
	/// bounded so that |r+s| &lt;= radius; for example, radius 1 visits 2+3+2 = 7 fields. Fields
	/// outside the grid are skipped, and passing null clears the area.
	/// </summary>
	public void SetHexFieldEntity(RSIndex source, int radius, HexEntity entity)
	{
		for (int r = -radius; r <= radius; r++)
		{
			int lMin = Mathf.Max(-radius, -r - radius);
			int lMax = Mathf.Min(radius, -r + radius);

			for (int s = lMin; s <= lMax; s++)
			{
				RSIndex index = source + new RSIndex(r, s);

				index = index.ToArrayIndex();
				if (index.R >= 0 && index.S >= 0 && index.R < GridSize && index.S < GridSize)
				{
					m_Grid[index.R, index.S].Entity = entity;
				}
			}
		}
	}

	/// <summary>
	/// Same hex-area walk as SetHexFieldEntity, but it sets Block; nothing in this class clears the
	/// flag again.
	/// </summary>
	public void SetHexFieldBlock(RSIndex source, int radius)
	{
		for (int r = -radius; r <= radius; r++)
		{
			int lMin = Mathf.Max(-radius, -r - radius);
			int lMax = Mathf.Min(radius, -r + radius);

			for (int s = lMin; s <= lMax; s++)
			{
				RSIndex index = source + new RSIndex(r, s);

				index = index.ToArrayIndex();
				if (index.R >= 0 && index.S >= 0 && index.R < GridSize && index.S < GridSize)
				{
					m_Grid[index.R, index.S].Block = true;
				}
			}
		}
	}

	/// <summary>
	/// Returns false as soon as a field in the area holds an entity, is blocked or lies outside the
	/// grid, so any area that touches the edge counts as occupied. Radius 0 checks only source.
	/// </summary>
	public bool IsAreaEmpty(RSIndex source, int radius)
	{
		for (int r = -radius; r <= radius; r++)
		{
			int lMin = Mathf.Max(-radius, -r - radius);
			int lMax = Mathf.Min(radius, -r + radius);

			for (int s = lMin; s <= lMax; s++)
			{
				RSIndex index = source + new RSIndex(r, s);

				index = index.ToArrayIndex();

				if (index.R >= 0 && index.S >= 0 && index.R < GridSize && index.S < GridSize)
				{
					if (m_Grid[index.R, index.S].Entity != null || m_Grid[index.R, index.S].Block)
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Expects raw array indices in 0..GridSize-1 and does no range check.
	/// </summary>
	public HexField GetField(int r, int s)
	{
		return m_Grid[r, s];
	}
	/// <summary>
	/// Takes map coordinates and converts them to array indices first.
	/// </summary>
	public HexField GetField(RSIndex ind)
	{
		ind = ind.ToArrayIndex();

		return GetField(ind.R, ind.S);
	}

	/// <summary>
	/// Field centre is (2*HexDir.x*r + HexDir.x*s, HexDir.y*s); with FieldSize 4, (1,1) maps to (6,
	/// 3.46).
	/// </summary>
	public Vector2 SamplePosition(int r, int s)
	{
		Vector2 pos = new Vector2(2 * this.HexDir.x * r, 0);
		pos += this.HexDir * s;

		return pos;
	}

	public Vector2 SamplePosition(RSIndex ind)
	{
		return SamplePosition(ind.R,ind.S);
	}

	/// <summary>
	/// Inverse of SamplePosition. It scales by FieldSize, then picks the cell by flooring three
	/// skewed axes and combining them. For example, (4,0) scales to (1,0): q = 2, r = floor(5/3) =
	/// 1, s = floor(2/3) = 0, giving (1,0). The result may lie outside the grid.
	/// </summary>
	public RSIndex SampleIndex(Vector2 pos)
	{
		pos /= FieldSize; //resize down to R,S

		int q = (int)Mathf.Floor(pos.x + Mathf.Sqrt(3) * pos.y + 1);

		int r = (int)Mathf.Floor((Mathf.Floor(2 * pos.x + 1) + q) / 3);
		int s = (int)Mathf.Floor((q + Mathf.Floor(-pos.x + Mathf.Sqrt(3) * pos.y + 1)) / 3);
		// Removes the S share from the combined axis so the result matches the (R,S) layout used
		// by SamplePosition.
		r = r - s;

		//Result:
		return new RSIndex(r, s);
	}

	/// <summary>
	/// Uses each entity's HexIndex and the start entity's HexSize. The lock lets only one caller
	/// use the pathfinder at a time.
	/// </summary>
	public int CalculatePath(HexEntity startEntity, HexEntity goalEntity, List<RSIndex> result)
	{
		lock (m_Pathfinder)
		{
			return m_Pathfinder.Calculate(startEntity.HexIndex, goalEntity.HexIndex, startEntity.HexSize, startEntity, goalEntity, result);
		}
	}

	/// <summary>
	/// Variant with explicit coordinates and footprint, locked the same way.
	/// </summary>
	public int CalculatePath(RSIndex start, RSIndex goal, int entitySize, HexEntity startEntity, HexEntity goalEntity, List<RSIndex> result)
	{
		lock (m_Pathfinder)
		{
			return m_Pathfinder.Calculate(start, goal, entitySize, startEntity, goalEntity, result);
		}
	}


	/// <summary>
	/// False when the scene has no EventSystem.
	/// </summary>
	public static bool IsMouseOverUI()
	{
		EventSystem cur = EventSystem.current;
		return cur != null && cur.IsPointerOverGameObject();
	}
}
