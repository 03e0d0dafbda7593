/*
 * Holds hex colour strings for online, offline and active server states.
 */
namespace CallAdmin.Core.Color {
    internal class OnlineColours {
        public OnlineColours() { }

        public static string ONLINE = "#439159";
        public static string OFFLINE = "#d4484d";
        public static string ACTIVE = "#2f5c73";
    }
}
