/*
 * Finds a route across a hex grid with A*, reusing one open set, per-cell closed flags and scores,
 * and a came-from map that Calculate clears on entry, so an instance can be reused but only for
 * one search at a time. Calculate repeatedly takes the open cell with the lowest F and stops when
 * ReachGoal accepts it. Otherwise it expands the neighbours that GetConnection reports as passable
 * for the mover's footprint. ReconstructPath then appends the route to the caller's list, from the
 * reached cell back to start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AStar
{
	class Pathfinder
	{
		HashSet<RSIndex> m_OpenSet = new HashSet<RSIndex>();
		byte[,] m_ClosedSetX;
		Dictionary<RSIndex, RSIndex> m_CameFrom;

		AStarScore[,] m_ScoresX;
		int m_Width, m_Height;
		HexField[,] m_Fields;

		private struct AStarScore
		{
			public float G;
			public short H;
			public float F;
		}

		public Pathfinder(int width, int height, HexField[,] fields)
		{
			m_Width = width;
			m_Height = height;
			m_Fields = fields;
			m_ScoresX = new AStarScore[width, height];
			m_ClosedSetX = new byte[width, height];
			m_CameFrom = new Dictionary<RSIndex, RSIndex>(width * height);
		}

		/// <summary>
		/// Neighbour buffer shared by every expansion so no array is allocated per node;
		/// GetConnection fills it and reports how many slots are valid.
		/// </summary>
		RSIndex[] m_Connections = new RSIndex[6];
		/// <summary>
		/// Returns the number of cells written to result (reached cell and start included), or 0
		/// when the open set runs dry; result is appended to, not cleared.
		/// </summary>
		public int Calculate(RSIndex start, RSIndex goal, int entitySize, HexEntity startEntity, HexEntity goalEntity, List<RSIndex> result)
		{
			// clear "memory"
			System.Array.Clear(m_ClosedSetX, 0, m_Width * m_Height);
			m_OpenSet.Clear();
			m_CameFrom.Clear();
			// Scores must be zeroed too, since a stale G from an earlier search would block the
			// strict-improvement test for that cell.
			System.Array.Clear(m_ScoresX, 0, m_Width * m_Height);

			m_OpenSet.Add(start);
			AStarScore nodeScore = new AStarScore();
			nodeScore.G = 0;
			nodeScore.H = HeuristicCostEstimate(ref start, ref goal);
			nodeScore.F = nodeScore.H;
			{
				var arraystart = start.ToArrayIndex();
				m_ScoresX[arraystart.R, arraystart.S] = nodeScore;
			}

			while (m_OpenSet.Count != 0)
			{
				// Linear scan of the whole open set, so each pick costs O(open cells).
				RSIndex current = LowestScoreF(m_OpenSet, m_ScoresX);
				var currentArray = current.ToArrayIndex();
				// Testing before removal lets the search end on the first cell holding goalEntity,
				// so for a multi-cell target the path ends at its nearest occupied cell rather
				// than at goal.
				if (ReachGoal(ref current, ref currentArray, ref goal, goalEntity))
				{
					return ReconstructPath(m_CameFrom, current, result);
				}

				m_OpenSet.Remove(current);
				m_ClosedSetX[currentArray.R, currentArray.S] = 1;

				RSIndex[] connections;
				int length;
				GetConnection(ref current, entitySize, startEntity, goalEntity, out connections, out length);
				// Bounded by both the buffer size and the filled count, because slots past length
				// hold cells from earlier expansions.
				for (int idx = 0; idx < connections.Length && idx < length; idx++)
				{
					RSIndex cnn = connections[idx];
					var cnnArray = cnn.ToArrayIndex();
					if (m_ClosedSetX[cnnArray.R, cnnArray.S] == 1)
					{ // Ignore the neighbor which is already evaluated.
						continue;
					}

					// Adds the hex distance between the two cells to the current cell's G, which
					// is 1 per step between adjacent cells.
					float tentativeGScore = m_ScoresX[currentArray.R, currentArray.S].G + Distance(ref current, ref cnn);

					// Add returns true for a newly seen cell, so the short-circuit skips comparing
					// against its zeroed G; an already open cell is rewritten only on a strictly
					// lower G, e.g. open at G 5 and now reached with 4.
					if (m_OpenSet.Add(cnn) || tentativeGScore < m_ScoresX[cnnArray.R, cnnArray.S].G)
					{
						m_CameFrom[cnn] = current; // Adding the current as first in the list for the neighbor

						nodeScore.G = tentativeGScore;
						// H always includes the same +10, so every F is raised equally and the
						// order of picks does not change.
						nodeScore.H = HeuristicCostEstimate(ref cnn, ref goal);
						nodeScore.F = nodeScore.G + nodeScore.H;
						m_ScoresX[cnnArray.R, cnnArray.S] = nodeScore;
					}
				}
			}

			return 0;
		}

		int Distance(ref RSIndex x, ref RSIndex y)
		{
			return RSIndex.Distance(x, y);
		}

		/// <summary>
		/// Accepts the exact goal cell, or any cell whose field currently holds goalEntity when one
		/// is given.
		/// </summary>
		bool ReachGoal(ref RSIndex x, ref RSIndex xArrayIdx, ref RSIndex goal, HexEntity goalEntity)
		{
			if (x.Equals(goal))
				return true;
			if (!object.ReferenceEquals(goalEntity, null) && object.ReferenceEquals(m_Fields[xArrayIdx.R, xArrayIdx.S].Entity, goalEntity))
				return true;
			return false;
		}

		/// <summary>
		/// A neighbour is accepted only if every cell it would occupy is on the grid, not blocked,
		/// and either empty or holding the start or goal entity.
		/// </summary>
		void GetConnection(ref RSIndex x, int entitySize, HexEntity startEntity, HexEntity goalEntity, out RSIndex[] connections, out int length)
		{
			length = 0;
			connections = m_Connections;

			RSIndex[] dirs = RSIndex.Directions;
			if (entitySize > 0)
			{
				for (int dirIdx = 0; dirIdx < dirs.Length; dirIdx++)
				{
					// check all fields are empty
					RSIndex cnn = x + dirs[dirIdx];
					bool isFree = true;
					for (int r = -entitySize; r <= entitySize && isFree; r++)
					{
						// Enumerates cells with |r|, |s| and |r+s| all at most entitySize; for
						// size 1 that is 2 + 3 + 2 = 7 cells around cnn.
						for (int s = Mathf.Max(-entitySize, -r - entitySize), e = Mathf.Min(entitySize, -r + entitySize); s <= e; s++)
						{
							RSIndex pos = cnn + new RSIndex(r, s);
							pos = pos.ToArrayIndex();
							// The break only leaves the s loop; the r loop then ends because its
							// condition checks isFree.
							if (pos.R < 0 || pos.S < 0 || pos.R >= m_Width || pos.S >= m_Height)
							{
								isFree = false;
								break;
							}
							else
							{
								HexField field = m_Fields[pos.R, pos.S];
								// The mover's own cells and the target's cells count as free, so
								// the mover does not block itself and can path into its target.
								if (field.Block || (!object.ReferenceEquals(field.Entity, null) && !UnityEquals(startEntity, field.Entity) && !UnityEquals(goalEntity, field.Entity)))
								{ //field is blocked or not empty nor the goal entity nor the start entity
									isFree = false;
									break;
								}
							}
						}
					}

					if (isFree)
					{
						connections[length] = cnn;
						length++;
					}
				}
			}
			else
			{
				for (int dirIdx = 0; dirIdx < dirs.Length; dirIdx++)
				{
					RSIndex cnn = x + dirs[dirIdx];

					var arrayIdx = cnn.ToArrayIndex();
					if (arrayIdx.R < 0 || arrayIdx.R >= m_Width || arrayIdx.S < 0 || arrayIdx.S >= m_Height)
						continue;
					HexField field = m_Fields[arrayIdx.R, arrayIdx.S];
					if (field.Block)
						continue;
					if (!object.ReferenceEquals(field.Entity, null) && !UnityEquals(startEntity, field.Entity) && !UnityEquals(goalEntity, field.Entity))
					{
						continue;
					}
					connections[length++] = cnn;
				}
			}
		}

		/// <summary>
		/// ReferenceEquals bypasses Unity's overloaded equality, so a null a never matches, and a
		/// destroyed object still matches itself.
		/// </summary>
		static bool UnityEquals(UnityEngine.Object a, UnityEngine.Object b)
		{
			// null is unity null not c# null
			return !object.ReferenceEquals(a, null) && object.ReferenceEquals(a, b);
		}

		short HeuristicCostEstimate(ref RSIndex start, ref RSIndex goal)
		{
			return (short)(10 + Distance(ref start, ref goal));
		}

		/// <summary>
		/// Strict comparison keeps the first lowest-F cell in hash-set iteration order when scores
		/// tie.
		/// </summary>
		RSIndex LowestScoreF(HashSet<RSIndex> openset, AStarScore[,] scores)
		{
			RSIndex best = new RSIndex();
			float lowest = float.MaxValue;
			foreach (RSIndex idx in openset)
			{
				var arrayIdx = idx.ToArrayIndex();
				float score = scores[arrayIdx.R, arrayIdx.S].F;
				if (lowest > score)
				{
					lowest = score;
					best = idx;
				}
			}
			return best;
		}

		/// <summary>
		/// Follows came-from links until start, which has no entry; for start→A→B it appends B, A,
		/// start and returns 3.
		/// </summary>
		int ReconstructPath(Dictionary<RSIndex, RSIndex> came_from, RSIndex current_node, List<RSIndex> result)
		{
			int length = 1;
			RSIndex idx = current_node;
			result.Add(current_node);
			while (came_from.TryGetValue(idx, out idx))
			{
				result.Add(idx);
				length++;
			}
			return length;
		}
	}
}
