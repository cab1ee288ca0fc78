/*
 * Keeps one shared SQLite connection to the file at dbPath and offers read, write, delete and drop
 * operations for settings, the company, the driver, trips and queued outbound requests. The data
 * methods take dbConnectionLock, get the connection from OpenDatabase, run one operation and
 * return its result. OpenDatabase tests the cached connection with a HealthCheck query. If that
 * query fails, or no connection exists, it builds a new connection and creates all six tables. In
 * most methods a caught exception makes CloseDatabase discard the connection, so the next call
 * starts fresh, and the method returns null, -1 or 0 instead of throwing.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using fenrator.Models;
using fenrator.Services;
using SQLiteNetExtensions.Extensions;

namespace fenrator.Data
{
    public class RBDatabase
    {
        /// <summary>
        /// Location of the database file; its parent directory is created before each new
        /// connection is built.
        /// </summary>
        private readonly string dbPath;
        /// <summary>
        /// The single shared connection, or null when none is open or the last one was discarded;
        /// only OpenDatabase sets it and only CloseDatabase clears it.
        /// </summary>
        private SQLiteConnection dbConnection;
        /// <summary>
        /// Guards dbConnection. C# locks are reentrant for the owning thread, so public methods
        /// that already hold it can call OpenDatabase, CloseDatabase and each other without
        /// deadlocking.
        /// </summary>
        private readonly object dbConnectionLock = new object();

        public RBDatabase(string dbPath)
        {
            this.dbPath = dbPath;
        }

        /// <summary>
        /// Returns a working connection: it reuses the cached one while it still answers a query
        /// and otherwise builds a new one. If both build attempts fail, the last exception is
        /// rethrown to the caller.
        /// </summary>
        private SQLiteConnection OpenDatabase()
        {
            lock (dbConnectionLock)
            {
                System.Diagnostics.Debug.WriteLine("OpenDatabase called");
                var oldConnection = dbConnection;
                try
                {
                    if (oldConnection is not null)
                    {
                        System.Diagnostics.Debug.WriteLine("Validating existing database connection");
                        // A cheap read on the HealthCheck table proves the cached connection still
                        // works; a throw here means it is broken or closed.
                        oldConnection.Table<HealthCheck>().FirstOrDefault();
                        System.Diagnostics.Debug.WriteLine("Existing database connection is valid");
                    }
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    // Discards the broken connection and leaves dbConnection null, which sends
                    // control into the reopen branch below.
                    CloseDatabase(oldConnection);
                }

                if (dbConnection is null)
                {
                    System.Diagnostics.Debug.WriteLine("Opening database connection");
                    // Creates the folder that will hold the file; this does nothing when it
                    // already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(dbPath)!);

                    // Two attempts in total, with retryCount 0 and 1. A failure when retryCount is
                    // 1 equals maxRetries - 1, so it is rethrown instead of looping again.
                    const int maxRetries = 2;
                    for (int retryCount = 0; retryCount < maxRetries; retryCount++)
                    {
                        SQLiteConnection? newConnection = null;
                        try
                        {
                            System.Diagnostics.Debug.WriteLine($"Attempt {retryCount + 1} to open database connection");
                            // Create makes the file if it is missing. FullMutex opens SQLite in
                            // serialized mode so the connection can be used from several threads.
                            // SharedCache lets connections to the same file share one cache.
                            var flags = SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.SharedCache;
                            // DateTime and TimeSpan values are stored as tick counts.
                            var connString = new SQLiteConnectionString(dbPath, flags, storeDateTimeAsTicks: true, dateTimeStringFormat: "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff", storeTimeSpanAsTicks: true);
                            newConnection = new SQLiteConnection(connString);
                            // CreateTable creates each table if it is absent and adds columns
                            // newly declared on the model, so existing rows are kept across opens.
                            newConnection.CreateTable<Setting>();
                            newConnection.CreateTable<Outbound>();
                            newConnection.CreateTable<Trip>();
                            newConnection.CreateTable<Driver>();
                            newConnection.CreateTable<Company>();
                            newConnection.CreateTable<HealthCheck>();


                            // Published only after every table exists, so other methods never see
                            // a connection whose schema is half built.
                            dbConnection = newConnection;
                            System.Diagnostics.Debug.WriteLine("Database connection successfully opened");
                            break;
                        }
                        catch (Exception ex) when (ex.LogDetailAndCatch())
                        {
                            // The failed connection is closed so its file handle is not kept.
                            newConnection?.Dispose();
                            System.Diagnostics.Debug.WriteLine($"Database connection creation failed: {ex.Message}");
                            System.Diagnostics.Debug.WriteLine($"Exception details on attempt {retryCount + 1}: {ex}");

                            if (retryCount == maxRetries - 1)
                            {
                                System.Diagnostics.Debug.WriteLine("Maximum retries reached, throwing exception");
                                // Rethrows the original exception with its stack. A caller's catch
                                // that then calls CloseDatabase finds dbConnection still null and
                                // closes nothing.
                                throw;
                            }
                        }
                    }
                }

                return dbConnection;
            }
        }

        /// <summary>
        /// True only for a SQLiteException whose message contains one of the two fixed phrases; any
        /// other exception type or message gives false.
        /// </summary>
        private static bool ExceptionIndicatesPossibleCorruption(Exception ex)
        {
            return ex is SQLiteException &&
                (ex.Message.Contains("database or disk is full") || ex.Message.Contains("unable to open database file"));
        }

        /// <summary>
        /// Closes and forgets the shared connection, but only when it is the same object the caller
        /// was using. A caller whose OpenDatabase threw holds null, and a caller may hold an older
        /// connection that was already replaced; in both cases dbConnection is null or differs, and
        /// nothing is closed.
        /// </summary>
        private void CloseDatabase(SQLiteConnection expectedConnection)
        {
            lock (dbConnectionLock)
            {
                if (dbConnection is null || dbConnection != expectedConnection)
                {
                    return;
                }

                // Close and Dispose each have their own catch, so a caught failure in Close still
                // lets Dispose run, and the field is cleared either way.
                try
                {
                    dbConnection.Close();
                }
                catch (Exception ex) when (ex.LogDetailAndCatch())
                {
                    System.Diagnostics.Debug.WriteLine($"Database connection closure failed: {ex}");
                }

                try
                {
                    dbConnection.Dispose();
                }
                catch (Exception ex) when (ex.LogDetailAndCatch())
                {
                    System.Diagnostics.Debug.WriteLine($"Database connection disposal failed: {ex}");
                }

                // Cleared last so that the next OpenDatabase builds a fresh connection.
                dbConnection = null;
            }
        }

        #region Common Methods

        /// <summary>
        /// Reads the file length without the lock or a connection and divides by 1024, so 2,560
        /// bytes gives 2.5. FileInfo.Length throws if the file does not exist yet, as before the
        /// first OpenDatabase.
        /// </summary>
        public double GetLocalDBSizeKB()
        {
            return (double)new FileInfo(dbPath).Length / 1024;
        }

        #endregion Common Methods

        #region Setting Methods

        /// <summary>
        /// Looks up a setting by Name and returns null both when no row matches and when the query
        /// fails.
        /// </summary>
        public Setting? GetSetting(string name)
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    return connection.Table<Setting>().Where(i => i.Name == name).FirstOrDefault();
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    // connection is still null when OpenDatabase itself threw, and CloseDatabase
                    // then returns without closing anything; the same holds for every catch of
                    // this shape below.
                    CloseDatabase(connection!);
                    return null;
                }
            }
        }

        /// <summary>
        /// Inserts the setting or replaces the row with the same primary key, and returns the
        /// number of rows written.
        /// </summary>
        public int SetSetting(Setting setting, bool isRetry = false)
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    return connection.InsertOrReplace(setting);
                }
                catch (Exception ex) when (ex.LogDetailAndCatch())
                {
                    CloseDatabase(connection!);
                    if (isRetry)
                        return -1;
                    // One retry on a fresh connection. The recursive call passes isRetry true, so
                    // a second failure returns -1 instead of recursing again; re-entering the lock
                    // here is allowed because it is reentrant.
                    return SetSetting(setting, true);
                }
            }
        }

        /// <summary>
        /// Deletes by the item's primary key and returns the rows removed: 0 when none matched, or
        /// -1 on failure.
        /// </summary>
        public int DeleteSetting(Setting item)
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    return connection.Delete(item);
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return -1;
                }
            }
        }

        /// <summary>
        /// Empties the Setting table by dropping and recreating it, which also rebuilds it from the
        /// current model.
        /// </summary>
        public void DropAllSettings()
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    connection.DropTable<Setting>();
                    connection.CreateTable<Setting>();
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return;
                }
            }
        }

        #endregion Setting Methods

        #region Company Methods

        /// <summary>
        /// Returns whichever company row the query yields first and ignores any others; returns
        /// null when the table is empty or reading fails.
        /// </summary>
        public Company? GetCompany()
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    return connection.Table<Company>().FirstOrDefault();
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return null;
                }
            }
        }

        public int SetCompany(Company company)
        {
            lock (dbConnectionLock)
            {
                // A null company means clear the table: all companies are dropped and 1 is
                // returned whether or not the drop succeeded.
                if (company == null)
                {
                    DropAllCompanies();
                    return 1;
                }

                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    return connection.InsertOrReplace(company);
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return -1;
                }
            }
        }

        public int DeleteCompany(Company company)
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    return connection.Delete(company);
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return -1;
                }
            }
        }

        public void DropAllCompanies()
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    connection.DropTable<Company>();
                    connection.CreateTable<Company>();
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return;
                }
            }
        }

        #endregion Company Methods

        #region Driver Methods

        /// <summary>
        /// Like GetCompany, it yields only the first driver row the query returns.
        /// </summary>
        public Driver? GetDriver()
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    return connection.Table<Driver>().FirstOrDefault();
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return null;
                }
            }
        }

        public int SetDriver(Driver driver)
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    return connection.InsertOrReplace(driver);
                }
                catch (Exception ex) when (ex.LogDetailAndCatch())
                {
                    CloseDatabase(connection!);
                    return -1;
                }
            }
        }

        public int DeleteDriver(Driver driver)
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    return connection.Delete(driver);
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return -1;
                }
            }
        }

        public void DropAllDrivers()
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    connection.DropTable<Driver>();
                    connection.CreateTable<Driver>();
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return;
                }
            }
        }

        #endregion Driver Methods

        #region Trip Methods

        /// <summary>
        /// Loads every trip in the category, together with its related child objects, through
        /// SQLiteNetExtensions. Returns null rather than an empty sequence when reading fails.
        /// </summary>
        public IEnumerable<Trip> GetTrips(TripCategory tripCategory)
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    return connection.GetAllWithChildren<Trip>(t => t.Category == tripCategory);
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return null;
                }
            }
        }

        /// <summary>
        /// Fetches one trip by ID with a plain table query, so unlike GetTrips its related children
        /// are not loaded.
        /// </summary>
        public Trip? GetTrip(int tripId)
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    return connection.Table<Trip>().Where(i => i.ID == tripId).FirstOrDefault();
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return null;
                }
            }
        }

        /// <summary>
        /// Stamps each trip with mode, overwriting its Category, then inserts or replaces it. It
        /// returns trips.Count (5 for five trips), not the rows SQLite reports; a null list returns
        /// 0 without opening the database.
        /// </summary>
        public int SetTrips(List<Trip> trips, TripCategory mode)
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    if (trips is not null)
                    {
                        connection = OpenDatabase();

                        foreach (var trip in trips)
                        {
                            trip.Category = mode;
                            connection.InsertOrReplace(trip);
                        }

                        return trips.Count;
                    }
                    else
                        return 0;
                }
                catch (Exception ex) when (ex.LogDetailAndCatch())
                {
                    // Rows saved before the failing trip stay in the table, because the loop is
                    // not wrapped in a transaction, yet 0 is returned.
                    CloseDatabase(connection!);
                    return 0;
                }
            }
        }

        public int SetTrip(Trip trip)
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    // Update only rewrites an existing row matched by primary key and returns 0
                    // when the trip was never inserted, unlike SetTrips, which would add it.
                    return connection.Update(trip);
                }
                catch (Exception ex) when (ex.LogDetailAndCatch())
                {
                    CloseDatabase(connection!);
                    return -1;
                }
            }
        }

        public int DeleteTrip(Trip trip)
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    return connection.Delete(trip);
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return -1;
                }
            }
        }

        public void DropAllTrips()
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    connection.DropTable<Trip>();
                    connection.CreateTable<Trip>();
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return;
                }
            }
        }

        #endregion Trip Methods

        #region Outbound Requests Methods

        public List<Outbound> GetAllOutboundRequests()
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    // Oldest requests first, by ascending Timestamp.
                    return connection.Query<Outbound>("SELECT * FROM Outbound ORDER BY Timestamp ASC");
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return null;
                }
            }
        }

        public List<Outbound> GetUnsentOutboundRequests()
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    // The queue of requests still to send: rows marked neither sent nor errored,
                    // oldest first.
                    return connection.Query<Outbound>("SELECT * FROM Outbound WHERE Sent = 0 AND Error = 0 ORDER BY Timestamp ASC");
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return null;
                }
            }
        }

        public List<Outbound> GetOutboundErrors()
        {
            lock (dbConnectionLock)
            {
                // There is no try block here, so a failure from OpenDatabase or the query reaches
                // the caller instead of becoming null.
                var connection = OpenDatabase();
                // Returns only errored rows whose RequestType is 'Reportable'; other errored rows
                // stay in the table.
                return connection.Query<Outbound>("SELECT * FROM Outbound WHERE Error = 1 AND RequestType = 'Reportable' ORDER BY Timestamp ASC");
            }
        }

        public void DeleteOutboundError(int id)
        {
            lock (dbConnectionLock)
            {
                var connection = OpenDatabase();
                // The id is bound through the ? placeholder rather than pasted into the SQL.
                // Failures propagate, as in GetOutboundErrors.
                connection.Query<Outbound>("DELETE FROM Outbound WHERE ID = ?", id);
            }
        }

        public int AddOutbound(Outbound outbound)
        {
            lock (dbConnectionLock)
            {

                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    // Inserts a new row and returns the number of rows added, or -1 on failure.
                    return connection.Insert(outbound);
                }
                catch (Exception ex) when (ex.LogDetailAndCatch())
                {
                    CloseDatabase(connection!);
                    return -1;
                }
            }
        }

        public int UpdateOutbound(Outbound outbound)
        {
            lock (dbConnectionLock)
            {

                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    // Rewrites the existing row with the same primary key and returns 0 if no row
                    // matches, or -1 on failure.
                    return connection.Update(outbound);
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return -1;
                }
            }
        }

        public void DeleteSentOutboundRequests()
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    // Removes requests that went out successfully; rows with Error = 1 survive so
                    // that GetOutboundErrors can still report them.
                    connection.Query<Outbound>("DELETE FROM Outbound WHERE Sent = 1 AND Error = 0");
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return;
                }
            }
        }

        public void DropAllOutbound()
        {
            lock (dbConnectionLock)
            {
                SQLiteConnection? connection = null;
                try
                {
                    connection = OpenDatabase();
                    connection.DropTable<Outbound>();
                    connection.CreateTable<Outbound>();

                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    CloseDatabase(connection!);
                    return;
                }
            }
        }

        #endregion Outbound Requests Methods
        /// <summary>
        /// Clears the company, driver, trip and outbound tables and leaves Setting and HealthCheck
        /// intact. It then closes the shared connection so that the next call opens a fresh one.
        /// </summary>
        public void DropAllTables()
        {
            lock (dbConnectionLock)
            {
                try
                {
                    // Each DropAll method catches its own errors, so one failing table does not
                    // stop the others from being cleared.
                    DropAllCompanies();
                    DropAllDrivers();
                    DropAllTrips();
                    DropAllOutbound();

                    // Passing the current connection satisfies the identity check in
                    // CloseDatabase, so the connection is closed and set to null.
                    CloseDatabase(dbConnection);
                }
                catch (Exception ex) when (ex.LogAndCatch())
                {
                    return;
                }
            }
        }
    }
}
