/*
 * Axial hex coordinate (R, S) with conversion to and from an offset array layout, the six
 * neighbour offsets, hex distance, and component-wise arithmetic and equality.
 */
using UnityEngine;
using System;

[Serializable]
public struct RSIndex : IEquatable<RSIndex>
{
    public int R;
    public int S;

    public RSIndex(int r, int s)
    {
        R = r;
        S = s;
    }

    /// <summary>
    /// GetNeighbor indexes this array by the RSNeighbor value; entries i and i+3 are negations of
    /// each other, so they point in opposite directions.
    /// </summary>
    public static readonly RSIndex[] Directions = new RSIndex[] {
        new RSIndex( 1,  0),    // R0
        new RSIndex( 1, -1),    // NO
        new RSIndex( 0, -1),    // NW
        new RSIndex(-1,  0),    // L
        new RSIndex(-1,  1),    // SW
        new RSIndex( 0,  1),    // SE
    };

    /// <summary>
    /// Shifts R by S/2 truncated toward zero; for example (-2, 5) becomes (0, 5), since (int)2.5 is
    /// 2. FromArrayIndex subtracts the same amount.
    /// </summary>
    public RSIndex ToArrayIndex()
    {
        RSIndex index = this;
        index.R += (int)(index.S * 0.5f);
        return index;
    }

    public RSIndex FromArrayIndex()
    {
        RSIndex index = this;
        index.R -= (int)(index.S * 0.5f);
        return index;
    }

    /// <summary>
    /// Checks array-space bounds of a square size×size grid, so call it on ToArrayIndex results.
    /// </summary>
    public bool IsInRange(int size)
    {
        return R >= 0 && S >= 0 && R < size && S < size;
    }

    public RSIndex GetNeighbor(RSNeighbor direction)
    {
        return this + Directions[(int)direction];
    }

    public bool Equals(RSIndex other)
    {
        return this.R == other.R && this.S == other.S;
    }

    public override bool Equals(object obj)
    {
        if (obj is RSIndex)
        {
            var index = (RSIndex)obj;
            return index.R == this.R && index.S == this.S;
        }
        return false;
    }

    public override int GetHashCode()
    {
        return R ^ S;
    }

    public override string ToString()
    {
        return "(R: " + R + "; S: " + S + ")";
    }

    /// <summary>
    /// Half the sum of |ΔR|, |ΔS| and |Δ(R+S)|; for example (0,0) to (2,-1) gives (2+1+1)/2 = 2
    /// steps.
    /// </summary>
    public static int Distance(RSIndex i0, RSIndex i1)
    {
        return (int)((Mathf.Abs(i0.R - i1.R) + Mathf.Abs(i0.S - i1.S) + Mathf.Abs((i0.R + i0.S) - (i1.R + i1.S))) * 0.5f);
    }

    public static RSIndex operator *(RSIndex index, int scale)
    {
        return new RSIndex(index.R * scale, index.S * scale);
    }

    public static RSIndex operator -(RSIndex index0, RSIndex index1)
    {
        return new RSIndex(index0.R - index1.R, index0.S - index1.S);
    }

    public static RSIndex operator +(RSIndex index0, RSIndex index1)
    {
        return new RSIndex(index0.R + index1.R, index0.S + index1.S);
    }

    public static bool operator !=(RSIndex index0, RSIndex index1)
    {
        return index0.R != index1.R || index0.S != index1.S;
    }

    public static bool operator ==(RSIndex index0, RSIndex index1)
    {
        return index0.R == index1.R && index0.S == index1.S;
    }
}
