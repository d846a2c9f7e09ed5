using System.Linq;
using PelroVia.MilestoneAPE.Client.Utils;
using VideoOS.Platform.AccessControl.Plugin;
using Xunit;

namespace PelroVia.MilestoneAPE.Plugin.Tests
{
    // Card holders, looked up at the APE stand-in.
    public class CredentialHolderTests
    {
        /// <summary>
        /// Counts the log lines that contain the call text. For example, "GetPersonOfId(1)" counts
        /// one line per lookup of person 1 that reached APE.
        /// </summary>
        private static int Calls(Site site, string call)
        {
            return site.ApeLog.ToString().Split('\n').Count(e => e.Contains(call));
        }

        [Fact]
        public void SearchListsIdNameAndCompanyAndSaysWhenMoreMayExist()
        {
            using (var site = new Site(Site.Configuration))
            {
                // Names read "last, first", and the company is the Description.
                ACCredentialHolderSearchResults all = site.System.CredentialHolderManager.SearchCredentialHolders("Meier", 10);
                Assert.Equal(new[] { "1", "2" }, all.Results.Select(e => e.Id));
                Assert.Equal("Meier, Anna", all.Results.First().Name);
                Assert.Equal(new[] { "Acme GmbH" }, all.Results.First().Description);
                Assert.False(all.MoreResultsAvailable);

                // With limit 1, only the first of the two matches is returned and
                // MoreResultsAvailable is set. With limit 10 and two matches, it is not set.
                ACCredentialHolderSearchResults limited = site.System.CredentialHolderManager.SearchCredentialHolders("Meier", 1);
                Assert.Single(limited.Results);
                Assert.True(limited.MoreResultsAvailable);
            }
        }

        [Fact]
        public void LookupGivesNameCompanyNumbersAndPictureAndKeepsTheHolder()
        {
            using (var site = new Site(Site.Configuration))
            {
                ACCredentialHolder holder = site.System.CredentialHolderManager.GetCredentialHolder("1");

                Assert.Equal("Meier, Anna", holder.Name);
                Assert.Equal(new[] { "Acme GmbH" }, holder.Description);
                // Properties come in a fixed order, person number before card number.
                Assert.Equal(new[] { "Person No.=1001", "Card No.=40001" }, holder.Properties.Select(e => e.Key + "=" + e.Value));
                // The picture is expected at 72 by 96 pixels.
                Assert.Equal(72, holder.Picture.Width);
                Assert.Equal(96, holder.Picture.Height);

                // The second lookup returns the same instance and APE was asked only once, so the
                // holder came from what the manager keeps.
                Assert.Same(holder, site.System.CredentialHolderManager.GetCredentialHolder("1"));
                Assert.Equal(1, Calls(site, "GetPersonOfId(1)"));
            }
        }

        [Fact]
        public void APersonChangeReplacesTheKeptHolderAndIsReported()
        {
            using (var site = Site.Connected())
            {
                // Loads holder 1 so that it is kept before APE changes the person's company.
                site.System.CredentialHolderManager.GetCredentialHolder("1");

                site.Ape.ChangePerson(1, "company", "Initech AG");

                // The change is reported once through site.Holders. The new holder is fetched from
                // APE again, which makes two GetPersonOfId(1) calls, and is then served as the
                // same instance.
                ACCredentialHolder changed = site.Holders.Single();
                Assert.Equal(new[] { "Initech AG" }, changed.Description);
                Assert.Same(changed, site.System.CredentialHolderManager.GetCredentialHolder("1"));
                Assert.Equal(2, Calls(site, "GetPersonOfId(1)"));
            }
        }

        [Fact]
        public void AnEmptySearchAndAnUnknownIdGiveNone()
        {
            using (var site = new Site(Site.Configuration))
            {
                // An empty search text gives no results without asking APE for persons by last
                // name.
                Assert.Empty(site.System.CredentialHolderManager.SearchCredentialHolders(string.Empty, 10).Results);
                Assert.Equal(0, Calls(site, "GetPersonsOfLastName"));

                // An unknown id gives null, and the null is not kept: both lookups reach APE.
                Assert.Null(site.System.CredentialHolderManager.GetCredentialHolder("9"));
                Assert.Null(site.System.CredentialHolderManager.GetCredentialHolder("9"));
                Assert.Equal(2, Calls(site, "GetPersonOfId(9)"));
            }
        }

        [Fact]
        public void TheCacheKeepsAtMostItsCapacityDroppingTheOldestFirst()
        {
            // Capacity is 2. The handler supplies values for keys that are not held and returns
            // null for negative keys.
            var cache = new LimitedCache<int, string>(2);
            cache.RequestObjectEvent += (sender, key) => key < 0 ? null : "value " + key;

            // Keys 1 and 2 fill the cache, and reading 1 gives the stored "one". Storing 3 then
            // drops 1, the oldest, so the next read of 1 goes to the handler. Reading 1 did not
            // keep it from being dropped.
            cache[1] = "one";
            cache[2] = "two";
            Assert.Equal("one", cache[1]);
            cache[3] = "three";

            Assert.Equal("value 1", cache[1]);
            Assert.Equal("three", cache[3]);
            // Storing null leaves 3 without a value, so the next read asks the handler. By then 2
            // has been dropped as well, so it too comes from the handler.
            cache[3] = null;
            Assert.Equal("value 3", cache[3]);
            Assert.Equal("value 2", cache[2]);
            // The handler's null for key -1 is what the indexer returns.
            Assert.Null(cache[-1]);
        }
    }
}
