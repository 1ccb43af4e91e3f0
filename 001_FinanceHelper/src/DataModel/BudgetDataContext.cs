using System.Data.Linq;
using FinanceHelper.DataModel;

namespace FinanceHelper.DataModel
{
    // This is the LINQ DataContext object that defines tables and also serves
    // as the conduit for all database transactions and transaction handling.
        public class BudgetDataContext : DataContext
        {
            // Pass the connection string on to the base DataContext
            public BudgetDataContext(string connectionString) : base(connectionString)
            { }

            // Now specify the tables in the database
            public Table<Budget> BudgetItems;
            /// <summary>
            /// Each Table field maps one entity class to a table in the local database that this
            /// context opens with its connection string.
            /// </summary>
            public Table<BudgetItemCategory> BudgetItemCategories;
            public Table<MonthlyBudget> MonthlyBudgetItems;
            public Table<MonthlyBudgetItemCategory> MonthlyBudgetItemCategories;
            /// <summary>
            /// Loans share the budgets' database, so adding this table to a database that already
            /// exists needs a schema update there.
            /// </summary>
            public Table<Loan> Loans;
    }
}
