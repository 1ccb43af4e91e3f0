/*
 * A LINQ to SQL table entity for a budget category: a database-generated Id, a Category text
 * column and a one-to-many link to Budget rows. Each property setter raises PropertyChanging
 * before the write and PropertyChanged after it, so change tracking can see the old value before
 * it is replaced. The EntitySet callbacks set or clear each Budget's back-reference as items join
 * or leave the set, keeping both ends of the relation in step.
 */
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace FinanceHelper.DataModel
{
    [Table]
    public class BudgetItemCategory : INotifyPropertyChanged, INotifyPropertyChanging
    {
        // Default constructor.
        public BudgetItemCategory()
        {
            // EntitySet runs the first callback when a Budget is added to the set and the second
            // when one is removed.
            _budgetItems = new EntitySet<Budget>(
                    attach_BudgetItem,
                    detach_BudgetItem
                );
        }

        // Version column aids in update conflict detection.
        [Column(IsVersion = true)]
        private Binary _version;

        // Define ID: private field, public property, and database column.
        private int _id;

        /// <summary>
        /// IsDbGenerated means the database assigns this value on insert, so a new instance carries
        /// 0 until changes are submitted.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL IDENTITY")]
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                // The order is required: Changing fires while the field still holds the old value,
                // and Changed fires after the write.
                NotifyPropertyChanging("Id");
                _id = value;
                NotifyPropertyChanged("Id");
            }
        }
        private string _category;

        [Column]
        public string Category
        {
            get
            {
                return _category;
            }
            set
            {
                NotifyPropertyChanging("Category");
                _category = value;
                NotifyPropertyChanged("Category");
            }
        }

        private EntitySet<Budget> _budgetItems;
        /// <summary>
        /// The set holds the Budget rows whose _categoryId storage member equals this Id.
        /// </summary>
        [Association(Storage = "_budgetItems", ThisKey = "Id", OtherKey = "_categoryId")]
        public EntitySet<Budget> BudgetItems
        {
            get
            {
                return this._budgetItems;
            }
            set
            {
                // Assign replaces the set's contents with the given items, so the attach and
                // detach callbacks run for the items that come and go.
                this._budgetItems.Assign(value);
            }
        }

        private void attach_BudgetItem(Budget budgetItem)
        {
            this.NotifyPropertyChanging("Budget");
            // Points the added Budget back at this category so both sides of the association
            // agree.
            budgetItem.Category = this;
        }

        private void detach_BudgetItem(Budget budgetItem)
        {
            this.NotifyPropertyChanging("Budget");
            budgetItem.Category = null;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        // Used to notify that a property changed
        private void NotifyPropertyChanged(string propertyName)
        {
            // Raising is skipped when no handler is subscribed.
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
    }
}
