// Stand-in for B83's Unity drag-and-drop hook (not its author's code): instead of hooking the
// Win32 window's WM_DROPFILES, it listens to the stand-in player's UnityEngine.Player.FilesDropped.
using System.Collections.Generic;
using UnityEngine;

namespace B83.Win32
{
    /// <summary>A point in window (client) pixels from the top-left.</summary>
    public struct POINT
    {
        public int x, y;
        public POINT(int x, int y) { this.x = x; this.y = y; }
    }

    public delegate void DroppedFilesEvent(List<string> aPathNames, POINT aDropPoint);

    /// <summary>Raises OnDroppedFiles for files dropped on the window while installed.</summary>
    public class UnityDragAndDropHook
    {
        public event DroppedFilesEvent OnDroppedFiles;

        public void InstallHook()
        {
            Player.FilesDropped -= Dropped; // installing twice still reports each drop once
            Player.FilesDropped += Dropped;
        }

        public void UninstallHook() => Player.FilesDropped -= Dropped;

        void Dropped(List<string> files, int x, int y) => OnDroppedFiles?.Invoke(files, new POINT(x, y));
    }
}

namespace B83.Image.BMP
{
    /// <summary>Present for the scanner's "using B83.Image.BMP;" directive only; nothing calls it.</summary>
    public class BMPLoader { }
}
