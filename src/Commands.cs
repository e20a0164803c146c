namespace Valrirex
{
    class Commands
    {
        // The board's command byte, cast as (Commands.CommandCode)0x21.
        public enum CommandCode : byte
        {
        }
    }
}
