/*
 * Starts the app as a single instance. The main form runs only if this process creates the
 * "MobileEconomist" named mutex; otherwise Main returns without showing anything.
 */
using System;
using System.Windows.Forms;
using OpenNETCF.Threading;
using OpenNETCF;

namespace MobileEconomist
{
    static class Program
    {
        /// <summary>
        /// Kept in a static field so the mutex stays referenced for the whole run.
        /// </summary>
        static NamedMutex mut = null;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            Boolean newlyCreated;
            mut = new NamedMutex(true, "MobileEconomist", out newlyCreated);
            if (newlyCreated)
            {
                Application.Run(new MainForm());
            }
        }
    }
}
