/*
 * Checks that RBDatabase keeps its data in its file. A setting, a company, a queued request and a
 * trip are written through one instance, then read back through a second instance opened on the
 * same path.
 */
using fenrator.Data;
using fenrator.Models;

namespace fenrator.Tests;

public class LocalStoreTests
{
    [Fact]
    public void KeepsSettingsCompanyAndQueuedRequests()
    {
        // A new GUID folder each run means the file starts empty, with nothing left from earlier
        // runs.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "store.db3");
        var database = new RBDatabase(path);

        database.SetSetting(new Setting { Name = "AuthCode", Value = "0123456789abcdef" });
        database.SetCompany(new Company { Code = "DEMO", Name = "Demo Transit", LoginMode = 1 });
        database.AddOutbound(new Outbound { Endpoint = "TakeTrip", Payload = "{\"tripID\":5}", Timestamp = DateTime.UtcNow });
        // The phone list is a tuple array, so this also checks that it round-trips through the
        // trip table.
        database.SetTrips(new List<Trip> { new() { ID = 5, PhoneNumbersByType = new[] { ("Client", "5550100001") } } }, TripCategory.AssignedToday);

        // Reading through a new RBDatabase on the same path is what makes this a test of
        // persistence.
        var reopened = new RBDatabase(path);
        Assert.Equal("0123456789abcdef", reopened.GetSetting("AuthCode")?.Value);
        Assert.Equal(("Demo Transit", 1), (reopened.GetCompany()?.Name, reopened.GetCompany()?.LoginMode));
        // The queued request must still be in the unsent list after the store is reopened.
        Assert.Equal("TakeTrip", Assert.Single(reopened.GetUnsentOutboundRequests()).Endpoint);
        Assert.Equal(("Client", "5550100001"), Assert.Single(Assert.Single(reopened.GetTrips(TripCategory.AssignedToday)).PhoneNumbersByType));
    }
}
