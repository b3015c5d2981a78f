/*
 * Runs the built order importer as a child mono process against a throwaway working directory,
 * then checks its exit code, console output and the files it leaves behind. The constructor
 * creates that directory with its Orders folder and a copy of the sample company JSON, and Dispose
 * deletes the whole tree. Because xUnit builds a new instance for each test, every test starts
 * clean. Order() builds CSV text that WriteOrder drops into Orders, and Run starts the program
 * with STUB_COMPANIES_FOLDER pointing at the copied company. Company() and Note() parse the JSON
 * the program wrote back. Tests that need an import call Grant first, because the first run only
 * records a pending access request.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Sage50USOrders.Tests
{
    // Each test starts the built program under mono, as a user does, in a fresh working directory
    // that holds the order folder named in App.config and a copy of the sample company.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The sample company's name; the unknown-company test expects the failure note to still
        /// carry this name after the file itself is renamed.
        /// </summary>
        const string CompanyName = "Example Hardware Co";
        /// <summary>
        /// Header row of every order CSV, 23 columns with no trailing comma; the nocustomer case
        /// removes Header-CustomerID by renaming it in this text.
        /// </summary>
        const string Columns = "Header-CustomerID,Header-ReferenceNumber,Header-CustomerNote,Header-ShipToAddress.Name," +
            "Header-ShipToAddress.Address.Address1,Header-ShipToAddress.Address.Address2,Header-ShipToAddress.Address.City," +
            "Header-ShipToAddress.Address.State,Header-ShipToAddress.Address.Zip,Header-CustomerPurchaseOrderNumber," +
            "Header-TermsDescription,Header-SalesRepresentativeReference,Header-Date,Header-ShipByDate,Header-IsClosed," +
            "Header-PrintCustomerNoteAfterLineItems,Header-DiscountAmount,Header-TaxCodeReference," +
            "Line-Quantity,Line-itemID,Line-Description,Line-UnitPrice,Line-AccountReferenceDescription\n";

        /// <summary>
        /// A random name under the temp folder, so each test instance gets its own directory even
        /// when tests run in parallel.
        /// </summary>
        readonly string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string Orders => Path.Combine(work, "Orders");
        string Failed => Path.Combine(Orders, "FailedOrderImports");
        string Succeeded => Path.Combine(Orders, "SuccessfulOrderImports");
        /// <summary>
        /// The only *.json in this Companies folder, so the stub's CompanyList offers this one
        /// company.
        /// </summary>
        string CompanyFile => Path.Combine(work, "Companies", "company.json");

        public ProgramTests()
        {
            Directory.CreateDirectory(Orders);
            Directory.CreateDirectory(Path.GetDirectoryName(CompanyFile));
            // The sample path comes from assembly metadata; File.Copy would throw on an existing
            // target, but the directory is new.
            File.Copy(Metadata("SampleCompany"), CompanyFile);
        }

        public void Dispose()
        {
            // Recursive delete removes order files, notes and the company copy together.
            Directory.Delete(work, true);
        }

        static string Metadata(string key)
        {
            // Single throws when the metadata key is absent or repeated, so a missing build
            // setting fails the test at once.
            return typeof(ProgramTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;
        }

        (int, string) Run(params string[] args)
        {
            // Only the exe path is quoted; args are joined with plain spaces. UseShellExecute must
            // be false for the output redirect and the environment variable to apply.
            var start = new ProcessStartInfo("mono", "\"" + Metadata("ProgramExe") + "\" " + string.Join(" ", args))
            {
                WorkingDirectory = work,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Points the stub's company lookup at this test's copy.
            start.EnvironmentVariables["STUB_COMPANIES_FOLDER"] = Path.GetDirectoryName(CompanyFile);
            using (var process = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps a full pipe buffer from blocking the
                // child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        // Header values sit on the first row; the rows cover a priced item, an item with no
        // description, an item with no price and an account line with no item.
        static string Order(string customer, string reference, string rep = "REP1", string tax = "STATE",
                            string item = "HAM-01", string account = "Freight income")
        {
            // Each row after the first leaves all 18 header fields empty. With the defaults, the
            // tests expect 3 × 2.50 = 7.5, then "Box of nails" for the undescribed NAIL-02 line at
            // 2 × 1.10 = 2.2, then 7.99 for the unpriced SAW-03 line at 4 × 7.99 = 31.96, then 1 ×
            // 15.00 on the account named by description.
            return Columns +
                customer + "," + reference + ",Leave at door,Jo Smith,1 Main St,Unit 2,Springfield,IL,62701,PO-7,Net 30," +
                rep + ",2026-03-04,2026-03-10,TRUE,false,5.25," + tax + ",3," + item + ",Hammers,2.50,\n" +
                ",,,,,,,,,,,,,,,,,,2,NAIL-02,,1.10,\n" +
                ",,,,,,,,,,,,,,,,,,4,SAW-03,Saws,,\n" +
                ",,,,,,,,,,,,,,,,,,1,,Delivery,15.00," + account + "\n";
        }

        void WriteOrder(string name, string csv)
        {
            // Success and failure notes are named after this file name.
            File.WriteAllText(Path.Combine(Orders, "Exported order-" + name + ".csv"), csv);
        }

        JObject Company()
        {
            return JObject.Parse(File.ReadAllText(CompanyFile));
        }

        void EditCompany(string from, string to)
        {
            // Plain text replacement over the raw JSON changes every occurrence of the string, not
            // one field.
            File.WriteAllText(CompanyFile, File.ReadAllText(CompanyFile).Replace(from, to));
        }

        static JObject Note(string path)
        {
            return JObject.Parse(File.ReadAllText(path));
        }

        // The first run records the access request; the grant is then set in the company file.
        void Grant()
        {
            // Expects exit code 1 from the pending run. Order files written beforehand must still
            // be in Orders afterwards, because the caller's next Run imports them.
            Assert.Equal(1, Run().Item1);
            EditCompany("\"Pending\"", "\"Allow\"");
        }

        [Fact]
        public void AnyArgumentPrintsHelpAndTouchesNoFile()
        {
            WriteOrder("1", Order("C100", "SO-1"));
            string company = File.ReadAllText(CompanyFile);
            var (code, output) = Run("--help");
            Assert.Equal(0, code);
            Assert.Contains("To Authenticate", output);
            Assert.True(File.Exists(Path.Combine(Orders, "Exported order-1.csv")));
            Assert.Equal(company, File.ReadAllText(CompanyFile));
        }

        [Fact]
        public void NoOrderFilesExitsWithZero()
        {
            var (code, output) = Run();
            Assert.Equal(0, code);
            Assert.Contains("No files found", output);
        }

        [Fact]
        public void UnknownCompanyIsReportedWithTheAvailableOnes()
        {
            // With no company under the expected name, the run exits 1. Its note lists the names
            // that were found, each prefixed with " - ".
            EditCompany(CompanyName, "Other Co");
            WriteOrder("1", Order("C100", "SO-1"));
            Assert.Equal(1, Run().Item1);
            JObject note = Note(Path.Combine(Failed, "Exported order-1.csv.QueueMessage.txt"));
            Assert.Equal("Sage50US", (string)note["erp"]);
            Assert.Equal(CompanyName, (string)note["companyName"]);
            Assert.Contains(" - Other Co", (string)note["responseMessage"]);
        }

        [Fact]
        public void AccessIsRequestedThenImportsOnceGranted()
        {
            WriteOrder("1", Order("C100", "SO-1"));
            Assert.Equal(1, Run().Item1);
            // The stub stores the request under the application key the program passed to Begin.
            Assert.Equal("Pending", (string)Company()["Access"]["YOUR_SAGE_APPLICATION_KEY"]);
            Assert.Contains("Pending", (string)Note(Path.Combine(Failed, "Exported order-1.csv.QueueMessage.txt"))["responseMessage"]);
            // A pending run must save no order.
            Assert.Empty(Company()["SalesOrders"]);

            EditCompany("\"Pending\"", "\"Allow\"");
            Assert.Equal(0, Run().Item1);
            Assert.True(File.Exists(Path.Combine(Succeeded, "Exported order-1.csv")));
        }

        [Fact]
        public void OrdersAreSavedWithTheirHeaderAndLines()
        {
            WriteOrder("1", Order("C100", "SO-1"));
            WriteOrder("2", Order("C200", "SO-2", rep: "REP2", tax: "EXEMPT"));
            Grant();
            Assert.Equal(0, Run().Item1);

            var orders = Company()["SalesOrders"];
            // Sorted before comparing, so the order in which files are processed does not matter.
            Assert.Equal(new[] { "SO-1", "SO-2" }, orders.Select(o => (string)o["ReferenceNumber"]).OrderBy(r => r));
            var order = orders.Single(o => (string)o["ReferenceNumber"] == "SO-2");
            Assert.Equal("C200", (string)order["CustomerReference"]["ID"]);
            Assert.Equal("Leave at door", (string)order["CustomerNote"]);
            Assert.Equal("Jo Smith", (string)order["ShipToAddress"]["Name"]);
            Assert.Equal("1 Main St|Unit 2|Springfield|IL|62701", string.Join("|",
                new[] { "Address1", "Address2", "City", "State", "Zip" }.Select(f => (string)order["ShipToAddress"]["Address"][f])));
            Assert.Equal("PO-7", (string)order["CustomerPurchaseOrderNumber"]);
            Assert.Equal("Net 30", (string)order["TermsDescription"]);
            Assert.Equal("REP2", (string)order["SalesRepresentativeReference"]["ID"]);
            Assert.Equal(new DateTime(2026, 3, 4), (DateTime)order["Date"]);
            Assert.Equal(new DateTime(2026, 3, 10), (DateTime)order["ShipByDate"]);
            Assert.True((bool)order["IsClosed"]);
            Assert.False((bool)order["PrintCustomerNoteAfterLineItems"]);
            Assert.Equal(5.25m, (decimal)order["DiscountAmount"]);
            Assert.Equal("EXEMPT", (string)order["SalesTaxCodeReference"]["ID"]);

            // Builds one pipe-joined string per line. JObject.Parse reads numbers as doubles by
            // default, so 2.50 comes back as 2.5 and 15.00 as 15. Missing references give empty
            // fields.
            var lines = order["Lines"].Select(l => string.Join("|", (decimal)l["Quantity"], (string)l.SelectToken("InventoryItemReference.ID"),
                (string)l["Description"], (string)l.SelectToken("AccountReference.ID"), (decimal)l["UnitPrice"], (decimal)l["Amount"]));
            Assert.Equal(new[]
            {
                "3|HAM-01|Hammers||2.5|7.5",
                "2|NAIL-02|Box of nails||1.1|2.2",
                "4|SAW-03|Saws||7.99|31.96",
                "1||Delivery|40500|15|15"
            }, lines);

            // Each success leaves the moved CSV and a Results note whose orderReference names the
            // saved order.
            foreach (var (file, reference) in new[] { ("1", "SO-1"), ("2", "SO-2") })
            {
                Assert.True(File.Exists(Path.Combine(Succeeded, "Exported order-" + file + ".csv")));
                JObject results = Note(Path.Combine(Succeeded, "Exported order-" + file + ".csvResults.txt"));
                Assert.Equal(reference, (string)results["orderReference"]);
            }
        }

        [Fact]
        public void FailedOrdersStayWithTheirCauseAndTheRestImport()
        {
            JObject company = Company();
            // Seeds an existing order so the duplicate case meets the reference check in
            // SalesOrder.Save.
            company["SalesOrders"] = new JArray(new JObject { ["ReferenceNumber"] = "SO-OLD" });
            File.WriteAllText(CompanyFile, company.ToString());
            // Each entry is a file name, its CSV and a fragment matched with Contains against the
            // error note. Every case breaks one field of an otherwise good order.
            var failures = new[]
            {
                ("customer", Order("NOPE", "SO-1"), "Customer not found. Customer code: NOPE"),
                ("item", Order("C100", "SO-2", item: "NOPE"), "Product not found: NOPE"),
                ("rep", Order("C100", "SO-3", rep: "NOPE"), "Rep code not found: NOPE"),
                ("tax", Order("C100", "SO-4", tax: "NOPE"), "Tax Reference not not found: NOPE"),
                ("account", Order("C100", "SO-5", account: "NOPE"), "Account code not found: NOPE"),
                ("duplicate", Order("C100", "SO-OLD"), "This transaction has a duplicate reference number"),
                ("nocustomer", Order("C100", "SO-6").Replace("Header-CustomerID", "Header-Other"), "Required Key not found: Header-CustomerID")
            };
            foreach (var (name, csv, _) in failures)
            {
                WriteOrder(name, csv);
            }
            WriteOrder("good", Order("C300", "SO-7"));
            Grant();
            // Seven failing files still give exit code 0, unlike the pending-access run in Grant.
            Assert.Equal(0, Run().Item1);

            foreach (var (name, _, cause) in failures)
            {
                string file = Path.Combine(Failed, "Exported order-" + name + ".csv");
                Assert.True(File.Exists(file), name);
                // The error note's name is the failed CSV path with "Error.txt" appended.
                Assert.Contains(cause, (string)Note(file + "Error.txt")["responseErrorMessage"]);
            }
            // Checked in stored order: Save appends, so the seeded order comes first and only the
            // good file adds one.
            Assert.Equal(new[] { "SO-OLD", "SO-7" }, Company()["SalesOrders"].Select(o => (string)o["ReferenceNumber"]));
            Assert.True(File.Exists(Path.Combine(Succeeded, "Exported order-good.csv")));
        }
    }
}
