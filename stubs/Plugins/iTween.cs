// Stand-in for the iTween animation asset (not its vendor's code): only Hash and MoveFrom, and
// nothing is animated. The real MoveFrom slides an object in from the given "y" over "time";
// here the object simply stays where it has been placed.
using System.Collections;
using UnityEngine;

public class iTween
{
    /// <summary>Pairs of name and value, as a table.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    /// <summary>Does nothing: the target keeps its current place.</summary>
    public static void MoveFrom(GameObject target, Hashtable args) { }
}
