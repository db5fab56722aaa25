/*
 * Telnet command byte values: IAC escapes a command, and WILL, WONT, DO and DONT negotiate options
 * such as SGA.
 */
namespace MinimalisticTelnet
{
    enum Verbs
    {
        WILL = 251,
        WONT = 252,
        DO = 253,
        DONT = 254,
        IAC = 255
    }

     enum Options
    {
        SGA = 3
		}
}
