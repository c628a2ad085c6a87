/*
 * Checks small model rules: parsing client types, reading service frequencies from lease
 * properties, and which call-home statuses count as success.
 */
using Dazzle.Model;
using Newtonsoft.Json;
using Xunit;

namespace Dazzle.Model.Tests
{
    public class ModelRulesTests
    {
        [Fact]
        public void ClientTypes_Parse_DropsBlankAndRepeatedTypes_AndMapsRadeForTheInstaller()
        {
            // Blank and space-only entries are dropped and the second ica30 is removed, keeping
            // first-seen order.
            ClientTypes types = ClientTypes.Parse("ica30,, ,rade,ica30");

            Assert.Equal(new[] { "ica30", "rade" }, types);
            // rade becomes radeOffline for true and radeOnline for false; the parsed list itself
            // stays unchanged.
            Assert.Equal("ica30,radeOffline", types.ToExtensionClientTypes(true));
            Assert.Equal("ica30,radeOnline", types.ToExtensionClientTypes(false));
            Assert.Equal(new[] { "ica30", "rade" }, types);
        }

        [Fact]
        public void LeasePropertiesHelper_ReadsEachServiceFrequency_FromTheServerResponse()
        {
            // Service names match without case. Two entries name the leasing service, and the
            // first, with 30 minutes, wins over the later 5. The sync service's 90 is read
            // separately, so the default 60 goes unused.
            var model = JsonConvert.DeserializeObject<LeasePropertiesResponseModel>(
                "{ \"policies\": [" +
                "  { \"serviceName\": \"LeasingService\", \"policy\": { \"frequency\": { \"minimumInMinutes\": 30 } } }," +
                "  { \"serviceName\": \"leasingsyncservice\", \"policy\": { \"frequency\": { \"minimumInMinutes\": 90 } } }," +
                "  { \"serviceName\": \"leasingService\", \"policy\": { \"frequency\": { \"minimumInMinutes\": 5 } } } ] }");

            Assert.Equal(30, LeasePropertiesHelper.GetCallHomeFrequencyInMinutes(model, 60));
            Assert.Equal(90, LeasePropertiesHelper.GetCLSyncFrequencyInMinutes(model, 60));
        }

        [Fact]
        public void LeasePropertiesHelper_FallsBackToTheDefault_WhenThePolicyOrItsFrequencyIsMissing()
        {
            // A policy without a frequency, a model without policies and a null model all give the
            // default 60.
            var withoutFrequency = JsonConvert.DeserializeObject<LeasePropertiesResponseModel>(
                "{ \"policies\": [ { \"serviceName\": \"leasingservice\", \"policy\": { } } ] }");

            Assert.Equal(60, LeasePropertiesHelper.GetCallHomeFrequencyInMinutes(withoutFrequency, 60));
            Assert.Equal(60, LeasePropertiesHelper.GetCLSyncFrequencyInMinutes(withoutFrequency, 60));
            Assert.Equal(60, LeasePropertiesHelper.GetCallHomeFrequencyInMinutes(new LeasePropertiesResponseModel(), 60));
            Assert.Equal(60, LeasePropertiesHelper.GetCLSyncFrequencyInMinutes(null, 60));
        }

        [Theory]
        [InlineData("Success", true)]
        [InlineData("success", true)]
        [InlineData("NoContent", true)]
        [InlineData("BadRequest", false)]
        [InlineData("", false)]
        public void CallHomeResponseState_CountsSuccessAndNoContentAsSuccessful(string status, bool successful)
        {
            // Success counts in any letter case, and NoContent also counts; BadRequest and an
            // empty status do not.
            Assert.Equal(successful, new CallHomeResponseState { ResponseStatus = status }.IsSuccessfulResponse());
        }
    }
}
