/*
 * Converts between the server's inch and pound values and whole centimetres or kilograms, and
 * formats them for display. It also builds picker items whose Value is in the units
 * Settings.IsMetricUnits selects when the list is built, so a list built before the setting
 * changes keeps the old units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoVan.Models;

namespace MivoVan.Helpers
{
    /// <summary>
    /// The server keeps heights in inches and weights in pounds; these convert to and from the
    /// metric units shown when Settings.IsMetricUnits is on, and build the picker lists in the
    /// units currently shown.
    /// </summary>
    public static class MesurmentConveters
    {
        const decimal CmPerInch = 2.54m;
        const decimal KgPerLb = 0.45359237m;

        const int MinHeightInches = 48;
        const int MaxHeightInches = 84;
        const int MinWeightLbs = 80;
        const int MaxWeightLbs = 400;
        const int WeightStepLbs = 10;

        /// <summary>
        /// Rounds to whole kilograms, sending exact halves to the even neighbour. For example, 80
        /// lb is 36.287 kg, so the result is 36.
        /// </summary>
        public static int LbsToKg(decimal lbs) => (int)Math.Round(lbs * KgPerLb);

        public static int? LbsToKg(decimal? lbs) => lbs.HasValue ? LbsToKg(lbs.Value) : (int?)null;

        public static int InchToCm(decimal inches) => (int)Math.Round(inches * CmPerInch);

        public static int? InchToCm(decimal? inches) => inches.HasValue ? InchToCm(inches.Value) : (int?)null;

        /// <summary>
        /// The back conversions keep two decimals so a round trip lands on the same whole number.
        /// For example, 36 kg gives 79.37 lb, which LbsToKg turns back into 36.
        /// </summary>
        public static decimal KgToLbs(int kg) => Math.Round(kg / KgPerLb, 2);

        public static decimal CmToInch(int cm) => Math.Round(cm / CmPerInch, 2);

        /// <summary>
        /// "180 cm", or feet and inches such as 5' 11".
        /// </summary>
        public static string ToHeightString(int height) =>
            Settings.IsMetricUnits ? $"{height} cm" : $"{height / 12}' {height % 12}\"";

        public static string ToWeightString(int weight) =>
            Settings.IsMetricUnits ? $"{weight} kg" : $"{weight} lbs";

        public static List<MivoVanPickerModel> GetHeightList()
        {
            // Metric heights run from 122 to 213 cm in steps of 1, which are 48 and 84 inches
            // rounded. Imperial heights run from 48 to 84 inches.
            var values = Settings.IsMetricUnits
                ? Range(InchToCm(MinHeightInches), InchToCm(MaxHeightInches), 1)
                : Range(MinHeightInches, MaxHeightInches, 1);

            return values.Select(x => new MivoVanPickerModel { Name = ToHeightString(x), Value = x }).ToList();
        }

        public static List<MivoVanPickerModel> GetWeightList()
        {
            // Metric weights run from 36 to 181 kg in steps of 1. Imperial weights run from 80 to
            // 400 lb in steps of 10, which gives 33 items.
            var values = Settings.IsMetricUnits
                ? Range(LbsToKg(MinWeightLbs), LbsToKg(MaxWeightLbs), 1)
                : Range(MinWeightLbs, MaxWeightLbs, WeightStepLbs);

            return values.Select(x => new MivoVanPickerModel { Name = ToWeightString(x), Value = x }).ToList();
        }

        /// <summary>
        /// Yields every value from from to to, both included. If from is above to, it yields
        /// nothing, and step must be positive for the loop to end.
        /// </summary>
        static IEnumerable<int> Range(int from, int to, int step)
        {
            for (var value = from; value <= to; value += step)
                yield return value;
        }
    }
}
