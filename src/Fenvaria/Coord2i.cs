/*
 * Integer grid coordinate compared by both components; ToString gives "(3,4)" for i 3, j 4.
 */
using System;

namespace Fenvaria {

public struct Coord2i : IEquatable<Coord2i>
{
    public int i;
    public int j;

    public Coord2i(int i, int j) {
        this.i = i;
        this.j = j;
    }

    public bool Equals(Coord2i other) {
        return this == other;
    }

    public override string ToString() {
        return string.Format("({0},{1})", i, j);
    }

    public static bool operator ==(Coord2i a, Coord2i b) {
        return a.i == b.i && a.j == b.j;
    }

    public static bool operator !=(Coord2i a, Coord2i b) {
        return !(a == b);
    }
}

}
