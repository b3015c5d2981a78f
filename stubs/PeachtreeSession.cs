// Stand-in for the accounting SDK: a session over companies kept as JSON files, one per company.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Sage.Peachtree.API
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AuthorizationResult
    {
        NotRequested,
        Pending,
        Allow
    }

    public class PeachtreeSession
    {
        private string applicationKey;

        public void Begin(string applicationKey)
        {
            this.applicationKey = applicationKey;
        }

        // After this, the key no longer reaches any company.
        public void End()
        {
            applicationKey = null;
        }

        // The companies are the *.json files in the folder that STUB_COMPANIES_FOLDER names.
        public List<CompanyIdentifier> CompanyList()
        {
            string folder = Environment.GetEnvironmentVariable("STUB_COMPANIES_FOLDER") ?? "Companies";
            return Directory.GetFiles(folder, "*.json").OrderBy(path => path)
                .Select(path => new CompanyIdentifier(path)).ToList();
        }

        public AuthorizationResult VerifyAccess(CompanyIdentifier company)
        {
            if (company == null)
            {
                throw new ArgumentNullException(nameof(company));
            }
            AuthorizationResult result;
            return company.Read().Access.TryGetValue(applicationKey, out result) ? result : AuthorizationResult.NotRequested;
        }

        // Records a pending request. Only a person editing the company file grants access.
        public AuthorizationResult RequestAccess(CompanyIdentifier company)
        {
            AuthorizationResult result = VerifyAccess(company);
            if (result != AuthorizationResult.Allow)
            {
                CompanyData data = company.Read();
                data.Access[applicationKey] = result = AuthorizationResult.Pending;
                company.Write(data);
            }
            return result;
        }

        public Company Open(CompanyIdentifier company)
        {
            if (VerifyAccess(company) != AuthorizationResult.Allow)
            {
                throw new UnauthorizedAccessException("Access to " + company.CompanyName + " is not granted.");
            }
            return new Company(company);
        }
    }

    public class CompanyIdentifier
    {
        private readonly string path;

        internal CompanyIdentifier(string path)
        {
            this.path = path;
            CompanyName = Read().CompanyName;
        }

        public string CompanyName { get; }

        internal CompanyData Read()
        {
            return JsonConvert.DeserializeObject<CompanyData>(File.ReadAllText(path));
        }

        internal void Write(CompanyData data)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
        }
    }

    // The contents of one company file.
    internal class CompanyData
    {
        public string CompanyName { get; set; }
        public Dictionary<string, AuthorizationResult> Access { get; set; } = new Dictionary<string, AuthorizationResult>();
        public List<Customer> Customers { get; set; } = new List<Customer>();
        public List<Employee> Employees { get; set; } = new List<Employee>();
        public List<InventoryItem> InventoryItems { get; set; } = new List<InventoryItem>();
        public List<Account> Accounts { get; set; } = new List<Account>();
        public List<SalesTaxCode> SalesTaxCodes { get; set; } = new List<SalesTaxCode>();
        public List<SalesOrder> SalesOrders { get; set; } = new List<SalesOrder>();
    }

    public class Company
    {
        internal readonly CompanyIdentifier Identifier;
        internal readonly CompanyData Data;

        internal Company(CompanyIdentifier identifier)
        {
            Identifier = identifier;
            Data = identifier.Read();
            Factories = new CompanyFactories(this);
        }

        public CompanyFactories Factories { get; }

        // The stand-in holds no lock on the company file, so there is nothing to release.
        public void Close()
        {
        }
    }
}
