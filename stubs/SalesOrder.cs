// Stand-in for the accounting SDK: sales orders, their lines, and the error that Save() raises.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.Peachtree.API
{
    public class SalesOrder
    {
        internal Company Company;

        public EntityReference CustomerReference { get; set; }
        public string ReferenceNumber { get; set; }
        public string CustomerNote { get; set; }
        public ShipToAddress ShipToAddress { get; set; } = new ShipToAddress();
        public string CustomerPurchaseOrderNumber { get; set; }
        public string TermsDescription { get; set; }
        public EntityReference SalesRepresentativeReference { get; set; }
        public DateTime Date { get; set; }
        public DateTime? ShipByDate { get; set; }
        public bool IsClosed { get; set; }
        public bool PrintCustomerNoteAfterLineItems { get; set; }
        public decimal DiscountAmount { get; set; }
        public EntityReference SalesTaxCodeReference { get; set; }
        public List<SalesOrderLine> Lines { get; set; } = new List<SalesOrderLine>();

        public SalesOrderLine AddLine()
        {
            var line = new SalesOrderLine();
            Lines.Add(line);
            return line;
        }

        // Stores the order in the company file.
        public void Save()
        {
            if (Company.Data.SalesOrders.Any(order => order.ReferenceNumber == ReferenceNumber))
            {
                throw new Exceptions.ValidationException("This transaction has a duplicate reference number: " + ReferenceNumber);
            }
            Company.Data.SalesOrders.Add(this);
            Company.Identifier.Write(Company.Data);
        }
    }

    public class ShipToAddress
    {
        public string Name { get; set; }
        public Address Address { get; set; } = new Address();
    }

    public class Address
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
    }

    public class SalesOrderLine
    {
        private EntityReference inventoryItemReference;

        public decimal Quantity { get; set; }

        // An item brings its price, and the amount for the line's quantity.
        public EntityReference InventoryItemReference
        {
            get { return inventoryItemReference; }
            set
            {
                inventoryItemReference = value;
                var item = value?.Record as InventoryItem;
                if (item != null)
                {
                    UnitPrice = item.Price;
                    Amount = CalculateAmount(Quantity, UnitPrice);
                }
            }
        }

        public string Description { get; set; }
        public EntityReference AccountReference { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Amount { get; set; }

        public decimal CalculateAmount(decimal quantity, decimal unitPrice)
        {
            return Math.Round(quantity * unitPrice, 2, MidpointRounding.AwayFromZero);
        }
    }
}

namespace Sage.Peachtree.API.Exceptions
{
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}
