/*
 * One apartment's guest statement, with the guest's charges grouped by point of sale.
 */
using System.Collections.Generic;

namespace RaldeNo.Services.Core.Entities
{
    public class AccountStatement
    {
        public int Apartment { get; set; }
        public string GuestName { get; set; }
        public List<AccountStatementPointOfSale> PointsOfSale { get; set; }

        public AccountStatement()
        {
            // Starts empty so callers can add points of sale without a null check.
            PointsOfSale = new List<AccountStatementPointOfSale>();
        }
    }
}
