/*
 * Splits the log lines of one till and day into receipts and measures, per receipt, the time
 * between pairs of timestamped start and stop markers. parseFile builds a fixed TicketDefinition
 * of marker pairs plus patterns for the receipt number, article lines and errors. It then feeds
 * each line, in order, to the current Ticket's ParseRow. A ticket closes as soon as a line yields
 * a receipt number, so every line up to and including that one belongs to it.
 */
using Velderen.Common.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Velderen.Common.LogParser
{
    public class Helper
    {
        public class TicketDefinition
        {
            public List<EntryDefinition> definitions;
            public String numSco;
            public String lineArt;
            public String countErrors;

            /// <summary>
            /// Produces a two-line header. The first line lists the entry keys after two fixed
            /// columns; the second lists the entry descriptions after five fixed titles, each
            /// followed by a semicolon.
            /// </summary>
            public override string ToString()
            {
                StringBuilder ret = new StringBuilder();
                ret.Append("NUM_SCO;COUNT ARTS;");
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

        /// <summary>
        /// Accumulates one receipt's measurements while its lines pass through ParseRow; entries
        /// holds one Entry per definition key.
        /// </summary>
        public class Ticket
        {
            public String NumSco;
            public Nullable<DateTime> Data;
            public String Pdv;
            public String Cassa;
            public DateTime Giorno;
            public String Firmware;
            public String LogActive;
            public int CountArticoli = 0;
            public int CountErrors = 0;
            public Dictionary<String, Entry> entries = new Dictionary<string, Entry>();

            /// <summary>
            /// Call once per line, in file order, because a stop only counts after its start has
            /// been seen on an earlier or the same line.
            /// </summary>
            public void ParseRow(String row, TicketDefinition definition)
            {
                foreach (EntryDefinition ciclo in definition.definitions)
                {
                    Entry entry = null;
                    // Entries are created on the first row in definition order, and that order
                    // later fixes the duration columns of ToString.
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
                        // Set once, from the first start marker of any definition: Giorno plus
                        // that start's time of day. For example, a start read as 10:15:30.123
                        // becomes that time on the Giorno day.
                        if (!Data.HasValue)
                            Data = Giorno.Add(tstart.Value.TimeOfDay);
                    }
                    Nullable<DateTime> tstop = getTime(row, ciclo.Stop);
                    if (tstop.HasValue)
                    {
                        // A stop without an earlier start in this ticket is ignored, and a later
                        // start overwrites Start, so the duration runs from the latest start.
                        // Example: a start at 10:00:01.500 and a stop at 10:00:03.250 give 1750
                        // ms. getTime gives both times the current date, so a pair spanning
                        // midnight gives a negative duration.
                        if (!entry.Start.HasValue)
                            continue;
                        entry.Duration = tstop.Value.Subtract((DateTime)entry.Start);
                    }
                }
                // Overwritten on every row: getString returns null unless the row holds the
                // receipt-number pattern. NumSco is therefore non-empty only right after such a
                // row, and that is the signal parseFile uses to close the ticket.
                NumSco = getString(row, definition.numSco);
                if (foundMatch(row, definition.lineArt))
                    CountArticoli++;
                // This is a case-sensitive substring test, so each row containing "error" anywhere
                // counts once.
                if (row.Contains(definition.countErrors))
                    CountErrors++;
            }

            /// <summary>
            /// One semicolon-separated row. The time is formatted yyyyMMdd HHmmss and is empty if
            /// no start was seen. Each entry's duration follows in milliseconds, and an entry whose
            /// stop never arrived prints 0.
            /// </summary>
            public override String ToString()
            {
                StringBuilder ret = new StringBuilder();
                ret.Append(String.Format("{0};{1};{2};{3};{4};", Pdv, Data?.ToString("yyyyMMdd HHmmss"), Cassa, NumSco, CountArticoli));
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
        /// Lines after the last receipt-number line are not returned, because the open ticket is
        /// only added when it closes. An empty list gives an empty result.
        /// </summary>
        public static List<Ticket> parseFile(List<String> contentfile, DateTime giorno, String cassa, String pdv)
        {
            TicketDefinition definition = new TicketDefinition()
            {
                definitions = new List<EntryDefinition> { new EntryDefinition { Key = "ALL_SUBTOTALE", Description="A) Dalla pressione di SubTotale alla visualizzazione delle forme di pagamento", Start = @"(\w+:\w+:\w+.\w+) >>.*START PROCEDURE : ATTIVA_SUBTOTALE", Stop = @"(\w+:\w+:\w+.\w+) >>.*STOP PROCEDURE : VAI_ALLA_CASSA" },
                    new EntryDefinition { Key = "OFF_SUBTOTALE", Description = "B) Dettaglio di A dovuto al calcolo delle offerte", Start = @"(\w+:\w+:\w+.\w+) >>.*START PROCEDURE : VAI_ALLA_CASSA", Stop = @"(\w+:\w+:\w+.\w+) >>.*STOP PROCEDURE : VAI_ALLA_CASSA" },
                    new EntryDefinition { Key = "OFF_POSTPAGAMENTO", Description = "C) Attesa totale dalla fine completa dei pagamenti fino all'inizio della stampa scontrino" , Start = @"(\w+:\w+:\w+.\w+) >>.*START PRINT SCONTRINO DIRECT", Stop = @"(\w+:\w+:\w+.\w+) >>.*START PROCEDURE : PRINT_SCONTRINI"},
                    new EntryDefinition { Key = "LOOP_PROMO", Description = "D) Dettaglio di C dovuto alla spalmatura offerte" , Start=@"(\w+:\w+:\w+.\w+).*>> LOOP PROMO DA SPALMARE", Stop=@"(\w+:\w+:\w+.\w+).*>> FINE LOOP PROMO DA SPALMARE"},
                    new EntryDefinition { Key = "DC_EMIT" , Description = "E) Dettaglio di C dovuto all'emissione di Coupon Digitali", Start = @"(\w+:\w+:\w+.\w+) >>.*GestDC_Emit-----START", Stop = @"(\w+:\w+:\w+.\w+) >>.*GestDC_Emit-----END"},
                    new EntryDefinition { Key = "PRINT_SCONTRINO", Description="F) Stampa fisica dello scontrino " , Start = @"(\w+:\w+:\w+.\w+) >>.*START PROCEDURE : PRINT_SCONTRINI", Stop = @"(\w+:\w+:\w+.\w+) >>.*END PROCEDURE : PRINT_SCONTRINI"},
                    new EntryDefinition { Key = "ABORT_GETCARD", Description="G) Tempo perso di attesa della GetCard prima che andasse in Timeout" , Start = @"(\w+:\w+:\w+.\w+) >>.*WAIT Thread CLOSURE : CARDThread", Stop = @"(\w+:\w+:\w+.\w+) >>.*FORCE Thread TERMINATE : CARDThread"},
                    new EntryDefinition { Key = "CONTABILIZZAZIONE", Description="I) Da fine pagamento elettronico" , Start = @"(\w+:\w+:\w+.\w+) >>.*AVVIO CONTABILIZZAZIONE SCONTRINO", Stop = @"(\w+:\w+:\w+.\w+) >>.*START PRINT SCONTRINO DIRECT..."},
                    new EntryDefinition { Key = "WAIT_GETCARD", Description="H) Tempo perso di attesa della GetCard prima che finisse correttamente" , Start = @"(\w+:\w+:\w+.\w+) >>.*>> Turn-Off the scanner <<", Stop = @"(\w+:\w+:\w+.\w+) >>.*Call \(VAI_ALL_CASSA\)"},
                    },
                lineArt = "DMod.SEARCH_ART",
                numSco = @"receipt no (\w+)",
                countErrors= "error"
            };

            List<Ticket> ret = new List<Ticket>();
            Console.WriteLine(definition);
            Ticket current = new Ticket() { Giorno = giorno, Cassa = cassa, Pdv = pdv };
            foreach (String row in contentfile)
            {
                current.ParseRow(row, definition);
                if (!String.IsNullOrEmpty(current.NumSco))
                {
                    ret.Add(current);
                    Console.WriteLine(current.ToString());
                    current = new Ticket() { Giorno = giorno, Cassa = cassa, Pdv = pdv };
                }
            }
            return ret;
        }

        /// <summary>
        /// The capture, e.g. 10:15:30.123, must match HH:mm:ss.fff exactly, and with no date in the
        /// text the result takes the current date. No match returns null silently; a capture that
        /// fails to parse logs a warning and returns null.
        /// </summary>
        public static Nullable<DateTime> getTime(String row, String reg)
        {
            String data = getString(row, reg);
            if (String.IsNullOrEmpty(data))
                return null;
            if (!String.IsNullOrEmpty(data))
            {

                DateTime result;
                if (DateTime.TryParseExact(data, "HH:mm:ss.fff", CultureInfo.InvariantCulture,
                   DateTimeStyles.None, out result))
                {
                    return result;
                }
                Logger.WriteWarning($"Errore in conversione data {data}");
            }
            return null;
        }
        /// <summary>
        /// Returns the first capture group of the first match. It returns null when the row does
        /// not match or the pattern has no group.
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
        /// <summary>
        /// Used for the article pattern, where the unescaped dot in DMod.SEARCH_ART matches any
        /// character.
        /// </summary>
        public static bool foundMatch(String row, String reg)
        {
            Regex r = new Regex(reg);
            return r.IsMatch(row);
        }
    }
}
