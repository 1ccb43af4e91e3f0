/*
 * Maps one budget row for LINQ to SQL: the [Table] and [Column] attributes mark what is stored,
 * and the properties keep their values in private fields. Setters raise PropertyChanging before
 * storing a value and PropertyChanged after it. A DataContext uses these events to learn of edits,
 * and bound controls use them to refresh. Id, ItemDesc, Amount, Frequency and CopyToMonthlyBudget
 * raise nothing when the new value equals the old one, while DueDay and Category raise both events
 * on every assignment. The Category association reads and writes its key through the _categoryId
 * column.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace FinanceHelper.DataModel
{
    /// <summary>
    /// One recurring budget item. Frequency is "M", "W" or "B"; items flagged CopyToMonthlyBudget are
    /// copied to each new monthly budget, expenses with their DueDay.
    /// </summary>
    [Table]
    public class Budget : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public Budget() { }

        #region column properties
        // Define ID: private field, public property and database column.
        private int _id;

        /// <summary>
        /// The database assigns Id on insert, and AutoSync.OnInsert copies it back into the
        /// property after SubmitChanges, so a new Budget reads 0 until it has been submitted.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int Id
        {
            get { return _id; }
            set
            {
                // An equal value raises no event, so writing unchanged form data back into the
                // entity notifies nobody.
                if (_id != value)
                {
                    // PropertyChanging has to fire before the field changes, so that a listening
                    // DataContext can still read the original value.
                    NotifyPropertyChanging("Id");
                    _id = value;
                    NotifyPropertyChanged("Id");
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
                // String inequality is ordinal and case-sensitive, so assigning "Rent" over "rent"
                // counts as a change.
                if (_itemDesc != value)
                {
                    NotifyPropertyChanging("ItemDesc");
                    _itemDesc = value;
                    NotifyPropertyChanged("ItemDesc");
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
                // Decimal equality ignores scale: assigning 1.00m over a stored 1.0m compares
                // equal, so the field keeps 1.0m and no event is raised.
                if (_amount != value)
                {
                    NotifyPropertyChanging("Amount");
                    _amount = value;
                    NotifyPropertyChanged("Amount");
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

        private bool _copyToMonthlyBudget;

        [Column]
        public bool CopyToMonthlyBudget
        {
            get { return _copyToMonthlyBudget; }
            set
            {
                if (_copyToMonthlyBudget != value)
                {
                    NotifyPropertyChanging("CopyToMonthlyBudget");
                    _copyToMonthlyBudget = value;
                    NotifyPropertyChanged("CopyToMonthlyBudget");
                }
            }
        }

        // Added in schema version 2; rows stored before it read back as no due day.
        private int? _dueDay;

        [Column(CanBeNull = true)]
        public int? DueDay
        {
            get { return _dueDay; }
            set
            {
                // There is no equality check here, so assigning the same day again still raises
                // both events.
                NotifyPropertyChanging("DueDay");
                _dueDay = value;
                NotifyPropertyChanged("DueDay");
            }
        }

        [Column]
        internal int _categoryId;

        private EntityRef<BudgetItemCategory> _category;

        /// <summary>
        /// Storage names the EntityRef field, so LINQ to SQL loads the related category straight
        /// into _category without running this setter.
        /// </summary>
        [Association(Storage = "_category", ThisKey = "_categoryId", OtherKey = "Id", IsForeignKey = true)]
        public BudgetItemCategory Category
        {
            get { return _category.Entity; }
            set
            {
                NotifyPropertyChanging("Category");
                _category.Entity = value;

                if (value != null)
                {
                    // Copying the Id keeps the stored key in step with the object, so the row is
                    // saved with the new category's key.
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
            // With no subscribers the event is null, and invoking it without this check would
            // throw NullReferenceException.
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
    }
}
