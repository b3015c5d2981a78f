// Stand-in for the accounting SDK: the company's records, their lists and the factories that hand them out.
using System.Collections.Generic;
using Newtonsoft.Json;
using Sage.Peachtree.API.Collections.Generic;

namespace Sage.Peachtree.API.Collections.Generic
{
    // A list stays empty until Load() reads the company's records into it.
    public class EntityList<T> : List<T>
    {
        internal IEnumerable<T> Source;

        public void Load()
        {
            Clear();
            AddRange(Source);
        }
    }
}

namespace Sage.Peachtree.API
{
    // Points at a record. It is saved as the record's ID.
    public class EntityReference
    {
        public string ID { get; set; }
        internal Record Record;
    }

    public class Record
    {
        public string ID { get; set; }

        [JsonIgnore]
        public EntityReference Key => new EntityReference { ID = ID, Record = this };
    }

    public class Customer : Record { }

    public class Employee : Record { }

    public class SalesTaxCode : Record { }

    public class Account : Record
    {
        public string Description { get; set; }
    }

    public class InventoryItem : Record
    {
        public string Description { get; set; }
        public decimal Price { get; set; }
    }

    public class InventoryItemList : EntityList<InventoryItem> { }

    public class AccountList : EntityList<Account> { }

    public class RecordFactory<TList, T> where TList : EntityList<T>, new()
    {
        private readonly IEnumerable<T> records;

        internal RecordFactory(IEnumerable<T> records)
        {
            this.records = records;
        }

        public TList List()
        {
            return new TList { Source = records };
        }
    }

    public class SalesOrderFactory
    {
        private readonly Company company;

        internal SalesOrderFactory(Company company)
        {
            this.company = company;
        }

        public SalesOrder Create()
        {
            return new SalesOrder { Company = company };
        }
    }

    public class CompanyFactories
    {
        internal CompanyFactories(Company company)
        {
            CompanyData data = company.Data;
            CustomerFactory = new RecordFactory<EntityList<Customer>, Customer>(data.Customers);
            EmployeeFactory = new RecordFactory<EntityList<Employee>, Employee>(data.Employees);
            InventoryItemFactory = new RecordFactory<InventoryItemList, InventoryItem>(data.InventoryItems);
            AccountFactory = new RecordFactory<AccountList, Account>(data.Accounts);
            SalesTaxCodeFactory = new RecordFactory<EntityList<SalesTaxCode>, SalesTaxCode>(data.SalesTaxCodes);
            SalesOrderFactory = new SalesOrderFactory(company);
        }

        public RecordFactory<EntityList<Customer>, Customer> CustomerFactory { get; }
        public RecordFactory<EntityList<Employee>, Employee> EmployeeFactory { get; }
        public RecordFactory<InventoryItemList, InventoryItem> InventoryItemFactory { get; }
        public RecordFactory<AccountList, Account> AccountFactory { get; }
        public RecordFactory<EntityList<SalesTaxCode>, SalesTaxCode> SalesTaxCodeFactory { get; }
        public SalesOrderFactory SalesOrderFactory { get; }
    }
}
