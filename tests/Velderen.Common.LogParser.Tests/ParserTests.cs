using System;
using System.Collections.Generic;
using Xunit;

namespace Velderen.Common.LogParser.Tests
{
    /// <summary>
    /// Each parser on a few lines of its log: one ticket per receipt/operation, with the phase
    /// durations in milliseconds.
    /// </summary>
    public class ParserTests
    {
        /// <summary>
        /// A fixed day, so the date part of each ticket line never changes.
        /// </summary>
        static readonly DateTime Day = new DateTime(2024, 5, 6);

        [Fact]
        public void ReceiptLogGivesOneTicketPerReceiptWithPhaseTimes()
        {
            var lines = new List<string>
            {
                "10:00:00.000 >> START PROCEDURE : ATTIVA_SUBTOTALE",
                "10:00:00.100 >> DMod.SEARCH_ART 8001",
                "10:00:00.200 >> DMod.SEARCH_ART 8002",
                "10:00:01.000 >> START PROCEDURE : VAI_ALLA_CASSA",
                "10:00:01.500 >> STOP PROCEDURE : VAI_ALLA_CASSA",
                "10:00:02.000 >> START PROCEDURE : PRINT_SCONTRINI",
                "10:00:03.000 >> printer error",
                "10:00:04.250 >> END PROCEDURE : PRINT_SCONTRINI",
                "10:00:04.300 >> receipt no 42",
                "10:05:00.000 >> START PROCEDURE : ATTIVA_SUBTOTALE"
            };

            // The second ATTIVA_SUBTOTALE opens a receipt that never ends, so it gives no ticket.
            List<Helper.Ticket> tickets = Helper.parseFile(lines, Day, "03", "PDV1");

            Helper.Ticket ticket = Assert.Single(tickets);
            Assert.Equal("42", ticket.NumSco);
            // The two DMod.SEARCH_ART lines count as articles, and "printer error" counts as an
            // error.
            Assert.Equal(2, ticket.CountArticoli);
            Assert.Equal(1, ticket.CountErrors);
            // ALL_SUBTOTALE runs from the ATTIVA_SUBTOTALE start to the VAI_ALLA_CASSA stop:
            // 01.500 - 00.000 = 1500 ms.
            Assert.Equal(1500, ticket.entries["ALL_SUBTOTALE"].Duration.TotalMilliseconds);
            // The VAI_ALLA_CASSA start to its stop: 01.500 - 01.000 = 500 ms.
            Assert.Equal(500, ticket.entries["OFF_SUBTOTALE"].Duration.TotalMilliseconds);
            // The PRINT_SCONTRINI start to its END line: 04.250 - 02.000 = 2250 ms.
            Assert.Equal(2250, ticket.entries["PRINT_SCONTRINO"].Duration.TotalMilliseconds);
            // Node, day and start time as yyyyMMdd HHmmss, the third argument, then receipt number
            // and counts. Only the prefix is fixed here.
            Assert.StartsWith("PDV1;20240506 100000;03;42;2;1500;500;0;", ticket.ToString());
        }

        [Fact]
        public void CardLogGivesOneTicketPerProgramRun()
        {
            var lines = new List<string>
            {
                "09:00:00.000 >> #### START PROGRAM ####",
                "09:00:00.500 >> EXECUTE COMMAND : PAY",
                "09:00:01.750 >> ---------- PAYMENT",
                "09:10:00.000 >> #### START PROGRAM ####"
            };

            // A ticket runs from one START PROGRAM to the next. 1750 = 01.750 - 00.000, and the
            // last START PROGRAM gives no ticket.
            HelperCNDCard.Ticket ticket = Assert.Single(HelperCNDCard.parseFile(lines, Day, "03", "PDV1", "card.exe"));

            Assert.Equal("PAY", ticket.Command);
            Assert.Equal("PDV1;20240506 090000;03;card.exe;PAY;1750;", ticket.ToString());
        }

        [Fact]
        public void EftLogGivesOneTicketPerThreadWithWholeSeconds()
        {
            // Times are in whole seconds. The command is taken from the indented line with no
            // timestamp, after "APPL.".
            var lines = new List<string>
            {
                "11:00:00 >> THREAD START",
                "                          APPL. PAGOBANCOMAT",
                "11:00:00 >> still in the same second",
                "11:00:07 >> THREAD END",
                "11:30:00 >> THREAD END"
            };

            // The THREAD END with no THREAD START before it gives no ticket. 7000 = 11:00:07 -
            // 11:00:00.
            HelperEftArgentea.Ticket ticket = Assert.Single(HelperEftArgentea.parseFile(lines, Day, "03", "PDV1", "eft"));

            Assert.Equal("PAGOBANCOMAT", ticket.Command);
            Assert.Equal("PDV1;20240506 110000;03;eft;PAGOBANCOMAT;7000;", ticket.ToString());
        }

        [Fact]
        public void ExtLogGivesOneTicketPerProgramUntilExit()
        {
            var lines = new List<string>
            {
                "12:00:00 >> >>>>> START PROGRAM >>>>>>>>>>>>>",
                "12:00:01 >> Command : REFUND",
                "12:00:04 >> HandleTerminated: Exit",
                "12:00:05 >> >>>>> START PROGRAM >>>>>>>>>>>>>",
                "12:00:06 >> Command : PAY",
                "12:00:09 >> HandleTerminated: Exit"
            };

            // Each ticket ends at "HandleTerminated: Exit" and takes its command from "Command :".
            // Both give 4000 ms: 04 - 00 and 09 - 05.
            List<HelperExtArgentea.Ticket> tickets = HelperExtArgentea.parseFile(lines, Day, "03", "PDV1", "ext");

            Assert.Equal(2, tickets.Count);
            Assert.Equal("PDV1;20240506 120000;03;ext;REFUND;4000;", tickets[0].ToString());
            Assert.Equal("PDV1;20240506 120005;03;ext;PAY;4000;", tickets[1].ToString());
        }
    }
}
