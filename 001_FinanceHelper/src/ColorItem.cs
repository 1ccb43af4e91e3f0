/*
 * Pairs a display name with a color value for color choices.
 */
using System;
using System.Windows.Media;

namespace FinanceHelper
{
    public class ColorItem
    {
        public String Text { get; set; }
        public Color Color { get; set; }
    }
}
