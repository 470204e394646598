/*
 * Collects timing log lines in memory and writes them to a text file on demand. Each line records
 * the milliseconds since the previous entry, the current date and time, and a message. When the
 * profiler is created inactive, AddItem and Save both do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MobileEconomist
{
    class Profiler
    {
        /// <summary>
        /// The tick baseline is taken at construction and reset after every entry, so each line
        /// shows only its own interval.
        /// </summary>
        Int64 oldtiks = Environment.TickCount;
        List<String> Items = new List<String>();
        Boolean _Active = false;

        internal Profiler(Boolean Active)
        {
            _Active = Active;
            AddItem("Profiler create");
        }

        internal void AddItem(String ItemText)
        {
            if (_Active)
            {
                // An entry looks like "15    <date time> - text", where 15 is the milliseconds
                // elapsed since the prior entry.
                Items.Add((Environment.TickCount - oldtiks).ToString()
                    + "    " + DateTime.Now.ToString() + " - "
                    + ItemText);
                oldtiks = Environment.TickCount;
            }
        }

        internal void Save(String FileName)
        {
            if (_Active)
            {
                // CreateText replaces any existing file, so each Save writes every entry collected
                // so far.
                StreamWriter SW = File.CreateText(FileName);
                for (Int32 i = 0; i < Items.Count; i++)
                {
                    SW.WriteLine(Items[i]);
                }
                SW.Close();
            }
        }
    }
}
