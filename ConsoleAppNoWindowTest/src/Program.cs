/*
 * Starts AIScanner2.0.exe from the working directory with a popup-window argument, without waiting
 * for it.
 */
using System;
using System.Diagnostics;

namespace ConsoleAppNoWindowTest
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // The path depends on the launch directory, not this executable's folder.
                Process.Start(System.IO.Path.Combine(System.Environment.CurrentDirectory, "AIScanner2.0.exe"), " -popupwindow");
            }
            catch (Exception)
            {

                // A failed launch propagates unchanged.
                throw;
            }
        }
    }
}
