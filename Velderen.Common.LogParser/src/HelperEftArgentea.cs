/*
 * Splits a till's log lines into operations and times each one, at whole-second precision, from a
 * THREAD START marker to a THREAD END marker. parseFile builds a single-entry definition plus a
 * pattern for the application name, and feeds each line in order to the current Ticket's ParseRow.
 * A ticket closes once its ALL_PAYMENT duration is non-zero. Closed tickets are collected and
 * printed under the header from TicketDefinition.ToString.
 */
using Velderen.Common.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Velderen.Common.LogParser
{
    public class HelperEftArgentea
    {
        public class TicketDefinition
        {
            public List<EntryDefinition> definitions;
            public String command;
            public String program;


            public override string ToString()
            {
                StringBuilder ret = new StringBuilder();
                ret.Append("PROGRAM;COMMAND;");
                foreach (EntryDefinition ciclo in definitions)
                {
                    ret.Append(ciclo.Key);
                    ret.Append(";");
                }
                ret.AppendLine();
                ret.Append("Pdv;Giorno;Cassa;Numero Scontrino;Numero di articoli;");
                foreach (EntryDefinition ciclo in definitions)
                {
                    ret.Append(ciclo.Description);
                    ret.Append(";");
                }
                return ret.ToString();
            }
        }
        public class EntryDefinition
        {
            public String Key;
            public String Start;
            public String Stop;
            public String Description;
        }

        public class Ticket
        {
            public String Program;
            public Nullable<DateTime> Data;
            public String Pdv;
            public String Cassa;
            public DateTime Giorno;
            public Dictionary<String, Entry> entries = new Dictionary<string, Entry>();
            public String Command = "";

            /// <summary>
            /// Lines must arrive in file order. A stop with no earlier start is skipped, and a new
            /// start overwrites the previous one, so the duration runs from the latest start.
            /// </summary>
            public void ParseRow(String row, TicketDefinition definition)
            {
                foreach (EntryDefinition ciclo in definition.definitions)
                {
                    Entry entry = null;
                    if (entries.ContainsKey(ciclo.Key))
                        entry = entries[ciclo.Key];
                    if (entry == null)
                    {
                        entry = new Entry() { Key = ciclo.Key };
                        entries.Add(entry.Key, entry);
                    }
                    Nullable<DateTime> tstart = getTime(row, ciclo.Start);
                    if (tstart.HasValue)
                    {
                        entry.Start = tstart;
                        // Set once, from the first start seen: Giorno plus that start's time of
                        // day.
                        if (!Data.HasValue)
                            Data = Giorno.Add(tstart.Value.TimeOfDay);
                    }
                    Nullable<DateTime> tstop = getTime(row, ciclo.Stop);
                    if (tstop.HasValue)
                    {
                        if (!entry.Start.HasValue)
                            continue;
                        entry.Duration = tstop.Value.Subtract((DateTime)entry.Start);
                    }
                }
                // Command keeps the last non-empty name captured after APPL.; rows without it
                // leave the value unchanged.
                String tmp = getString(row, definition.command);
                if (!String.IsNullOrEmpty(tmp))
                    Command = tmp;
            }

            public override String ToString()
            {
                StringBuilder ret = new StringBuilder();
                // The columns are Pdv, the time as yyyyMMdd HHmmss (empty if no start was seen),
                // Cassa, Program and Command, then each duration in milliseconds, always a
                // multiple of 1000.
                ret.Append(Pdv + ";" + Data?.ToString("yyyyMMdd HHmmss") + ";" + Cassa + ";" + Program + ";" + Command + ";");
                foreach (String key in entries.Keys)
                {
                    ret.Append(entries[key].Duration.TotalMilliseconds.ToString() + ";");
                }
                return ret.ToString();
            }
        }
        public class Entry
        {
            public string Key;
            public TimeSpan Duration;
            public Nullable<DateTime> Start;
        }



        /// <summary>
        /// The command pattern requires the exact run of spaces before APPL., whose unescaped dot
        /// matches any character. Lines after the last completed operation are not returned.
        /// </summary>
        public static List<Ticket> parseFile(List<String> contentfile, DateTime giorno, String cassa, String pdv, string program)
        {
            TicketDefinition definition = new TicketDefinition()
            {
                definitions = new List<EntryDefinition> {
                    new EntryDefinition { Key = "ALL_PAYMENT", Description="A) Tempo totale dell'operazione", 
                                          Start = @"(\w+:\w+:\w+) >>.*THREAD START", 
                                          Stop = @"(\w+:\w+:\w+) >>.*THREAD END" },
                },
                program = "",
                command = @"                          APPL. (\w+)",
            };

            List<Ticket> ret = new List<Ticket>();
            Console.WriteLine(definition);
            Ticket current = new Ticket() { Giorno = giorno, Cassa = cassa, Pdv = pdv, Program = program };
            foreach (String row in contentfile)
            {
                current.ParseRow(row, definition);
                // Example: THREAD START at 14:02:10 and THREAD END at 14:02:13 give 3000 ms and
                // close the ticket. A start and an end within the same second give zero, so the
                // ticket stays open until an end in a later second.
                if (current.entries["ALL_PAYMENT"].Duration != TimeSpan.Zero)
                {
                    ret.Add(current);
                    Console.WriteLine(current.ToString());
                    current = new Ticket() { Giorno = giorno, Cassa = cassa, Pdv = pdv, Program = program };
                }
            }
            return ret;
        }

        /// <summary>
        /// Parses a capture such as 14:02:10 with the exact format HH:mm:ss, so any fractional part
        /// must be absent; the result carries the current date. No match returns null silently,
        /// while an unparsable capture logs a warning and returns null.
        /// </summary>
        public static Nullable<DateTime> getTime(String row, String reg)
        {
            String data = getString(row, reg);
            if (String.IsNullOrEmpty(data))
                return null;
            if (!String.IsNullOrEmpty(data))
            {

                DateTime result;
                if (DateTime.TryParseExact(data, "HH:mm:ss", CultureInfo.InvariantCulture,
                   DateTimeStyles.None, out result))
                {
                    return result;
                }
                Logger.WriteWarning($"Errore in conversione data {data}");
            }
            return null;
        }
        /// <summary>
        /// Returns group 1 of the first match, or null when nothing matches or the pattern has no
        /// group.
        /// </summary>
        public static String getString(String row, String reg)
        {
            Regex r = new Regex(reg);
            Match ma = r.Match(row);
            if (!ma.Success || ma.Groups.Count < 2)
                return null;
            String ret = ma.Groups[1].ToString();
            return ret;
        }
        public static bool foundMatch(String row, String reg)
        {
            Regex r = new Regex(reg);
            return r.IsMatch(row);
        }
    }
}
