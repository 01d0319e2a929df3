/*
 * Draws two overlays on the hex map. Start sizes and tiles a grid texture over the whole map.
 * ShowMoveableFields builds a highlight mesh of the free fields a unit can reach, in a routine
 * that reads transforms in UnityCoroutine steps, does its search and vertex work after yielding
 * ThreadCoroutine, and writes the mesh after returning to UnityCoroutine. Only one such routine
 * runs at a time: starting or hiding stops the previous one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ClipperLib;

public class HexMapOverlay : SceneSingleton<HexMapOverlay>
{
	private static Vector2[] m_Edge;

	static HexMapOverlay()
	{
		// Six unit vectors at 30, 90, ..., 330 degrees, used as hex corner directions.
		m_Edge = new Vector2[6];

		Vector2 vec;
		for (int i = 0; i < m_Edge.Length; i++)
		{
			float angle = Mathf.PI / 3f * (i + 0.5f);
			vec.x = (float)System.Math.Cos(angle);
			vec.y = (float)System.Math.Sin(angle);

			m_Edge[i] = vec;
		}
	}

	System.Collections.IEnumerator m_Task = null;

	[SerializeField]
	private Transform m_HexOverlay;
	[SerializeField]
	private MeshFilter m_MovementHighlight;

	List<List<IntPoint>> m_Paths;

	private void Start()
	{
		//Init overlay:
		HexMap map = SceneSingleton<HexMap>.Instance;

		float y = m_HexOverlay.position.y;
		// Centre of the grid: half of the far corner's position, shifted back one field width on
		// X.
		Vector2 pos = (map.SamplePosition(new RSIndex(map.GridSize, map.GridSize).FromArrayIndex()) - Vector2.right * map.HexDir.x * 2) / 2.0f;
		m_HexOverlay.position = Vector3.up * y + CivMath._2DTo3D(pos);

		m_HexOverlay.localScale = new Vector3(1f, 1f, 0.86908156f) * 0.1f * map.FieldSize * map.GridSize;

		Material mat = m_HexOverlay.GetComponent<MeshRenderer>().sharedMaterial;
		// Tiles the texture GridSize/2 times across the overlay.
		mat.SetTextureScale("_MainTex", Vector2.one * (map.GridSize / 2.0f));

		HideMoveableFields();
	}

	#region Hex Overlay Movement

	public void ShowMoveableFields(RSIndex source, int range)
	{
		// Stops an unfinished mesh build so an older result cannot replace the newer one.
		if (m_Task != null)
		{
			CoroutineThreading.Instance.StopRoutine(m_Task);
		}

		m_Task = GenerateMovementMesh(source, range);
		CoroutineThreading.Instance.StartRoutine(m_Task);
	}
	public void HideMoveableFields()
	{
		if (m_Task != null)
		{
			CoroutineThreading.Instance.StopRoutine(m_Task);
		}

		m_Task = null;
		m_MovementHighlight.gameObject.SetActive(false);
	}

	private List<RSIndex> GetMoveableFields(RSIndex source, int range)
	{
		// Number of hexes within range: 3r^2+3r+1, for example 19 for range 2, used as the list
		// capacity.
		int size = (int)(3f * Mathf.Pow(range, 2)
			+ 3 * range
			+ 1);
		int gridSize = SceneSingleton<HexMap>.Instance.GridSize;

		HashSet<RSIndex> added = new HashSet<RSIndex>();
		List<RSIndex> walkable = new List<RSIndex>(size);
		walkable.Add(source);

		// Breadth-first by rings: walkable[from..to) is the previous ring, so each pass expands
		// exactly one step. With range 1 only the source, at index 0, is expanded.
		int to = 0;
		int from;
		for (int i = 1; i <= range; i++)
		{
			from = to;
			to = walkable.Count;

			for (int j = from; j < to; j++)
			{
				RSIndex ind = walkable[j];

				for (RSNeighbor n = RSNeighbor.MidRight; (int)n < 6; n++)
				{
					RSIndex neigh = ind.GetNeighbor(n);
					RSIndex neighARRInd = neigh.ToArrayIndex();

					if (neighARRInd.R >= 0 && neighARRInd.S >= 0 && neighARRInd.R < gridSize && neighARRInd.S < gridSize)
					{
						HexField hField = SceneSingleton<HexMap>.Instance.GetField(neighARRInd.R, neighARRInd.S);
						// Only free fields are added and expanded, so blocked or occupied fields
						// also stop movement through them.
						if(hField.Entity == null && hField.Block == false)
						{
							if (added.Add(neigh))
							{
								walkable.Add(neigh);
							}
						}
					}
				}
			}
		}
		
		return walkable;
	}

	private IEnumerator GenerateMovementMesh(RSIndex source, int range)
	{
		yield return UnityCoroutine.Now;

		Vector2 pos = SceneSingleton<HexMap>.Instance.SamplePosition(source);

		//---Remove last mesh
		m_MovementHighlight.gameObject.SetActive(false);

		//---Place mesh:
		m_MovementHighlight.transform.position = pos;

		//---Update transformation for temporary local coordinates
		Matrix4x4 trans = m_MovementHighlight.transform.worldToLocalMatrix;

		yield return ThreadCoroutine.Now;

		//----Convert walkable to vertices
		List<RSIndex> walkable = this.GetMoveableFields(source, range);

		List<Vector3> vertices = new List<Vector3>(walkable.Count * 6);
		List<int> indices = new List<int>(walkable.Count * 4 * 3);

		int index = 0;

		// Starts at 1 to leave the source field, always at index 0, out of the highlight.
		for (int i = 1; i < walkable.Count; i++)
		{
			RSIndex ind = walkable[i];
			pos = SceneSingleton<HexMap>.Instance.SamplePosition(ind);

			//Add Vertices for Calc
			for (int v = 0; v < m_Edge.Length; v++)
			{
				Vector3 fin = CivMath._2DTo3D(pos + m_Edge[v] * SceneSingleton<HexMap>.Instance.FieldSize * 0.5f);
				fin = trans.MultiplyPoint3x4(fin);
				vertices.Add(fin);
			}

			// Four triangles fan out from corner 0 of each hex, giving 6 vertices and 12 indices
			// per field.
			indices.Add(index + 2);
			indices.Add(index + 1);
			indices.Add(index + 0);

			indices.Add(index + 3);
			indices.Add(index + 2);
			indices.Add(index + 0);

			indices.Add(index + 4);
			indices.Add(index + 3);
			indices.Add(index + 0);

			indices.Add(index + 5);
			indices.Add(index + 4);
			indices.Add(index + 0);

			index += m_Edge.Length;
		}

		yield return UnityCoroutine.Now;

		//---Push data to mesh.
		Mesh mesh = m_MovementHighlight.sharedMesh;
		// Reuses the existing mesh and clears it, or creates a dynamic one on first use.
		if (mesh == null)
		{
			mesh = new Mesh();
			mesh.name = "Highlight";
			mesh.MarkDynamic();

			m_MovementHighlight.sharedMesh = mesh;
		}
		else
		{
			mesh.Clear();
		}

		Vector3[] vecs = vertices.ToArray();
		mesh.vertices = vecs;
		mesh.triangles = indices.ToArray();

		Vector3 up = Vector3.up;
		// The positions are already assigned, so the array is reused to hold one upward normal per
		// vertex.
		for(int i=0;i<vecs.Length;i++)
		{
			vecs[i] = up;
		}
		mesh.normals = vecs;

		// Bounds must follow the new vertices, or culling would use the old extents.
		mesh.RecalculateBounds();

		
		m_MovementHighlight.gameObject.SetActive(true);
	}
	#endregion
}
