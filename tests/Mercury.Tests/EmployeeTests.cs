/*
 * Runs the Employee SOAP service end to end: it checks that the WSDL names EmployeeSearch, then
 * seeds employees through Db and searches with the first seeded login as the authentication
 * header. Unique surnames keep each search limited to the rows the test created.
 */
using System;
using System.Net;
using System.Xml;
using Xunit;

namespace CALBETEC.Mercury.Tests
{
    public class EmployeeTests
    {
        [Fact]
        public void ServiceAnswersWithItsWsdl()
        {
            string wsdl = new WebClient().DownloadString(Soap.BaseUrl + "Employee.asmx?WSDL");
            Assert.Contains("EmployeeSearch", wsdl);
        }

        [Fact]
        public void SearchReturnsMatchingEmployeesUpToTopN()
        {
            string surname = Db.Unique("Sur");
            string login = Db.Unique("emp");
            Db.CreateEmployee(login, "secret1", "Ann", surname);
            Db.CreateEmployee(Db.Unique("emp"), "secret2", "Bob", surname);
            // The employee without a first name still matches on surname and is counted below.
            Db.CreateEmployee(Db.Unique("emp"), "secret3", null, surname);
            // A different unique surname keeps this employee out of every search result.
            Db.CreateEmployee(Db.Unique("emp"), "secret4", "Dee", Db.Unique("Other"));

            XmlElement all = Soap.Call("Employee", Soap.Namespace, "EmployeeSearch", login, "secret1", "EmployeeSearchString", surname, "TopN", 10);
            Assert.Equal(3, all.GetElementsByTagName("EMPLOYEE").Count);

            XmlElement two = Soap.Call("Employee", Soap.Namespace, "EmployeeSearch", login, "secret1", "EmployeeSearchString", surname, "TopN", 2);
            XmlNodeList rows = two.GetElementsByTagName("EMPLOYEE");
            Assert.Equal(2, rows.Count);
            // TopN caps how many rows come back, and the assertion fixes Ann as the first of the
            // two.
            Assert.Equal("Ann", ((XmlElement)rows[0]).GetElementsByTagName("FIRST_NAME")[0].InnerText);
        }

        [Fact]
        public void WrongPasswordIsRefusedAndSearchReturnsNull()
        {
            string login = Db.Unique("emp");
            string surname = Db.Unique("Sur");
            Db.CreateEmployee(login, "right", "Eve", surname);

            XmlElement result = Soap.Call("Employee", Soap.Namespace, "EmployeeSearch", login, "wrong", "EmployeeSearchString", surname, "TopN", 5);
            // A wrong password yields no result element rather than a SOAP fault.
            Assert.Null(result);
        }
    }
}
