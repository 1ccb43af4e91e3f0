/*
 * Holds one row of a loan payment schedule; the ending balance is not stored but computed as the
 * beginning balance minus that payment's principal.
 */
using System;
using Microsoft.Phone.Controls;

namespace FinanceHelper
{
    public class AmortizationSchedule
    {
        public int PaymentNumber { get; set; }
        public DateTime PaymentDate { get; set; }
        public decimal BeginningBalance { get; set; } 
        public decimal EndingBalance { get { return BeginningBalance - Principal; } }
        public decimal Principal { get; set; }
        public decimal Interest { get; set; }
        public decimal CumulativeInterest { get; set; }
    }
}
