/*
 * Keeps one process-wide holder of the selected server: the first constructed instance is stored,
 * and each later construction overwrites that holder's server, even with null.
 */
using CallAdmin.MVVM.Model.Server;

namespace CallAdmin.Core.Current {
    internal class CurrentServer {
        private static CurrentServer INSTANCE;

        public ServerModel Server { get; set; }

        public CurrentServer(ServerModel server = null) {
            if (INSTANCE == null) {
                Server = server;
                INSTANCE = this;
            }else {
                INSTANCE.Server = server;
                Server = server;
            }
        }

        public static CurrentServer GetInstance() {
            if (INSTANCE != null) {
                return INSTANCE;
            }

            // Constructing here registers a holder with no server.
            return new CurrentServer();
        }
    }
}
