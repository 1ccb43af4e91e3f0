using System;
using FinanceHelper.DataModel;
using Microsoft.Phone.Shell;
using System.Windows;

namespace FinanceHelper.ViewModel
{
    // This class represents one monthly budget in the list of budgets
    // the user is viewing or editing.  It holds the month of the budget
    // and exposes the image for its delete button. 
        public class MonthlyBudgetListItem
        {
            /// <summary>
            /// The month is kept as given, including any day or time part; the list shows only
            /// month and year.
            /// </summary>
            public MonthlyBudgetListItem(DateTime budgetMonth)
            {
                this.BudgetMonth = budgetMonth;
            }
            public DateTime BudgetMonth { get; set; }
            public string DeleteImage
            {
                get
                {
                    // Reads the theme resource on every get, so the icon follows the phone's dark
                    // or light theme; light theme uses the ImagesLight folder.
                    if (((Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"]) == Visibility.Visible)
                    {
                        return "/Images/appbar.delete.rest.png";
                    }
                    else
                    {
                        return "/ImagesLight/appbar.delete.rest.png";
                    }

                }
                // The empty setter does nothing; the path is always computed from the theme.
                private set { }
            }

        }
}
