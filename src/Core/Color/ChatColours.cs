/*
 * Holds hex colour strings for chat message states: read, new and pending.
 */
namespace CallAdmin.Core.Color {
    internal class ChatColours {
        public ChatColours() { }

        public static string READED = "#5db6e5";
        public static string NEW_MESSAGE = "#72cc72";
        public static string PENDING_MESSAGE = "#d4484d";
    }
}
