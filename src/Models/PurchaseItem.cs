/*
 * Describes a purchasable product: name, description, ProductId, a list of item strings, price and
 * currency kept as strings, a new flag and a priority.
 */
using System.Collections.Generic;

namespace FollowerMonitor.Models
{
    public class PurchaseItem
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProductId { get; set; }
        public List<string> Items { get; set; }
        public string Price { get; set; }
        public string CurrencyCode { get; set; }
        public bool NewFlag { get; set; }
        public int Priority { get; set; }
    }
}
