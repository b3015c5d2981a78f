/*
 * Pushes sales orders from CSV files into a Sage 50 US company through the Peachtree API, one
 * order per file. Main reads the company name and folder from app settings, lists the files named
 * "Exported order-*.csv", opens a session, checks access to the named company and stops with a
 * JSON note if access is not granted. It then loads the customer, employee and inventory lists
 * once and shares them with every file, and loads accounts the first time a file needs them. For
 * each file it builds a header from the first row and one line per row through AddSalesOrderLine,
 * then saves. Successful files end in SuccessfulOrderImports with a Results.txt, and failed ones
 * stay in FailedOrderImports with an Error.txt.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Sage.Peachtree.API.Collections.Generic;
using Sage.Peachtree.API;
using Newtonsoft.Json;
using System.Text.Json;

namespace Sage50USOrders
{
    class Program
    {
        /// <summary>
        /// Runs to completion without arguments, and ends the process through Environment.Exit with
        /// code 0 when there is nothing to do and 1 when the company cannot be opened.
        /// </summary>
        static void Main(string[] args)
        {
            // Passing any argument only prints usage text and exits with code 0, so scheduled runs
            // must pass none.
            if (args.Length > 0)
            {
                Console.WriteLine("This application can push orders into Sage 50 US (the old PeachTree)." +
                                    "  In the config file, The two parameters starting with Sage50 should be populated." +
                                    " The application should be run without parameters. " +
                                    "\nTo Authenticate, the app needs to run once to make a request for authorization. " +
                                    "An authorized user should then log onto Sage 50 to grant permission. " +
                                    "Once permission is granted, order integration can commence.");
                Environment.Exit(0);
            }

            string peachtreeCompany = ConfigurationManager.AppSettings.Get("Sage50USCompanyName");

            Dictionary<string, string> resultInfo;

            //Read files and check that there are files to exit the program
            string ordersFilesFolder = ConfigurationManager.AppSettings.Get("Sage50USOrderFilesFolder");

            // Only files in the top folder whose names match the pattern are taken, so files
            // already moved into the two result subfolders are not picked up again.
            string[] fileList = Directory.GetFiles(ordersFilesFolder, "Exported order-*.csv");
            if (fileList.Length == 0)
            {
                Console.WriteLine("No files found: " + ordersFilesFolder + "\\Exported order-*.csv");
                Environment.Exit(0);
            }

            //Output first file found
            string reference = "";
            if (fileList.Length > 0)
            {
                // The first file's name also names the QueueMessage note written below when the
                // company lookup or access check fails, before any file is processed.
                reference = Path.GetFileName(fileList[0]);
                Console.WriteLine("Order file found: " + reference);
            }
            

            string investigatedFolder = Path.Combine(ordersFilesFolder, "FailedOrderImports");
            string processedFolder = Path.Combine(ordersFilesFolder, "SuccessfulOrderImports");
            // On a first run the two result subfolders may not exist yet.
            Directory.CreateDirectory(investigatedFolder);
            Directory.CreateDirectory(processedFolder);
            // This note sits in FailedOrderImports next to the failed orders, e.g. "Exported
            // order-1.csv.QueueMessage.txt".
            string outputFolderWarning = Path.Combine(investigatedFolder, reference + ".QueueMessage.txt");


            PeachtreeSession peachtreeSession = new PeachtreeSession();
            Company peachtreeCompanyInstance = null;

            string s = "SecretKeyFromSage";
            s = "YOUR_SAGE_APPLICATION_KEY";

            // The session is begun with the key held in s before any company is listed or opened,
            // and End is called before each Exit call below and at the normal end of the run.
            peachtreeSession.Begin(s);

            var peachCompanyList = peachtreeSession.CompanyList();
            // The first listed company is only an initial value, and the Find below replaces it
            // with the one whose name equals the configured name.
            var peachtreeCompanyScope = peachCompanyList[0];
            AuthorizationResult authorizationResult = default(AuthorizationResult);  //Initialization

            // Deserializing a small JSON literal yields a dictionary that already holds the "erp"
            // and "serverTimeStamp" keys, with the timestamp in round-trip "o" form.
            resultInfo = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(
                     "{\"erp\":\"Sage50US\",\"serverTimeStamp\":\"" + DateTime.Now.ToString("o") + "\"}");
            resultInfo.Add("companyName", peachtreeCompany);

            try
            {
                // If the configured name matches no company, Find yields no scope. Any exception
                // from here or from VerifyAccess sends control to the catch, which lists every
                // available company name.
                peachtreeCompanyScope = peachCompanyList.Find(o => o.CompanyName == peachtreeCompany);
                authorizationResult = peachtreeSession.VerifyAccess(peachtreeCompanyScope);

            } catch {
                string msg = "ERROR: Company not found in app.config: " + peachtreeCompany + "\nAvailable companies:\n";
                foreach ( CompanyIdentifier companyID in peachCompanyList)
                {
                    msg += " - " + companyID.CompanyName + "\n";
                }
                Console.Write(msg);
                resultInfo.Add("responseMessage", msg);
                string text = JsonConvert.SerializeObject(resultInfo, Formatting.Indented);
                // The message goes both to the console and, as indented JSON, to the QueueMessage
                // file, so a caller that only sees the folder can still read why the run stopped.
                File.WriteAllText(outputFolderWarning, text);
                Console.WriteLine();
                peachtreeSession.End();
                Environment.Exit(1);
            }

            Console.WriteLine("Trying to connect to company: " + peachtreeCompany);
            // Only an Allow result opens the company. Any other result leads to an access request
            // and an exit.
            if (authorizationResult == AuthorizationResult.Allow)
            {
                
                peachtreeCompanyInstance = peachtreeSession.Open(peachtreeCompanyScope);
                Console.WriteLine("Successfully connected to " + peachtreeCompany);
            }
            else
            {
                // Requesting access here is the first-run step from the usage text, after which a
                // user must grant access inside Sage 50. Until then every run stops at this point
                // with exit code 1.
                authorizationResult = peachtreeSession.RequestAccess(peachtreeCompanyScope);
                string msg = "Connection failed due to : " + authorizationResult.ToString() +
                    "\nRe-open the company in the user interface (ask the client) and allow access to this application when prompted";
                Console.Write(msg);
                resultInfo.Add("responseMessage", msg);
                string text = JsonConvert.SerializeObject(resultInfo, Formatting.Indented);

                File.Delete(outputFolderWarning);
                File.WriteAllText(outputFolderWarning, text);

                Console.WriteLine();
                peachtreeSession.End();
                Environment.Exit(1);
            }

            // Customers, employees and inventory items are loaded once, before the loop, and every
            // file is matched against these same in-memory lists.
            var customers = peachtreeCompanyInstance.Factories.CustomerFactory.List();
            customers.Load();

            var salesRepList = peachtreeCompanyInstance.Factories.EmployeeFactory.List();
            salesRepList.Load();

            var SageInventoryItems = peachtreeCompanyInstance.Factories.InventoryItemFactory.List();
            SageInventoryItems.Load();

            // The account list is created here but not loaded, and accountsLoaded records whether
            // Load has already run.
            var accounts = peachtreeCompanyInstance.Factories.AccountFactory.List();
            bool accountsLoaded = false;


            string customerNumberSAGE = "";
            // Each file is handled inside its own try, so a failure writes that file's Error.txt
            // and the loop goes on to the next file.
            foreach (string file in fileList) {

                // The result dictionary is rebuilt for each file because Dictionary.Add throws on
                // a duplicate key, and keys such as "orderReference" or "responseErrorMessage"
                // from the previous file would collide.
                resultInfo = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(
                     "{\"erp\":\"Sage50US\",\"serverTimeStamp\":\"" + DateTime.Now.ToString("o") + "\"}");
                resultInfo.Add("companyName", peachtreeCompany);

                reference = Path.GetFileName(file);
                string investigatedDest = Path.Combine(investigatedFolder, reference);
                string investigatedDestError = Path.Combine(investigatedFolder, reference + "Error.txt");
                string processedDestResults = Path.Combine(processedFolder, reference + "Results.txt");
                string processedDest = Path.Combine(processedFolder, reference);

                //OutputFile is a datatable that will be built from the csv file.
                DataTable OutputFile = new DataTable();
                Console.WriteLine("Processing " + file);

                //Pre-Clean
                File.Delete(investigatedDest);
                // The file is moved into FailedOrderImports before any parsing, so it stays there
                // on any failure. Only a successful save moves it on to SuccessfulOrderImports.
                // The Delete before it clears a same-named leftover, since File.Move throws when
                // the destination exists.
                File.Move(file, investigatedDest);

                try {
                    using (var reader = new StreamReader(investigatedDest)) {

                        using (var csvReader = new CsvReader(reader, CultureInfo.InvariantCulture, false))
                        {
                            using (var dataReader = new CsvDataReader(csvReader))
                            {
                                // CsvDataReader treats the first CSV record as the header, so
                                // column names such as "Header-CustomerID" come from that row.
                                // Every value is loaded as text and read back with ToString.
                                OutputFile.Load(dataReader);
                            }
                        }
                    }

                    // The account list is loaded at most once per run, and only when a file has
                    // the column that the lines read their accounts from.
                    if (OutputFile.Columns.Contains("Line-AccountReferenceDescription")) {
                        if (!accountsLoaded) {
                            accounts.Load();
                            accountsLoaded = true;
                        }
                    }

                    // An absent customer column fails the file with a clear message. A file with
                    // the column but no data rows throws on Rows[0] instead and is recorded the
                    // same way.
                    if (!OutputFile.Columns.Contains("Header-CustomerID")) {
                        throw new KeyNotFoundException("Required Key not found: Header-CustomerID");
                    }
                    // Header values, the customer included, come only from the first data row, so
                    // values in that column on later rows are ignored.
                    customerNumberSAGE = OutputFile.Rows[0]["Header-CustomerID"].ToString();

                    bool customerFound = false;
                    // Customers are scanned linearly by exact, case-sensitive ID. The break after
                    // saving stops the scan at the first match.
                    foreach (var customerfromsage in customers) {

                        if (customerNumberSAGE == customerfromsage.ID) {
                            customerFound = true;
                            Console.WriteLine("Customer Found: " + customerfromsage.ID);

                            SalesOrder newOrder = peachtreeCompanyInstance.Factories.SalesOrderFactory.Create();
                            newOrder.CustomerReference = customerfromsage.Key;
                            // Each optional header column is copied only when the column exists.
                            // An existing but empty cell still writes an empty string over the
                            // field.
                            if (OutputFile.Columns.Contains("Header-ReferenceNumber")) {
                                newOrder.ReferenceNumber = OutputFile.Rows[0]["Header-ReferenceNumber"].ToString();
                            }

                            if (OutputFile.Columns.Contains("Header-CustomerNote"))
                            {
                                newOrder.CustomerNote = OutputFile.Rows[0]["Header-CustomerNote"].ToString();
                            }

                            if (OutputFile.Columns.Contains("Header-ShipToAddress.Name"))
                            {
                                newOrder.ShipToAddress.Name = OutputFile.Rows[0]["Header-ShipToAddress.Name"].ToString();
                            }
                            if (OutputFile.Columns.Contains("Header-CustomerPurchaseOrderNumber"))
                            {
                                newOrder.CustomerPurchaseOrderNumber = OutputFile.Rows[0]["Header-CustomerPurchaseOrderNumber"].ToString();
                            }
                            if (OutputFile.Columns.Contains("Header-TermsDescription"))
                            {
                                newOrder.TermsDescription = OutputFile.Rows[0]["Header-TermsDescription"].ToString();
                            }


                            if (OutputFile.Columns.Contains("Header-ShipToAddress.Address.Address1"))
                            {
                                newOrder.ShipToAddress.Address.Address1 = OutputFile.Rows[0]["Header-ShipToAddress.Address.Address1"].ToString();
                            }
                            if (OutputFile.Columns.Contains("Header-ShipToAddress.Address.Address2"))
                            {
                                newOrder.ShipToAddress.Address.Address2 = OutputFile.Rows[0]["Header-ShipToAddress.Address.Address2"].ToString();
                            }
                            if (OutputFile.Columns.Contains("Header-ShipToAddress.Address.City"))
                            {
                                newOrder.ShipToAddress.Address.City = OutputFile.Rows[0]["Header-ShipToAddress.Address.City"].ToString();
                            }
                            if (OutputFile.Columns.Contains("Header-ShipToAddress.Address.State"))
                            {
                                newOrder.ShipToAddress.Address.State = OutputFile.Rows[0]["Header-ShipToAddress.Address.State"].ToString();
                            }
                            if (OutputFile.Columns.Contains("Header-ShipToAddress.Address.Zip"))
                            {
                                newOrder.ShipToAddress.Address.Zip = OutputFile.Rows[0]["Header-ShipToAddress.Address.Zip"].ToString();
                            }

                            if (OutputFile.Columns.Contains("Header-SalesRepresentativeReference"))
                            {
                                // An empty rep code leaves the order without a rep. A non-empty
                                // one must equal an employee ID, and the loop does not break, so a
                                // later duplicate ID would win and every ID is collected for the
                                // error text.
                                string salesRepCode = OutputFile.Rows[0]["Header-SalesRepresentativeReference"].ToString();
                                if (salesRepCode != "")
                                {
                                    string codesavailable = "";
                                    bool found = false;
                                    foreach (Employee salesRep in salesRepList)
                                    {
                                        codesavailable = codesavailable + salesRep.ID + "\n";
                                        if (salesRepCode == salesRep.ID)
                                        {
                                            newOrder.SalesRepresentativeReference = salesRep.Key;
                                            found = true;
                                        }
                                    }
                                    if (!found)
                                    {
                                        Console.WriteLine("Rep not found: " + salesRepCode + " \nValidCodes: " + codesavailable);
                                        throw new KeyNotFoundException("Rep code not found: " + salesRepCode);
                                    }
                                }
                            }

                            if (OutputFile.Columns.Contains("Header-Date"))
                            {
                                // DateTime.Parse uses the current culture, so a date such as
                                // "03/04/2024" is read by the machine's regional settings. Unlike
                                // ShipByDate, an empty Header-Date cell makes Parse throw and
                                // fails the file, and only an absent column falls back to the
                                // current time.
                                newOrder.Date = DateTime.Parse(OutputFile.Rows[0]["Header-Date"].ToString());
                            }
                            else
                            {
                                newOrder.Date = DateTime.Now;
                            }
                            if (OutputFile.Columns.Contains("Header-ShipByDate"))
                            {
                                if (OutputFile.Rows[0]["Header-ShipByDate"].ToString() != "")
                                {
                                    newOrder.ShipByDate = DateTime.Parse(OutputFile.Rows[0]["Header-ShipByDate"].ToString());
                                }
                            }

                            if (OutputFile.Columns.Contains("Header-IsClosed"))
                            {
                                // The text is lowercased and tested for any "t". For example
                                // "TRUE" and "t" close the order, while "no", "0" or an empty cell
                                // leave it open.
                                string isClosed = OutputFile.Rows[0]["Header-IsClosed"].ToString().ToLower();
                                if (isClosed.Contains("t"))
                                {
                                    newOrder.IsClosed = true;
                                } else
                                {
                                    newOrder.IsClosed = false;
                                }
                            }

                            if (OutputFile.Columns.Contains("Header-PrintCustomerNoteAfterLineItems"))
                            {
                                // This test is the reverse of IsClosed: any "f" turns the flag
                                // off. So "False" and "f" give false, while "yes" or an empty cell
                                // give true.
                                string printCustomerNote = OutputFile.Rows[0]["Header-PrintCustomerNoteAfterLineItems"].ToString().ToLower();
                                if (printCustomerNote.Contains("f"))
                                {
                                    newOrder.PrintCustomerNoteAfterLineItems = false;
                                }
                                else
                                {
                                    newOrder.PrintCustomerNoteAfterLineItems = true;
                                }
                            }

                            if (OutputFile.Columns.Contains("Header-DiscountAmount")) {
                                // decimal.Parse also follows the current culture, and an empty
                                // cell in this column throws and fails the whole file.
                                newOrder.DiscountAmount = decimal.Parse(OutputFile.Rows[0]["Header-DiscountAmount"].ToString());
                            }

                            if (OutputFile.Columns.Contains("Header-TaxCodeReference")) {
                                string newTaxCode = OutputFile.Rows[0]["Header-TaxCodeReference"].ToString();
                                if (newTaxCode != "") {
                                    // Tax codes are listed and loaded again for each file that has
                                    // a non-empty code, not cached like the other lists. The match
                                    // is exact on ID, and the last match wins because the loop
                                    // does not break.
                                    var taxCodeList = peachtreeCompanyInstance.Factories.SalesTaxCodeFactory.List();
                                    taxCodeList.Load();
                                    string codesavailable = "";
                                    bool found = false;
                                    foreach (SalesTaxCode taxCode in taxCodeList) {
                                        codesavailable = codesavailable + taxCode.ID + "\n";
                                        if (taxCode.ID == newTaxCode) {
                                            newOrder.SalesTaxCodeReference = taxCode.Key;
                                            found = true;
                                        }
                                    }
                                    if (!found)
                                    {
                                        Console.WriteLine("Tax Reference not found: " + newTaxCode + " \nValidCodes: " + codesavailable);
                                        throw new KeyNotFoundException("Tax Reference not not found: " + newTaxCode);
                                    }
                                }
                            }

                            // Every data row, the first one included, becomes one order line, so
                            // row 0 carries both the header values and the first line.
                            foreach (DataRow row in OutputFile.Rows)
                            {
                                string itemQuantity = "";
                                string item_id = "";
                                string accountReference = "";
                                string unitPrice = "";
                                string lineDescription = "";

                                // Absent line columns are passed on as empty strings, and
                                // AddSalesOrderLine treats those as "not given", except for the
                                // quantity, which it must parse.
                                if (OutputFile.Columns.Contains("Line-Quantity"))
                                {
                                    itemQuantity = row["Line-Quantity"].ToString();
                                }

                                if (OutputFile.Columns.Contains("Line-itemID"))
                                {
                                    item_id = row["Line-itemID"].ToString();
                                }

                                if (OutputFile.Columns.Contains("Line-UnitPrice"))
                                {
                                    unitPrice = row["Line-UnitPrice"].ToString();
                                }

                                if (OutputFile.Columns.Contains("Line-Description"))
                                {
                                    lineDescription = row["Line-Description"].ToString();
                                }

                                if (OutputFile.Columns.Contains("Line-AccountReferenceDescription"))
                                {
                                    accountReference = row["Line-AccountReferenceDescription"].ToString();
                                }

                                // AddSalesOrderLine adds the line to this same order and returns
                                // it, so the assignment keeps the same object. A lookup or parse
                                // failure on any row throws before Save, and no order is written
                                // for the file.
                                newOrder = AddSalesOrderLine(newOrder, itemQuantity, item_id, accountReference, unitPrice, lineDescription, peachtreeCompanyInstance, SageInventoryItems, accounts);
                            }

                            // A ValidationException is rethrown as a plain Exception, and a
                            // sibling catch clause does not see it, so it reaches the outer catch
                            // and an Error.txt note is written. Any other save or move failure is
                            // logged below and rethrown to that catch too.
                            try
                            {
                                // Save is the only call that writes the order to Sage. The file
                                // moves and the Results.txt note follow it, so an exception from
                                // Save leaves the CSV in FailedOrderImports.
                                newOrder.Save();
                                Console.WriteLine("Sales order saved: " + newOrder.ReferenceNumber);

                                // Both destination files are cleared first because File.Move
                                // throws on an existing target. The results JSON then records
                                // "orderReference" next to the company name and timestamp.
                                File.Delete(processedDest);
                                File.Delete(processedDestResults);
                                File.Move(investigatedDest, processedDest);

                                resultInfo.Add("orderReference", newOrder.ReferenceNumber);

                                string text = JsonConvert.SerializeObject(resultInfo, Formatting.Indented);
                                File.WriteAllText(processedDestResults, text);
                            } catch (Sage.Peachtree.API.Exceptions.ValidationException iex)
                            {
                                string message = iex.ToString();
                                // A duplicate reference is recognised only by this text in the
                                // exception message, and the reference number is appended so the
                                // Error.txt names the clashing order.
                                if (message.Contains("This transaction has a duplicate reference number"))
                                {
                                    throw new Exception(message + "\nDuplicate Reference: " + newOrder.ReferenceNumber);
                                }
                                else
                                {
                                    throw new Exception("Exception unknown: " + message);
                                }
                            }
                            catch (Exception innerException)
                            {
                                
                                Console.WriteLine("Something went wrong: " + innerException.ToString());
                                Console.WriteLine("Reference:" + newOrder.ReferenceNumber);
                                throw;
                            }

                            // Only one order is built per file, for the first matching customer.
                            break;
                        }
                    }
                    // Reached only when no customer ID matched, since each path through a match
                    // either breaks or throws.
                    if (!customerFound)
                    {
                        throw new KeyNotFoundException("Customer not found. Customer code: " + customerNumberSAGE);
                    }
                } catch(Exception ex) {
                    
                    // The full exception text, stack trace included, is stored under
                    // "responseErrorMessage" and written as indented JSON to Error.txt beside the
                    // CSV left in FailedOrderImports.
                    resultInfo.Add("responseErrorMessage", ex.ToString());
                    string text = JsonConvert.SerializeObject(resultInfo, Formatting.Indented);
                    File.Delete(investigatedDestError);
                    File.WriteAllText(investigatedDestError, text);

                    Console.WriteLine("Order failed: " + text);
                }
                
            }
            // The company is closed and the session ended once, after all files, because the same
            // open company served every order.
            peachtreeCompanyInstance.Close();
            peachtreeSession.End();
            Console.WriteLine("Completed at " + DateTime.Now.ToString("o"));

            return;
        }

        /// <summary>
        /// Appends one line to salesOrder and fills it from the row's text values, matching the
        /// item by ID in items and the account by description in accounts. It returns the same
        /// order object. An empty string in item_id, accountReferenceDescription or unitPrice means
        /// "not given", and any failed lookup throws KeyNotFoundException.
        /// </summary>
        public static SalesOrder AddSalesOrderLine(SalesOrder salesOrder, string quantity, string item_id
                                                    , string accountReferenceDescription, string unitPrice, string lineDescription
                                                    , Company company, InventoryItemList items, AccountList accounts){
            // The line is added before any checks, so a throw below leaves a partly filled line on
            // an order that the caller then never saves.
            var line = salesOrder.AddLine();

            // Quantity is required: an empty or non-numeric value makes decimal.Parse throw a
            // FormatException, and the current culture decides the decimal separator.
            line.Quantity = decimal.Parse(quantity);
            // When a column is absent, callers pass an empty string, never null, so a line with
            // no item skips the lookup, as the account and price checks below do.
            if (item_id != "")
            {
                bool productfound = false;
                // Items are matched by exact ID, and the loop stops at the first match.
                for (int i = 0; i < items.Count; i++)
                {
                    var checkItem = items[i];
                    if (checkItem.ID == item_id)
                    {
                        line.InventoryItemReference = checkItem.Key;
                        // An empty description in the file falls back to the inventory item's own
                        // description. A non-empty one overrides it.
                        if (lineDescription == "")
                        {
                            line.Description = checkItem.Description;
                        }
                        else
                        {
                            line.Description = lineDescription;
                        }
                        productfound = true;
                        break;
                    }
                }
                if (!productfound)
                {
                    throw new KeyNotFoundException("Product not found: " + item_id);
                }
            }
            else
            {
                // Without an item the line keeps the file's description as given, which may be
                // empty, so description-only lines are possible.
                line.Description = lineDescription;
            }

            if (accountReferenceDescription != "")
            {
                bool found = false;
                string acctsAvail = "";
                // Accounts are matched by description, not by ID. The loop has no break, so when
                // two accounts share a description the last one wins. The names in acctsAvail are
                // joined with no separator.
                foreach (Account acct in accounts)
                {
                    acctsAvail += acct.Description;
                    if (acct.Description == accountReferenceDescription)
                    {
                        line.AccountReference = acct.Key;
                        found = true;
                    }
                }
                if (found == false)
                {
                    throw new KeyNotFoundException("Account code not found: " + accountReferenceDescription + "Available accounts " + acctsAvail);
                }
            }

            if (unitPrice != "")
            {
                // Price and amount are set only when a price is given. For example quantity "2"
                // and price "3.50" pass 2 and 3.50 to CalculateAmount, and the result becomes the
                // line amount. With no price the line keeps whatever the API assigns.
                line.UnitPrice = decimal.Parse(unitPrice);
                line.Amount = line.CalculateAmount(decimal.Parse(quantity), decimal.Parse(unitPrice));
            }

            // The caller assigns the returned order back to its own variable, and since it is the
            // same instance it carries every line added so far.
            return salesOrder;
        }
    }
}
