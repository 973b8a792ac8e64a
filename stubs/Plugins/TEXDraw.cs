// Stand-in for the TEXDraw asset (not its vendor's code): a text component that renders LaTeX in
// Unity; this one only keeps its text.
using UnityEngine;

public class TEXDraw : MonoBehaviour
{
    public string text = "";
}
