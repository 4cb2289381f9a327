/*
 * Groups a statement's charges under the name of the point of sale where they were made.
 */
using System.Collections.Generic;

namespace RaldeNo.Services.Core.Entities
{
    public class AccountStatementPointOfSale
    {
        public string Name { get; set; }
        public List<AccountStatementItem> Items { get; set; }

        public AccountStatementPointOfSale()
        {
            // Starts empty so items can be added right away.
            Items = new List<AccountStatementItem>();
        }
    }
}
