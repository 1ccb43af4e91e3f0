using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace FinanceHelper.DataModel
{
    /// <summary>
    /// Category table. Its items are linked through MonthlyBudget._categoryId.
    /// </summary>
    [Table]
    public class MonthlyBudgetItemCategory : INotifyPropertyChanged, INotifyPropertyChanging
    {
        // Define ID: private field, public property and database column.
        private int _id;

        [Column(DbType = "INT NOT NULL IDENTITY", IsDbGenerated = true, IsPrimaryKey = true)]
        public int Id
        {
            get { return _id; }
            // Raises change notifications even when the value is unchanged.
            set
            {
                NotifyPropertyChanging("Id");
                _id = value;
                NotifyPropertyChanged("Id");
            }
        }

        // Define category name: private field, public property, and database column.
        private string _category;

        [Column]
        public string Category
        {
            get { return _category; }
            set
            {
                NotifyPropertyChanging("Category");
                _category = value;
                NotifyPropertyChanged("Category");
            }
        }

        private EntitySet<MonthlyBudget> _budgetItems;

        [Association(Storage = "_budgetItems", OtherKey = "_categoryId", ThisKey = "Id")]
        public EntitySet<MonthlyBudget> BudgetItems
        {
            get { return _budgetItems; }
            // Assign replaces the set's contents, which runs the attach and detach handlers for
            // each item.
            set { _budgetItems.Assign(value); }
        }

        // Assign handlers for the add and remove operations, respectively.
        public MonthlyBudgetItemCategory()
        {
            // The handlers keep each item's Category back-reference consistent when items are
            // added to or removed from the set.
            _budgetItems = new EntitySet<MonthlyBudget>(attach_BudgetItem, detach_BudgetItem);
        }

        // Called during an add operation
        public void attach_BudgetItem(MonthlyBudget budgetItem)
        {
            NotifyPropertyChanging("MonthlyBudget");
            // Sets the item's side of the link, which also copies this category's Id into the
            // item's foreign key.
            budgetItem.Category = this;
        }

        // Called during a remove operation
        private void detach_BudgetItem(MonthlyBudget budgetItem)
        {
            NotifyPropertyChanging("MonthlyBudget");
            // Clears the entity only; the item's _categoryId keeps the old value.
            budgetItem.Category = null;
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        // Used to notify that a property changed
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion


        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        // Used to notify that a property is about to change
        private void NotifyPropertyChanging(string propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        #endregion

        // Version column aids update performance.
        [Column(IsVersion = true)]
        private Binary _version;
    }
}
