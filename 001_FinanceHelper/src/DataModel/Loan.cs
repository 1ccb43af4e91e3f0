/*
 * Maps one loan row for LINQ to SQL and exposes it to data-bound pages. Each mapped property
 * raises PropertyChanging, assigns its backing field, then raises PropertyChanged, but only when
 * the value differs. This lets a subscribed data context track the edit and bound controls
 * refresh. Values that are not columns are recomputed on every read from the stored ones: the rate
 * as a fraction, the payment due now, the number of payments and a theme-based icon path. None of
 * these is persisted.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Windows;

namespace FinanceHelper.DataModel
{
    // This represents a table in the database 
    [Table]
    public class Loan : INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// Backing fields for the mapped properties below; each is only assigned inside its own
        /// setter.
        /// </summary>
        private int _id;
        private string _loanDesc;
        private decimal _loanAmount;
        private decimal _interestRate;
        private DateTime _firstPaymentDate;
        private int _loanPeriod;
        private int _paymentsPerYear;
        private decimal _paymentAmount;
        private decimal _extraPaymentAmount;
        private DateTime _extraPaymentStartDate;

        /// <summary>
        /// The database assigns the identity on insert and AutoSync.OnInsert copies it back into
        /// Id, so a new Loan reads 0 until its insert is submitted.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int Id
        {
            get { return _id; }
            set
            {
                // An equal value raises no events and leaves the entity unmodified;
                // PropertyChanging comes before the assignment so a tracker can still read the old
                // value.
                if (_id != value)
                {
                    NotifyPropertyChanging("Id");
                    _id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        [Column]
        public string LoanDesc
        {
            get
            {
                return _loanDesc;
            }
            set
            {
                // String inequality compares contents, so an equal string in a new instance raises
                // nothing, while null and an empty string count as different.
                if (_loanDesc != value)
                {
                    NotifyPropertyChanging("LoanDesc");
                    _loanDesc = value;
                    NotifyPropertyChanged("LoanDesc");
                }
            }
        }

        [Column]
        public decimal LoanAmount
        {
            get
            {
                return _loanAmount;
            }
            set
            {
                // Decimal equality ignores scale, so setting 250.00 over 250.0 raises no events.
                if (_loanAmount != value)
                {
                    NotifyPropertyChanging("LoanAmount");
                    _loanAmount = value;
                    NotifyPropertyChanged("LoanAmount");
                }
            }
        }

        [Column]
        public decimal InterestRate
        {
            get
            {
                return _interestRate;
            }
            set
            {
                if (_interestRate != value)
                {
                    NotifyPropertyChanging("InterestRate");
                    _interestRate = value;
                    NotifyPropertyChanged("InterestRate");
                }
            }
        }

        // The annual rate is the interest rate divided by 100 (the interest rate is
        // a number representing a percentage that the user must input).
        public decimal InterestPercent
        {
            get
            {
                // An InterestRate of 6.5 yields 0.065 exactly in decimal, and a rate of 0 yields
                // 0.
                return (InterestRate / 100);
            }
        }

        [Column]
        public DateTime FirstPaymentDate
        {
            get
            {
                return _firstPaymentDate;
            }
            set
            {
                // DateTime inequality compares ticks only, so a date differing just in Kind raises
                // no events.
                if (_firstPaymentDate != value)
                {
                    NotifyPropertyChanging("FirstPaymentDate");
                    _firstPaymentDate = value;
                    NotifyPropertyChanged("FirstPaymentDate");
                }
            }
        }

        [Column]
        public int LoanPeriod
        {
            get
            {
                return _loanPeriod;
            }
            set
            {
                if (_loanPeriod != value)
                {
                    NotifyPropertyChanging("LoanPeriod");
                    _loanPeriod = value;
                    NotifyPropertyChanged("LoanPeriod");
                }
            }
        }

        [Column]
        public int PaymentsPerYear
        {
            get
            {
                return _paymentsPerYear;
            }
            set
            {
                if (_paymentsPerYear != value)
                {
                    NotifyPropertyChanging("PaymentsPerYear");
                    _paymentsPerYear = value;
                    NotifyPropertyChanged("PaymentsPerYear");
                }
            }
        }

        [Column]
        public decimal PaymentAmount
        {
            get
            {
                return _paymentAmount;
            }
            set
            {
                if (_paymentAmount != value)
                {
                    NotifyPropertyChanging("PaymentAmount");
                    _paymentAmount = value;
                    NotifyPropertyChanged("PaymentAmount");
                }
            }
        }

        [Column]
        public decimal ExtraPaymentAmount
        {
            get
            {
                return _extraPaymentAmount;
            }
            set
            {
                if (_extraPaymentAmount != value)
                {
                    NotifyPropertyChanging("ExtraPaymentAmount");
                    _extraPaymentAmount = value;
                    NotifyPropertyChanged("ExtraPaymentAmount");
                }
            }
        }


        [Column]
        public DateTime ExtraPaymentStartDate
        {
            get
            {
                return _extraPaymentStartDate;
            }
            set
            {
                if (_extraPaymentStartDate != value)
                {
                    NotifyPropertyChanging("ExtraPaymentStartDate");
                    _extraPaymentStartDate = value;
                    NotifyPropertyChanged("ExtraPaymentStartDate");
                }
            }
        }

        // The total payment amount is based on whether today is past or equal to the Extra Payment Start
        // Date and if it is, that we should be adding extra payments.  If we are past the Extra Payment 
        // Start Date, the total payment (paymentt plus extra payment is returned).
        public decimal TotalPaymentAmount
        {
            get
            {
                // With PaymentAmount 400 and ExtraPaymentAmount 50, a start date of today or
                // earlier gives 450 and tomorrow gives 400. DateTime.Today has no time part, so a
                // start date carrying a time of day counts from the next day. A start date left at
                // DateTime.MinValue always adds the extra.
                return (DateTime.Today >= ExtraPaymentStartDate) ? PaymentAmount + ExtraPaymentAmount : PaymentAmount;
            }
        }
        
        // Payments per year * loan period = total payments.  
        public int TotalPayments
        {
            get
            {
                // A LoanPeriod of 30 with 12 PaymentsPerYear gives 360, and a zero in either gives
                // 0.
                return LoanPeriod * PaymentsPerYear;
            }
        }

        public string EditImage
        {
            get
            {
                // The PhoneDarkThemeVisibility resource is read on every access; Visible selects
                // the icon under /Images, anything else the copy under /ImagesLight.
                if (((Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"]) == Visibility.Visible)
                {
                    return "/Images/appbar.edit.rest.png";
                }
                else
                {
                    return "/ImagesLight/appbar.edit.rest.png";
                }
            }
            // The empty setter discards any assigned value, so the path always follows the current
            // theme.
            private set { }
        }

        // Version column aids update performance.
        [Column(IsVersion = true)]
        private Binary _version;

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                // The null check skips raising when nothing is subscribed; the name passed must
                // match the property for bindings to refresh.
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
                     // Raised by each mapped setter before its field changes, so a subscribed data
                     // context can snapshot the original value for its update.
                     PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        #endregion
    }
}
