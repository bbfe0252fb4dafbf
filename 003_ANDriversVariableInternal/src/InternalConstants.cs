/*
 * Fixed driver limits: serial read and write timeouts in seconds, worklist item name and label
 * character lengths, and the worklist item cap.
 */
namespace AN.Drivers.Variable.Internal
{
    internal static class InternalConstants
    {
        public const int DEFAULT_SERIAL_READ_TIMEOUT_IN_SECONDS = 5;
        public const int DEFAULT_SERIAL_WRITE_TIMEOUT_IN_SECONDS = 5;

        public const int WORKLIST_ITEM_NAME_CHAR_LENGHT = 32;
        public const int WORKLIST_ITEM_LABEL_CHAR_LENGHT = 32;
        public const int WORKLIST_MAX_ITEMS = 100;
    }
}
