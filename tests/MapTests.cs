/*
 * Builds small HexMap objects directly, with rocks placed as HexObstacle children, and checks the
 * map's conversion between field indices and positions, its area test and its path search. Map
 * keeps the object inactive while the size, hover object and obstacles are set, so the grid is
 * only built once they are in place.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MapTests
{
	/// <summary>
	/// A HexMap as the game creates it: an object with HexMap and HexObstacle children, whose Awake
	/// builds the grid once the object becomes active.
	/// </summary>
	internal static HexMap Map(int gridSize, params RSIndex[] rocks)
	{
		Host.Start(1);
		GameObject go = new GameObject("HexMap");
		go.SetActive(false);
		HexMap map = go.AddComponent<HexMap>();
		map.GridSize = gridSize;
		map.HexHover = new GameObject("HexHover");
		foreach (RSIndex rock in rocks)
		{
			GameObject obstacle = new GameObject("Rock");
			obstacle.transform.parent = go.transform;
			// Field (R, S) lies 4 units along x per step of R, and per step of S 2 units along x
			// and 3.4641016 (2·√3) along z. This puts each obstacle on the field it names.
			obstacle.transform.position = new Vector3(4f * rock.R + 2f * rock.S, 0f, 3.4641016f * rock.S);
			obstacle.AddComponent<HexObstacle>();
		}
		go.SetActive(true);
		return map;
	}

	static RSIndex I(int r, int s) { return new RSIndex(r, s); }

	[Fact]
	public void SampleIndexIsTheInverseOfSamplePosition()
	{
		HexMap map = Map(8);
		// Negative R values are covered as well, on a grid of 8.
		for (int r = -4; r < 8; r++)
		{
			for (int s = 0; s < 8; s++)
			{
				Vector2 centre = map.SamplePosition(I(r, s));
				Assert.Equal(I(r, s), map.SampleIndex(centre));
				// A point well inside the field, off its centre, still gives the field.
				Assert.Equal(I(r, s), map.SampleIndex(centre + new Vector2(1.2f, -0.9f)));
			}
		}
	}

	[Fact]
	public void IsAreaEmptyFailsAtTheEdgeAndOnBlockedOrTakenFields()
	{
		// With a rock at (4,4): the radius-1 area around (1,2) is free, but around (1,0) it
		// reaches past the edge, while radius 0 there is fine. (3,4) borders the rock, so its
		// radius-1 area fails.
		HexMap map = Map(8, I(4, 4));
		Assert.True(map.IsAreaEmpty(I(1, 2), 1));
		Assert.False(map.IsAreaEmpty(I(1, 0), 1));
		Assert.True(map.IsAreaEmpty(I(1, 0), 0));
		Assert.False(map.IsAreaEmpty(I(4, 4), 0));
		Assert.False(map.IsAreaEmpty(I(3, 4), 1));

		Unit unit = new GameObject("Unit").AddComponent<Unit>();
		// An entity at (2,5) blocks the radius-1 area around (1,5), and setting null frees it
		// again.
		map.SetHexFieldEntity(I(2, 5), 0, unit);
		Assert.False(map.IsAreaEmpty(I(1, 5), 1));
		map.SetHexFieldEntity(I(2, 5), 0, null);
		Assert.True(map.IsAreaEmpty(I(1, 5), 1));
	}

	[Fact]
	public void CalculatePathGoesAroundABlockedField()
	{
		HexMap map = Map(8, I(3, 3));
		List<RSIndex> path = new List<RSIndex>();
		// The straight line from (1,3) to (5,3) would pass the rock at (3,3). The detour costs 6
		// steps instead of 4, and the list runs from the goal back to the start.
		Assert.Equal(6, map.CalculatePath(I(1, 3), I(5, 3), 0, null, null, path));
		Assert.DoesNotContain(I(3, 3), path);
		for (int i = 1; i < path.Count; i++)
		{
			Assert.Equal(1, RSIndex.Distance(path[i - 1], path[i]));
		}
		Assert.Equal(I(5, 3), path[0]);
		Assert.Equal(I(1, 3), path[path.Count - 1]);
	}

	[Fact]
	public void CalculatePathFindsNothingWhenTheGoalIsWalledOff()
	{
		// Blocking all six neighbours of the goal leaves no route, so the result is 0 and the list
		// stays empty.
		RSIndex goal = I(3, 4);
		List<RSIndex> walls = new List<RSIndex>();
		for (RSNeighbor n = RSNeighbor.MidRight; (int)n < 6; n++)
		{
			walls.Add(goal.GetNeighbor(n));
		}
		HexMap map = Map(8, walls.ToArray());
		List<RSIndex> path = new List<RSIndex>();
		Assert.Equal(0, map.CalculatePath(I(0, 1), goal, 0, null, null, path));
		Assert.Empty(path);
	}

	[Fact]
	public void ALargeEntityPassesOnlyWhereItsWholeFootprintIsFree()
	{
		RSIndex rock = I(4, 4);
		HexMap map = Map(12, rock);
		Unit catapult = new GameObject("Catapult").AddComponent<Unit>();
		// The catapult has size 1 and covers its field and the ring around it. With size 0 the
		// route may pass next to the rock. With size 1 every field must stay at least 2 from the
		// rock, which makes the route longer.
		catapult.HexSize = 1;
		catapult.HexIndex = I(2, 4);
		map.SetHexFieldEntity(catapult.HexIndex, 1, catapult);

		List<RSIndex> small = new List<RSIndex>();
		map.CalculatePath(I(2, 4), I(6, 3), 0, catapult, null, small);
		Assert.Contains(small, field => RSIndex.Distance(field, rock) == 1);

		List<RSIndex> large = new List<RSIndex>();
		Assert.True(map.CalculatePath(I(2, 4), I(6, 3), 1, catapult, null, large) > small.Count);
		Assert.All(large, field => Assert.True(RSIndex.Distance(field, rock) >= 2));
	}
}
