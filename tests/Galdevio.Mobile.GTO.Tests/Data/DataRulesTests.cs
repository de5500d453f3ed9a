/*
 * Checks three data rules through the running app with no server: the repository's sync flags and
 * pending lists, the logon database's single active user and encrypted password, and how cylinder
 * usage rows net into contents. Each test starts its own AppDriver and disposes it at the end. The
 * App collection keeps these tests from running in parallel with others in it, since they share
 * the service locator.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Galdevio.Mobile.GTO.Data.Models;
using Galdevio.Mobile.GTO.Data.Models.StaticTables;
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models.Stock;
using Galdevio.Mobile.GTO.Tests.App;
using Xunit;

namespace Galdevio.Mobile.GTO.Tests.Data
{
    /// <summary>The data rules the jobs rest on, on the app's own repository and logon database.</summary>
    [Collection("App")]
    public class DataRulesTests
    {
        /// <summary>
        /// Database and Sync are used only after CreateDataBaseConnections has run for the user;
        /// the caller owns the returned driver and must dispose it.
        /// </summary>
        static async Task<(AppDriver, IGTO)> Open()
        {
            var app = new AppDriver(withServer: false);
            app.Start();
            var gto = ServiceLocator.Current.GetInstance<IGTO>();
            await gto.CreateDataBaseConnections("tester", "Debug");
            return (app, gto);
        }

        [Fact]
        public async Task Repo_MarksNewAndChangedRowsForTheSync_AndCleanRowsNot()
        {
            var (app, gto) = await Open();
            using (app)
            {
                var customer = new EndCustomer { CustomerName = "Acme" };
                // Going a second back keeps the check from failing when the clock barely moves
                // between here and the stamp Save sets.
                var before = DateTime.UtcNow.AddSeconds(-1);
                gto.Database.Save(customer);
                Assert.NotEqual(Guid.Empty, customer.LocalGuid);
                Assert.True(customer.ModifiedLocally);
                Assert.True(customer.ModifiedAt >= before);
                // A row saved locally is pending by its LocalGuid, yet it leaves the value
                // GetMaxModifiedAt returns at MinValue.
                Assert.Equal(new[] { customer.LocalGuid }, gto.Database.GetPendingSyncGuidItems(typeof(EndCustomer)));
                Assert.Equal(DateTime.MinValue, gto.Database.GetMaxModifiedAt(typeof(EndCustomer)));

                // A server ID, SetClean and keepClean: true store the row as one that came from
                // the server, so it drops out of both pending lists.
                customer.SetServerID(41);
                customer.SetClean();
                gto.Database.Save(customer, keepClean: true);
                Assert.Empty(gto.Database.GetPendingSyncGuidItems(typeof(EndCustomer)));
                Assert.Null(gto.Database.GetPendingSyncItem(typeof(EndCustomer)));

                var guid = customer.LocalGuid;
                customer.CustomerName = "Acme Ltd";
                // A later edit marks the row modified again while keeping its LocalGuid and
                // ServerID, and updates it in place: one row, one item counted for the sync.
                gto.Database.Save(customer);
                var stored = (EndCustomer)gto.Database.Get(typeof(EndCustomer), guid);
                Assert.Equal(("Acme Ltd", 41, true, guid), (stored.CustomerName, stored.ServerID, stored.ModifiedLocally, stored.LocalGuid));
                Assert.Single(gto.Database.GetList<EndCustomer>());
                Assert.Equal(1, gto.Sync.FetchLocallyModifiedItemCount());
            }
        }

        [Fact]
        public async Task LogonDatabase_KeepsOneActiveUser_AndTheRememberedPasswordEncrypted()
        {
            using var app = new AppDriver(withServer: false);
            app.Start();
            var logonDatabase = ServiceLocator.Current.GetInstance<ILogonDataDatabase>();
            var cryptography = ServiceLocator.Current.GetInstance<ICryptography>();

            Assert.Equal(new[] { ("Production", "sync.endpoint.example", true), ("Local", "127.0.0.1:5080", false) },
                (await logonDatabase.GetTargetsAsync()).Select(t => (t.FriendlyName, t.ServerName, t.IsSecure)));

            // Saving the second user makes it the active one and leaves the first inactive, as the
            // last assertion checks.
            await logonDatabase.SaveItemAsync(new LogonData { UserName = "first", PassWord = cryptography.Encrypt("one"), RememberPassword = true });
            await logonDatabase.SaveItemAsync(new LogonData { UserName = "second", PassWord = cryptography.Encrypt("two"), RememberPassword = true });

            var active = await logonDatabase.GetActiveItemAsync();
            Assert.Equal("second", active.UserName);
            Assert.NotEqual("two", active.PassWord);
            // Two encryptions of the same password differ because each has its own IV, so
            // passwords are matched through DecryptedPassword and IsMatch, never by comparing
            // stored text.
            Assert.NotEqual(active.PassWord, cryptography.Encrypt("two"));
            Assert.Equal("two", active.DecryptedPassword);
            Assert.True(active.IsMatch("second", "two"));
            Assert.False(active.IsMatch("second", "one"));
            Assert.False((await logonDatabase.GetItemByUsernameAsync("first")).Active);
        }

        [Fact]
        public async Task CylinderContents_NetEachProduct_WithItsLowestPurity_AndFlagMixing()
        {
            var (app, gto) = await Open();
            using (app)
            {
                // No VesselStock row is saved; the usage rows are tied to the cylinder only by
                // this guid.
                var cylinder = Guid.NewGuid();
                void Usage(int product, int inOut, double amount, double purity) => gto.Database.Save(new VesselUsage
                { VesselStock_Guid = cylinder, ProductKey = product, InOutKey = inOut, Amount = amount, Purity = purity, CylinderNumber = "C1" });
                gto.Database.Save(new Product { ServerID = 1, ProductName = "R404A" });
                gto.Database.Save(new Product { ServerID = 2, ProductName = "R410A" });
                // In-out key 1 adds and key 2 subtracts, as the expected results show: product 1
                // nets 10 - 4 = 6 at the lower purity 98, and product 2 nets 2 - 2 = 0 and drops
                // out.
                Usage(1, 1, 10, 99);
                Usage(1, 2, 4, 98);
                Usage(2, 1, 2, 95);
                Usage(2, 2, 2, 97);

                var contents = VesselContentsHelper.CylinderContents(cylinder, Guid.Empty, gto);
                Assert.Equal(new[] { (1, 6.0, 98.0) }, contents.Select(c => (c.ProductKey, c.Amount, c.Purity)));
                // Only product 1 has contents left, so the cylinder does not count as mixed.
                Assert.False(VesselContentsHelper.IsMixedGas(Guid.Empty, cylinder, 1));

                // Product 2 now nets 1, so two products are in the cylinder and the lowest purity
                // over all rows becomes 90.
                Usage(2, 1, 1, 90);
                Assert.True(VesselContentsHelper.IsMixedGas(Guid.Empty, cylinder, 1));
                Assert.Equal("R404A,R410A", VesselContentsHelper.MixListInline(cylinder));
                Assert.Equal("90", VesselContentsHelper.MinPurityInline(cylinder));
                Assert.Contains("R410A", VesselContentsHelper.MixList(Guid.Empty, cylinder, 1));
            }
        }
    }
}
