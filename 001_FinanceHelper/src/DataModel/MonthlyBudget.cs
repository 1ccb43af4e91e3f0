/*
 * LINQ to SQL entity for one budget row: a mapped table with an identity key, date, description,
 * frequency, amount, an optional due date and paid flag, and a foreign key to a category. Each
 * column setter raises PropertyChanging before it writes and PropertyChanged after, so the data
 * context's change tracker and any data bindings see the edit. The read-only properties
 * DueDateSort, DueDateAsString, PaidString, DueDateColor and DeleteImage are not columns. They
 * derive display values from the due date, the paid flag, the phone theme resource and the
 * DaysTillShowAsDue setting, and they raise no notifications of their own. The Category setter
 * keeps the stored _categoryId in step with the associated category entity.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;

namespace FinanceHelper.DataModel
{
    [Table]
    public class MonthlyBudget : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public MonthlyBudget() { }
        /// <summary>
        /// Read only by DueDateColor, for DaysTillShowAsDue; every entity instance builds its own
        /// AppSettings.
        /// </summary>
        private AppSettings settings = new AppSettings();

        #region column properties
        // Define ID: private field, public property and database column.
        private int _id;

        /// <summary>
        /// The database assigns the key on insert, and AutoSync.OnInsert copies the generated value
        /// back into this object after the insert is submitted.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int Id
        {
            get { return _id; }
            set
            {
                // Assigning the current value raises no events, so the row is not marked as
                // changed.
                if (_id != value)
                {
                    NotifyPropertyChanging("Id");
                    _id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        // Define budget date: private field, public property, and database column.
        private DateTime _budgetDate;

        [Column]
        public DateTime BudgetDate
        {
            get { return _budgetDate; }
            set
            {
                if (_budgetDate != value)
                {
                    NotifyPropertyChanging("BudgetDate");
                    _budgetDate = value;
                    NotifyPropertyChanged("BudgetDate");
                }
            }
        }

        private string _itemDesc;

        [Column]
        public string ItemDesc
        {
            get { return _itemDesc; }
            set
            {
                if (_itemDesc != value)
                {
                    NotifyPropertyChanging("ItemDesc");
                    _itemDesc = value;
                    NotifyPropertyChanged("ItemDesc");
                }
            }
        }

        private string _frequency;

        [Column]
        public string Frequency
        {
            get { return _frequency; }
            set
            {
                if (_frequency != value)
                {
                    NotifyPropertyChanging("Frequency");
                    _frequency = value;
                    NotifyPropertyChanged("Frequency");
                }
            }
        }

        // Define amount: private field, public property, and database column.
        private decimal _amount;

        [Column]
        public decimal Amount
        {
            get { return _amount; }
            set
            {
                if (_amount != value)
                {
                    NotifyPropertyChanging("Amount");
                    _amount = value;
                    NotifyPropertyChanged("Amount");
                }
            }
        }

        //************************New Properties************************
        private DateTime? _dueDate;
        [Column(CanBeNull=true)]
        public DateTime? DueDate
        {
            get { return _dueDate; }
            set
            {
                // Unlike the earlier setters there is no equality check, so assigning the same
                // value still raises both events.
                NotifyPropertyChanging("DueDate");
                _dueDate = value;
                NotifyPropertyChanged("DueDate");
            }
        }
        /// <summary>
        /// Sort key for due ordering. Undated items get DateTime.MaxValue and sort last. Paid dated
        /// items get MaxValue minus one day, which puts them after every unpaid dated item but
        /// before undated ones. Anything else sorts by its own due date.
        /// </summary>
        public DateTime DueDateSort
        {
            get
            {
                if (!_dueDate.HasValue) { return DateTime.MaxValue; }

                // IsPaid's getter turns a stored null into false, so .Value does not throw here.
                if (IsPaid.Value)
                {
                    DateTime maxDate = DateTime.MaxValue;
                    return maxDate.AddDays(-1);
                }

                return _dueDate.Value;
            }
        }

        public string DueDateAsString
        {
            get
            {
                // With no due date, the first two characters of PaidString are dropped: "  "
                // becomes "" and " - Paid" becomes "Paid".
                if (!_dueDate.HasValue) { return PaidString.Substring(2); }

                // For example "Due: " plus the short date, then either two trailing spaces or " -
                // Paid".
                string dueDate = "Due: " + _dueDate.Value.ToShortDateString() + PaidString;
                return dueDate;
            }
        }

        public string PaidString
        {
            get
            {
                // A null flag and a false flag both give two spaces, so unpaid text keeps the same
                // width.
                if (!_isPaid.HasValue)      { return "  "; }
                else if (_isPaid == false)  { return "  "; }
                else                        { return " - Paid"; }
            }
        }

        public SolidColorBrush DueDateColor
        {
            get
            {
                // Undated or paid items use the plain theme text colour: white when the dark-theme
                // resource is visible, black otherwise.
                if (_dueDate == null || (_isPaid.HasValue && IsPaid.Value == true))
                {
                    var visibility = (System.Windows.Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"];

                    if (visibility == Visibility.Visible) { return new SolidColorBrush(Colors.White); }
                    else { return new SolidColorBrush(Colors.Black); }
                }

                // The checks run in order: overdue is red, due today is orange, due within
                // DaysTillShowAsDue days is yellow, and anything later is green. Example: with the
                // setting at 3 and today the 10th, a due date of the 13th is yellow and the 14th
                // is green.
                if (_dueDate.Value < DateTime.Today)    { return new SolidColorBrush(Colors.Red); }
                if (_dueDate.Value == DateTime.Today)   { return new SolidColorBrush(Colors.Orange); }
                if (_dueDate.Value <= DateTime.Today.AddDays((double)settings.DaysTillShowAsDue)) 
                                                        { return new SolidColorBrush(Colors.Yellow); }
                return new SolidColorBrush(Colors.Green);
            }
        }

        private bool? _isPaid;
        [Column(CanBeNull = true)]
        public bool? IsPaid
        {
            get 
            {
                // Callers never see null here, but PaidString and DueDateColor read _isPaid
                // directly and do handle null.
                if (!_isPaid.HasValue) { return false; }
                return _isPaid;
            }
            set
            {
                NotifyPropertyChanging("IsPaid");
                _isPaid = value;
                NotifyPropertyChanged("IsPaid");
            }
        }
        //************************New Properties************************

        [Column]
        internal int _categoryId;

        private EntityRef<MonthlyBudgetItemCategory> _category;

        /// <summary>
        /// _categoryId is the foreign-key column on this table, and it matches the Id of
        /// MonthlyBudgetItemCategory.
        /// </summary>
        [Association(Storage = "_category", ThisKey = "_categoryId", OtherKey = "Id", IsForeignKey = true)]
        public MonthlyBudgetItemCategory Category
        {
            get { return _category.Entity; }
            set
            {
                NotifyPropertyChanging("Category");
                _category.Entity = value;

                // Setting null clears only the entity reference and leaves _categoryId at its
                // previous value.
                if (value != null)
                {
                    _categoryId = value.Id;
                }

                NotifyPropertyChanged("Category");
            }
        }
        #endregion

        // Version column aids update performance.
        [Column(IsVersion = true)]
        private Binary _version;

        public event PropertyChangedEventHandler PropertyChanged;

        // Used to notify Silverlight that a property has changed.
        private void NotifyPropertyChanged(String propertyName)
        {
            // With no subscribers nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        // Used to notify Silverlight that a property is about to change
        private void NotifyPropertyChanging(string propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Path of the delete icon that matches the current phone theme. The setter is empty, so
        /// assignments are ignored.
        /// </summary>
        public string DeleteImage
        {
            get
            {
                var resourceName = "";
                var visibility = (System.Windows.Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"];

                if (visibility == Visibility.Visible)       { resourceName = "/Images/appbar.delete.rest.png"; }
                else                                        { resourceName = "/ImagesLight/appbar.delete.rest.png"; }

                return resourceName;
            }
            private set { }
        }
    }
}
