/*
 * Checks the address-verification web service in two ways. Its licensed web methods are called
 * over SOAP as a freshly created employee and must fail with a "not licensed" fault. Validation,
 * country detection and zone assignment are reached by reflection on a service instance built
 * inside a hand-made HttpContext. NewService must set HttpContext.Current and the cache field
 * before it constructs the service, and each test that uses it sets HttpContext.Current back to
 * null in a finally block. The initialization test also edits configuration rows, restores them
 * afterwards, and reads the LibInitialized cache entry to see whether a successful initialization
 * was remembered.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Web;
using CALBETEC.Mercury.Components.Delivery;
using CALBETEC.Mercury.WebServices;
using Xunit;

namespace CALBETEC.Mercury.Tests
{
    /// <summary>
    /// AddressVerificationService. Its web methods check the address-verification licence, which
    /// no installation here has. VerifyPostalCode and GetCityStateByPostalCode do their work in
    /// their own bodies, so their refusal is their test; address validation and zone assignment
    /// are tried at the service's private methods, which answer from the GeoStan and SpatialPlus
    /// stand-ins (stubs/Geostan/data/geostan.txt holds the addresses).
    /// </summary>
    public class AddressVerificationTests
    {
        /// <summary>
        /// XML namespace handed to Soap.Call together with the service name for the SOAP calls of
        /// this class.
        /// </summary>
        private const string NS = "http://webservices.example/";

        /// <summary>
        /// Creates an employee with a unique login and password "pw" so the call carries valid
        /// credentials, then calls the named method with postalCode 123 and country USA; the only
        /// outcome accepted is a SoapFault whose message contains "not licensed".
        /// </summary>
        private static void AssertRefused(string method)
        {
            string login = Db.Unique("av");
            Db.CreateEmployee(login, "pw", "Ada", Db.Unique("Sur"));
            SoapFault fault = Assert.Throws<SoapFault>(() => Soap.Call("AddressVerificationService", NS, method, login, "pw", "postalCode", "123", "country", "USA"));
            Assert.Contains("not licensed", fault.Message);
        }

        /// <summary>
        /// A service as a request creates it; call invokes its private methods.
        /// </summary>
        private static AddressVerificationService NewService(out Func<string, object[], object> call)
        {
            // The service is built as it would be during a request, so a current HttpContext is
            // set first: the request points at the .asmx page under Soap.BaseUrl and the response
            // writes to TextWriter.Null, so its output is thrown away.
            HttpContext.Current = new HttpContext(new HttpRequest("AddressVerificationService.asmx", Soap.BaseUrl + "AddressVerificationService.asmx", ""), new HttpResponse(TextWriter.Null));
            // Outside ASP.NET hosting, Mono's Cache.Insert fails reading the web configuration
            // for whether expiration is disabled; the default (enabled) is given here.
            typeof(System.Web.Caching.Cache).GetField("disableExpiration", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(HttpRuntime.Cache, (bool?)false);
            // Constructed only after the context and the cache field are in place; the
            // initialization test shows construction storing an entry in HttpRuntime.Cache.
            AddressVerificationService service = new AddressVerificationService();
            // Looks up the private instance method by name on every call. GetMethod with a name
            // alone throws AmbiguousMatchException if that name is overloaded, and an exception
            // thrown inside the method reaches the caller wrapped in TargetInvocationException.
            call = (name, args) => typeof(AddressVerificationService).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
            return service;
        }

        private static AddressResult Validate(Func<string, object[], object> call, string line1, string city, string state, string postalCode)
        {
            return (AddressResult)call("GetValidatedAddress", new object[] { "Rose Florist", line1, "", city, state, postalCode, "USA", false, true });
        }

        [Fact]
        public void VerifyPostalCodeIsRefusedWithoutLicence()
        {
            AssertRefused("VerifyPostalCode");
        }

        [Fact]
        public void GetCityStateByPostalCodeIsRefusedWithoutLicence()
        {
            AssertRefused("GetCityStateByPostalCode");
        }

        [Fact]
        public void ValidatesAnAddressAndEchoesOneWithoutMatch()
        {
            Func<string, object[], object> call;
            NewService(out call);
            try
            {
                // City and state are left empty, so only the street and postal code locate the
                // address. The match fills in city and state, upper-cases the street and drops the
                // period from "rd.".
                AddressResult found = Validate(call, "1 river rd.", "", "", "12305");
                Assert.Equal(AddressMatchStatus.Matched, found.MatchStatus);
                MatchedAddress address = Assert.Single(found.AddressMatched);
                // Latitude and longitude come back as strings with six decimals, 42.812500 and
                // -73.937000.
                Assert.Equal("ROSE FLORIST|1 RIVER RD|SCHENECTADY|NY|12305|USA|42.812500|-73.937000",
                    string.Join("|", address.FirmName, address.AddressLine1, address.City, address.State, address.PostalCode, address.Country, address.Latitude, address.Longitude));

                // An address with no match still yields exactly one entry: the input echoed with
                // its original case, and an empty latitude, so the joined string ends in "|".
                AddressResult none = Validate(call, "99 Nowhere Ln", "Albany", "NY", "12207");
                Assert.Equal(AddressMatchStatus.None, none.MatchStatus);
                address = Assert.Single(none.AddressMatched);
                Assert.Equal("Rose Florist|99 Nowhere Ln|Albany|NY|12207|", string.Join("|", address.FirmName, address.AddressLine1, address.City, address.State, address.PostalCode, address.Latitude));
            }
            finally
            {
                // Clears the request context so it does not carry over into later tests on this
                // thread.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void ReportsAFailedLibraryInitializationAndRetriesIt()
        {
            Func<string, object[], object> call;
            NewService(out call);
            // set and get write and read CONFIG_SETTING rows by name in the database passed as the
            // first argument to Db.Scalar.
            Action<string, string> set = (name, value) => Db.Scalar("CALBETEC", "UPDATE CONFIG_SETTING SET SETTING_VALUE = @v WHERE NAME = @n", "@v", value, "@n", name);
            Func<string, string> get = name => (string)Db.Scalar("CALBETEC", "SELECT SETTING_VALUE FROM CONFIG_SETTING WHERE NAME = @n", "@n", name);
            // The original dataset path and password are read first so the finally block can put
            // them back even if an assertion fails halfway.
            string path = get("CentrusDatasetPath"), password = get("CentrusLicensePassword");
            // Without this removal the constructor would find initialization already recorded and
            // skip it, and none of the failures below could occur.
            HttpRuntime.Cache.Remove("LibInitialized");
            try
            {
                // No dataset path: the service reports the libraries' own error.
                set("CentrusDatasetPath", "0");
                // With the path set to "0", construction fails. The message checked is the
                // service's own fixed text, not one that varies with the cause.
                Exception failed = Assert.ThrowsAny<Exception>(() => new AddressVerificationService());
                Assert.Equal("An error occurred while initializing the address libraries.", failed.Message);

                // An unreadable password: the failure is reported and not remembered as done.
                set("CentrusDatasetPath", path);
                set("CentrusLicensePassword", "x");
                // A wrong password also makes construction fail. The cache entry must then stay
                // absent, otherwise later constructions would take the failed initialization as
                // done.
                Assert.ThrowsAny<Exception>(() => new AddressVerificationService());
                Assert.Null(HttpRuntime.Cache["LibInitialized"]);

                set("CentrusLicensePassword", password);
                // With both settings restored, construction succeeds and records the key
                // LibInitialized with its own name as the value.
                new AddressVerificationService();
                Assert.Equal("LibInitialized", HttpRuntime.Cache["LibInitialized"]);
            }
            finally
            {
                set("CentrusDatasetPath", path);
                set("CentrusLicensePassword", password);
                // Restores both settings and clears the context whether or not the checks passed.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void IdentifiesTheCountryOfShortAndSpacedPostalCodes()
        {
            Func<string, object[], object> call;
            NewService(out call);
            try
            {
                // Expected answers: "A1B2C" (five characters) and "K1A 0B" (spaced but one
                // character short) give an empty string, while "K1A 0B1" and "K1A0B1" both give
                // CANADA. A single inner space is accepted, but a code one character short is not
                // recognised.
                Func<string, string> country = code => (string)call("IdentifyCountryFromPostalCode", new object[] { code });
                Assert.Equal("||CANADA|CANADA", string.Join("|", country("A1B2C"), country("K1A 0B"), country("K1A 0B1"), country("K1A0B1")));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void AssignsTheMapZoneThatHoldsTheAddress()
        {
            // A map zone around 1 River Rd (42.8125 N, 73.937 W); 15 Front St lies outside it.
            string code = Db.Unique("Z");
            // One region with four corner points, each written longitude then latitude, spanning
            // -73.940 to -73.930 and 42.810 to 42.815. The point 42.8125, -73.937 falls inside it.
            string mif = "Version 300\nCoordSys Earth Projection 1, 104\nData\nRegion 1\n  4\n-73.940 42.810\n-73.930 42.810\n-73.930 42.815\n-73.940 42.815\n";
            // Zone type 2 with postal code 12305. RETURNING hands back the new DELIVERY_ZONE_ID,
            // which the assignment must report.
            int zone = Convert.ToInt32(Db.Scalar("CALBETEC", "INSERT INTO DELIVERY_ZONE (DELIVERY_ZONE_NAME, CODE, ZONE_TYP_ID, POSTAL_CODE, MIF_CONTENTS, MID_CONTENTS) " +
                "VALUES (@n, @c, 2, '12305', @mif, '1') RETURNING DELIVERY_ZONE_ID", "@n", Db.Unique("River"), "@c", code, "@mif", mif));

            // The map zone's MIF file, written as ValidateAddressAndAssignZone writes it.
            Func<string, object[], object> call;
            // The service object itself is kept because its private list field is overwritten
            // below.
            AddressVerificationService service = NewService(out call);
            string file = Path.Combine(Path.GetTempPath(), Db.Unique("zone") + ".MIF");
            // The service's own private writer puts the MIF text into the temp file, so the file
            // has the layout its zone lookup reads.
            call("CreateMIF_MID_Files", new object[] { mif, file });
            // Replaces the private MIFMIDFileNames list with a single entry, so GetAssignedZone
            // considers only this zone. The same file is named as both MIF and MID file.
            typeof(AddressVerificationService).GetField("MIFMIDFileNames", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service,
                new ArrayList { new MIFMIDZoneID { MIFFileName = file, MIDFileName = file, DeliveryZoneID = zone, Code = code, PostalCode = "12305" } });
            try
            {
                // Validates the street against postal code 12305 and passes the first matched
                // address to GetAssignedZone.
                Func<string, MatchedAddressZoneAssignment> assign = line1 =>
                    (MatchedAddressZoneAssignment)call("GetAssignedZone", new object[] { Validate(call, line1, "", "", "12305").AddressMatched[0] });

                MatchedAddressZoneAssignment inside = assign("1 River Rd");
                MatchedDeliveryZones matched = Assert.Single(inside.MatchedDeliveryZone);
                // The one matched zone reports the inserted id and the code and postal code given
                // in the list entry.
                Assert.Equal(zone + "|" + code + "|12305", matched.ZoneID + "|" + matched.ZoneCode + "|" + matched.ZonePostalCode);
                Assert.Equal("42.812500", inside.Address.Latitude);

                // 15 Front St validates, and its street comes back upper-cased, but its position
                // lies outside the region, so the zone list is empty rather than null.
                MatchedAddressZoneAssignment outside = assign("15 Front St");
                Assert.Equal("15 FRONT ST", outside.Address.AddressLine1);
                Assert.Empty(outside.MatchedDeliveryZone);
            }
            finally
            {
                // Deletes the temp file. The same path served as both MIF and MID name, so one
                // delete removes it.
                File.Delete(file);
                HttpContext.Current = null;
            }
        }
    }
}
