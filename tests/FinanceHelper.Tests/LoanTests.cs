/*
 * Drives the loan pages the way a user would, through the PhoneTest helpers, and checks the
 * results on the pages and in the database: the validation messages, the computed payment, the
 * amortization schedule, the e-mailed details, and editing and deleting a loan. AddCarLoan builds
 * the shared case, a loan of 10000 at 12% over 1 year with its first payment on 15 January 2026.
 * It saves the loan from the add page and returns the list page that the app goes back to.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FinanceHelper.DataModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using PhoneStandIn;
using Xunit;

namespace FinanceHelper.Tests
{
    public class LoanTests : PhoneTest
    {
        private LoanList AddCarLoan()
        {
            Click(Start(), "BtnLoans");
            var list = (LoanList)Current;
            Tap(list, "new");
            var add = Current;
            Type(add, "loanDescTextBox", "Car");
            Type(add, "loanAmountTextBox", "10000");
            Type(add, "interestRateTextBox", "12");
            Type(add, "loanPeriodTextBox", "1");
            // The date picker is set directly rather than typed. The schedule below counts its
            // months from this date.
            Find<DatePicker>(add, "firstPaymentDatePicker").Value = new DateTime(2026, 1, 15);
            Tap(add, "save");
            return list;
        }

        [Fact]
        public void AddingALoanValidatesEachFieldAndComputesThePayment()
        {
            Click(Start(), "BtnLoans");
            Tap(Current, "new");
            var add = Current;
            // Each save below fixes one field at a time, so the messages show the order of the
            // checks: blank fields, a description over 11 characters, a non-numeric amount, a
            // period that is not whole, then a rate of 0.
            Tap(add, "save");
            Assert.Equal("All fields must be filled in.", LastMessage);
            Type(add, "loanDescTextBox", "A long car loan");
            Type(add, "loanAmountTextBox", "ten");
            Type(add, "interestRateTextBox", "0");
            Type(add, "loanPeriodTextBox", "1.5");
            Tap(add, "save");
            Assert.Equal("Loan Description must be 11 characters or less.", LastMessage);
            Type(add, "loanDescTextBox", "Car");
            Tap(add, "save");
            Assert.Equal("Loan Amount must be a number.\n(Do not include currency symbols.)", LastMessage);
            Type(add, "loanAmountTextBox", "10000");
            Tap(add, "save");
            Assert.Equal("Loan Period must be a whole number.", LastMessage);
            Type(add, "loanPeriodTextBox", "1");
            Tap(add, "save");
            Assert.StartsWith("The values you have entered are not valid.", LastMessage);
            Type(add, "interestRateTextBox", "12");
            Tap(add, "save");

            var loan = Find<ListBox>(Current, "loanListBox").Items.Cast<Loan>().Single();
            // No date was picked in this case, so the expected first payment date is today. 888.49
            // is the payment on 10000 at 1% a month over 12 months.
            Assert.Equal(("Car", 888.49m, DateTime.Today), (loan.LoanDesc, Math.Round(loan.PaymentAmount, 2), loan.FirstPaymentDate));
            // The stored row must hold the same unrounded payment that the list shows.
            using (var db = new BudgetDataContext(Connection))
                Assert.Equal(loan.PaymentAmount, db.Loans.Single().PaymentAmount);
        }

        [Fact]
        public void DetailsShowTheScheduleAndEmailItWithOrWithoutTheCsv()
        {
            var list = AddCarLoan();
            Find<ListBox>(list, "loanListBox").SelectedIndex = 0;
            var details = (LoanDetails)Current;

            var schedule = Find<ListBox>(details, "amortizationScheduleListBox").Items.Cast<AmortizationSchedule>().ToList();
            // Twelve monthly payments starting on 15 January end on 15 December.
            Assert.Equal(12, schedule.Count);
            Assert.Equal(new DateTime(2026, 12, 15), schedule[11].PaymentDate);
            // First row: 1% of 10000 is 100.00 interest, which leaves 888.49 − 100.00 = 788.49 of
            // principal and a balance of 9211.51, as in the CSV row below.
            Assert.Equal(100.00m, schedule[0].Interest);
            Assert.Equal(0m, Math.Round(schedule[11].EndingBalance, 2));
            Assert.Equal(schedule.Sum(s => s.Interest), schedule[11].CumulativeInterest);
            Assert.Equal("$661.86", Find<TextBlock>(details, "cumulativeInterestTextBlock").Text);
            Assert.Equal("1 Years", Find<TextBlock>(details, "loanTermTextBlock").Text);
            Assert.Equal("12", Find<TextBlock>(details, "numberOfPaymentsTextBlock").Text);

            Click(details, "emailLoanDetailsButton");
            var email = (EmailComposeTask)Device.LastTask;
            Assert.Equal("Loan Details - Car", email.Subject);
            Assert.StartsWith("Loan Description: Car\nLoan Amount: $10,000.00\nCurrent Payment Amount: $888.49\nCumulative Interest: $661.86\nAnnual Interest Rate: 12.000%\nLoan Period: 1 Years\nNumber of Payments: 12", email.Body);
            Assert.Contains("Payment Number,Payment Date,Beginning Balance,Principal,Interest,Ending Balance,Cumulative Interest\n1,1/15/2026,10000.00,788.49,100.00,9211.51,100.00\n", email.Body);
            // Counts the CSV data rows, which are the only lines starting with a digit: one per
            // payment.
            Assert.Equal(12, email.Body.Split('\n').Count(l => l.Length > 0 && char.IsDigit(l[0])));

            // Answering Cancel to the prompt shown on e-mail leaves the CSV schedule out. The
            // first click, with no answer queued, included it.
            Device.Answers.Enqueue(MessageBoxResult.Cancel);
            Click(details, "emailLoanDetailsButton");
            Assert.DoesNotContain("Payment Number", ((EmailComposeTask)Device.LastTask).Body);
        }

        [Fact]
        public void EditingShowsTheExtraPaymentSavingsRecomputesThePaymentAndDeletes()
        {
            var list = AddCarLoan();
            // Calls the row's edit handler directly, with the loan as its DataContext.
            TapInRow(list, "loanEditButton_Click", Find<ListBox>(list, "loanListBox").Items[0]);
            var edit = (LoanEditPage)Current;
            Assert.Equal("12.000%", Find<TextBox>(edit, "interestRateTextBox").Text);
            Assert.Equal("$661.86", Find<TextBlock>(edit, "interestWithoutExtraTextBlock").Text);
            // With no extra payment the loan still takes all 12 payments.
            App.ViewModel.CalculateCumulativeInterest(0, new DateTime(2026, 1, 15), out int payments);
            Assert.Equal(12, payments);

            Type(edit, "extraPaymentTextBox", "200");
            // Saving when only the extra payment has changed keeps the edit page open and fills in
            // the savings: 888.49 + 200 = 1088.49 a month, paid off 2 months early.
            Tap(edit, "save");
            Assert.IsType<LoanEditPage>(Current);
            Assert.Equal("$1,088.49", Find<TextBlock>(edit, "totalPaymentTextBlock").Text);
            Assert.Equal("0 Years 2 Months", Find<TextBlock>(edit, "payoffEarlyByTextBlock").Text);
            var savings = decimal.Parse(Find<TextBlock>(edit, "interestSavingsTextBlock").Text, System.Globalization.NumberStyles.Currency);
            Assert.InRange(savings, 80m, 140m);

            Type(edit, "loanAmountTextBox", "20000");
            // Doubling the amount to 20000 doubles the payment to 1776.98 (2 × 888.49) and keeps
            // the extra 200. This save returns to the list.
            Tap(edit, "save");
            Assert.Same(list, Current);
            var loan = Find<ListBox>(list, "loanListBox").Items.Cast<Loan>().Single();
            Assert.Equal((1776.98m, 200m), (Math.Round(loan.PaymentAmount, 2), loan.ExtraPaymentAmount));

            TapInRow(list, "loanEditButton_Click", loan);
            // Deleting from the edit page returns to the list and removes the loan from the store.
            Click(Current, "BtnDeleteLoan");
            Assert.Same(list, Current);
            Assert.Empty(Find<ListBox>(list, "loanListBox").Items);
            using (var db = new BudgetDataContext(Connection))
                Assert.Empty(db.Loans);
        }
    }
}
