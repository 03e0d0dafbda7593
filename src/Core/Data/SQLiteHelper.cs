/*
 * Stores server records in a SQLite file named database.db in the current working directory. The
 * first instance opens the async connection and creates the table, and later instances reuse that
 * connection, so every instance reads and writes the same database. OnServerAdd belongs to each
 * instance, so its handlers see only adds made through that instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CallAdmin;
using CallAdmin.Core.Data.Model;
using SQLite;

namespace CallAdmin.Core.Data {
    internal class SQLiteHelper {
        public static SQLiteHelper INSTANCE;
        private readonly SQLiteAsyncConnection _connection;
        public EventHandler<Server> OnServerAdd;
        public static EventHandler<SQLiteHelper> OnAvailable;

        public SQLiteHelper() {
            if(INSTANCE == null) {
                INSTANCE = this;
            } else {
                this._connection = INSTANCE._connection;

                return;
            }

            string databasePath = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), @"database.db");
            Console.WriteLine("Working SQLite on: " + databasePath);

            // The second argument stores DateTime values such as LastUsed as ticks.
            this._connection = new SQLiteAsyncConnection(databasePath, true);
            // OnAvailable fires only from the first instance, after the table exists, and handlers
            // attached afterwards are not called. It does not fire when the table cannot be made.
            this._connection.CreateTableAsync<Server>().ContinueWith(_ => {
                this._connection.CloseAsync().ContinueWith(__ => {
                    OnAvailable?.Invoke(this, this);
                });
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        internal async Task AddServer(string address, string displayName, int port, string color, string userName, string password, Boolean ssl) {
            Server server = new Server {
                Address = address,
                DisplayName = displayName,
                Port = port,
                UseSSL = ssl,
                UserName = userName,
                UserPassword = password,
                Color = color,
                LastUsed = DateTime.Now
            };

            await this._connection.InsertAsync(server);
            // Raised only after the insert finishes, so a failed insert throws before any handler
            // runs.
            OnServerAdd?.Invoke(this, server);
        }

        internal async Task RemoveServer(Server server) {
            // Deletes by primary key only; the other fields of server are not compared.
            await this._connection.DeleteAsync<Server>(server.Id);
        }

        internal void UpdateServer(Server server) {
            // The update is not awaited, so this returns before the row is written and the caller
            // never sees a failure.
            this._connection.UpdateAsync(server);
        }

        internal async Task<bool> ServerExists(string address, int port) {
            Console.WriteLine("Checking servers at " + address + ":" + port);
            List<Server> server = await this._connection.Table<Server>().Where(sv => sv.Address == address && sv.Port == port).ToListAsync();

            return server.Count != 0;
        }

        internal async Task<Server[]> GetServers() {
            List<Server> allServers = await this._connection.Table<Server>().ToListAsync();

            return allServers.ToArray();
        }
    }
}
