namespace FinanceHelper
{
    /// <summary>
    /// A picker dialog subclass that adds no behaviour of its own.
    /// </summary>
    public class CustomPickerBox : Phone.Controls.PickerBoxDialog
    {
        public CustomPickerBox()
        {
        }
    }
}
