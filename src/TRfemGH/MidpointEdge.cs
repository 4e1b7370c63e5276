// An undirected edge between two vertices, used as a key for edge midpoints
internal struct MidpointEdge
{
    public readonly int A;
    public readonly int B;

    public MidpointEdge(int vertex1Index, int vertex2Index)
    {
        A = vertex1Index;
        B = vertex2Index;
    }

    public override int GetHashCode()
    {
        int hashA = A.GetHashCode();
        int hashB = B.GetHashCode();
        // XOR gives (2,5) and (5,2) the same hash, as Equals requires; an edge whose two ends
        // match hashes to 0.
        return hashA ^ hashB;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is MidpointEdge other))
            return false;

        // the edge is the same whichever way round its ends are given
        return (A == other.A && B == other.B) || (A == other.B && B == other.A);
    }
}
