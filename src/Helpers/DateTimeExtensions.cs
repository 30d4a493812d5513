/*
 * Counts whole years from date to today, taking one off when this year's anniversary of date is
 * still ahead.
 */
using System;

namespace MivoVan.Helpers
{
    public static class DateTimeExtensions
    {
        public static int YearsPassed(this DateTime date)
        {
            var today = DateTime.Today;
            var years = today.Year - date.Year;
            if (date > today.AddYears(-years)) years--;
            return years;
        }
    }
}
