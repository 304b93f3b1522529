using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers.Extensions;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Helpers
{
    /// <summary>
    /// Shared text and number rules: names, ages, weights (in grams) and category names.
    /// </summary>
    public static class GlobalHelper
    {
        /// <summary>
        /// Upper bounds that stand for "no limit": a MaxWeight of 1000000 grams or more marks the
        /// open-ended heaviest category.
        /// </summary>
        public const int MaxAgeValue = 100;
        public const int MaxWeightValue = 1000000;

        private static readonly Random Random = new Random();

        public static bool IsGuid(string value, out Guid result)
        {
            return Guid.TryParse(value, out result);
        }

        public static int GetRandomShift(int min, int max)
        {
            lock (Random)
            {
                return Random.Next(min, max + 1);
            }
        }

        /// <summary>
        /// Joins the non-empty parts with the separator, e.g. ("Coach", "City", "/") gives
        /// "Coach/City" and ("", "City", "/") gives "City".
        /// </summary>
        public static string CombineStrings(string first, string second, string separator)
        {
            return string.Join(separator, new[] { first, second }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
        }

        #region Weights

        /// <summary>
        /// Grams as kilograms: 52000 gives "52", 52500 gives "52.500", with " кг." when asked.
        /// </summary>
        public static string GetWeightString(int grams, bool withUnit)
        {
            string weight = grams % 1000 != 0 ? $"{grams / 1000}.{Math.Abs(grams % 1000):000}" : $"{grams / 1000}";
            return withUnit ? $"{weight} кг." : weight;
        }

        /// <summary>
        /// The label of a weight category, as TournamentCategory.GetWeightRange: the upper bound,
        /// or "min +" for the open-ended heaviest category.
        /// </summary>
        public static string GetWeightRange(int minWeight, int maxWeight)
        {
            return maxWeight >= MaxWeightValue
                ? $"{GetWeightString(minWeight, false)} + кг."
                : $"{GetWeightString(maxWeight, false)} кг.";
        }

        public static string GetCategoryWeightRange(int minWeight, int maxWeight)
        {
            return GetWeightRange(minWeight, maxWeight);
        }

        public static int GetWeight(double weight)
        {
            return (int)Math.Round(weight);
        }

        /// <summary>
        /// Turns a weight category's text, the upper bounds in kg separated by commas or
        /// semicolons with the open top written "90+", into (MinWeight, MaxWeight) pairs in grams.
        /// "32, 36, 40, 40+" gives (0, 32000), (32000, 36000), (36000, 40000), (40000, 1000000).
        /// </summary>
        public static List<KeyValuePair<int, int>> GetWeightRangeFromString(string weightRange)
        {
            var result = new List<KeyValuePair<int, int>>();
            if (string.IsNullOrWhiteSpace(weightRange))
            {
                return result;
            }

            int previous = 0;
            foreach (string part in weightRange.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                bool open = part.EndsWith("+");
                decimal kg;
                if (!decimal.TryParse(part.TrimEnd('+').Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out kg))
                {
                    continue;
                }

                int grams = (int)(kg * 1000);
                if (open)
                {
                    result.Add(new KeyValuePair<int, int>(grams, MaxWeightValue));
                }
                else
                {
                    result.Add(new KeyValuePair<int, int>(previous, grams));
                    previous = grams;
                }
            }

            return result;
        }

        #endregion

        #region Names

        /// <summary>
        /// "Last First Middle", with empty parts left out.
        /// </summary>
        public static string GetFullName(string firstName, string middleName, string lastName)
        {
            return string.Join(" ", new[] { lastName, firstName, middleName }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
        }

        /// <summary>
        /// "Last F.M.", e.g. ("Иван", "Петрович", "Сидоров") gives "Сидоров И.П.".
        /// </summary>
        public static string GetShortName(string firstName, string middleName, string lastName)
        {
            string initials = string.Concat(new[] { firstName, middleName }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()[0] + "."));
            return string.Join(" ", new[] { lastName?.Trim(), initials }.Where(s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>
        /// "Last First".
        /// </summary>
        public static string GetName(string firstName, string lastName)
        {
            return GetFullName(firstName, null, lastName);
        }

        /// <summary>
        /// The short form of a full name written "Last First Middle"; null or empty gives "".
        /// </summary>
        public static string GetShortNameFromString(string fullName)
        {
            Tuple<string, string, string> names = ParseFullName(fullName);
            return GetShortName(names.Item2, names.Item3, names.Item1);
        }

        /// <summary>
        /// Splits "Last First Middle" into (Last, First, Middle); missing parts are empty, and
        /// any words past the third stay in the middle name.
        /// </summary>
        public static Tuple<string, string, string> ParseFullName(string fullName)
        {
            string[] parts = (fullName ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return Tuple.Create(
                parts.Length > 0 ? parts[0] : string.Empty,
                parts.Length > 1 ? parts[1] : string.Empty,
                parts.Length > 2 ? string.Join(" ", parts.Skip(2)) : string.Empty);
        }

        /// <summary>
        /// Single spaces between the words, each word capitalised: "  иванов  ИВАН " gives
        /// "Иванов Иван". Null stays null.
        /// </summary>
        public static string FormatFio(this string fio)
        {
            if (fio == null)
            {
                return null;
            }

            return string.Join(" ", fio.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(w => char.ToUpper(w[0]) + w.Substring(1).ToLower()));
        }

        public static string GetCity(string city)
        {
            return city?.Replace("\"", "'").Trim() ?? string.Empty;
        }

        #endregion

        #region Ages

        /// <summary>
        /// With yearBased the age is the start year less the birth year; otherwise the whole
        /// years reached on the start date, as ReportService's filter counts them.
        /// </summary>
        public static int CalculateAge(DateTime dateOfBirth, DateTime tournamentStart, bool yearBased)
        {
            if (yearBased)
            {
                return tournamentStart.Year - dateOfBirth.Year;
            }

            int age = tournamentStart.Year - dateOfBirth.Year;
            if (dateOfBirth.AddYears(age) > tournamentStart)
            {
                age--;
            }

            return age;
        }

        public static string AgeRange(int minAge, int maxAge)
        {
            return $"{minAge}-{maxAge}";
        }

        /// <summary>
        /// The Russian word after a number of years: 1 год, 2 года, 5 лет, 11 лет, 21 год.
        /// </summary>
        public static string GetAgeString(int? age)
        {
            return GetNumberWord(age ?? 0, "год", "года", "лет");
        }

        public static string GetLegendForCountOfAttendies(int count)
        {
            return $"{count} {GetNumberWord(count, "участник", "участника", "участников")}";
        }

        private static string GetNumberWord(int number, string one, string few, string many)
        {
            int n = Math.Abs(number) % 100;
            if (n >= 11 && n <= 14)
            {
                return many;
            }

            switch (n % 10)
            {
                case 1:
                    return one;
                case 2:
                case 3:
                case 4:
                    return few;
                default:
                    return many;
            }
        }

        /// <summary>
        /// The name with the ages of its group, or with year-based ages and a known year the birth
        /// years (the oldest age giving the earliest year), as TournamentStructure.CompositeName
        /// shows them. A zero bound means no age range, so only the name is shown.
        /// </summary>
        private static string GetNameWithAges(string name, int minAge, int maxAge, bool yearBasedAge, int year)
        {
            if (minAge == 0 || maxAge == 0)
            {
                return name;
            }

            string suffix = yearBasedAge && year > 0
                ? $"Года рождения: {year - maxAge}-{year - minAge}"
                : $"{AgeRange(minAge, maxAge)} лет";
            return $"{name} ({suffix})";
        }

        #endregion

        #region Category names

        /// <summary>
        /// Name, ages (left out for AgeCategory 2, as the reports do), the gender when withGender,
        /// then the weight and group as the other overload adds them.
        /// </summary>
        public static string CompositeCategoryName(TournamentCategory category, bool withGender, bool withWeight, bool yearBasedAge, int year)
        {
            string name = category.AgeCategory == 2
                ? category.Name
                : GetNameWithAges(category.Name, category.MinAge, category.MaxAge, yearBasedAge, year);
            if (withGender)
            {
                name = $"{name}, {category.Gender.Description()}";
            }

            string group = category.ParentCategoryId.HasValue ? category.GroupLetter : string.Empty;
            return CompositeCategoryName(name, category.MinWeight, category.MaxWeight, group, withGender, withWeight, yearBasedAge, year);
        }

        /// <summary>
        /// The given name, then the weight label when withWeight and " (гр. X)" for a sub-group.
        /// </summary>
        public static string CompositeCategoryName(string name, int minWeight, int maxWeight, string group, bool withGender, bool withWeight, bool yearBasedAge, int year)
        {
            string result = name?.Trim() ?? string.Empty;
            if (withWeight)
            {
                result = $"{result} {GetWeightRange(minWeight, maxWeight)}";
            }

            if (!string.IsNullOrEmpty(group))
            {
                result = $"{result} (гр. {group})";
            }

            return result;
        }

        public static string CompositePatternCategoryName(PatternCategory category, bool yearBasedAge, int year, bool withGender)
        {
            string name = GetNameWithAges(category.Name, category.MinAge, category.MaxAge, yearBasedAge, year);
            return withGender ? $"{name}, {category.Gender.Description()}" : name;
        }

        #endregion
    }
}
