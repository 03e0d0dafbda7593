/*
 * Defines the stored server record, mapped to a SQLite table with an auto-increment Id, plus a
 * factory for placeholder servers.
 */
using System;
using SQLite;

namespace CallAdmin.Core.Data.Model {
    public class Server {
        private static int EMPTY_ID = 0;

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string DisplayName { get; set; }
        public string Address { get; set; }
        public Boolean UseSSL { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public string Color { get; set; }

        public DateTime LastUsed { get; set; }

        public static Server CreateEmpty() {
            // EMPTY_ID is read before the increment for Id and after it for the names: the first
            // call gives Id 0, "CallAdmin 1" and "SV 1".
            return new Server {
                Id = (EMPTY_ID++),
                DisplayName = "CallAdmin " + EMPTY_ID,
                Address = "127.0.0.1",
                Port = 0,
                UserName = "SV " + EMPTY_ID,
                UserPassword = "CallAdmin",
                Color = "#252525",
                LastUsed = DateTime.Now
            };
        }
    }
}
