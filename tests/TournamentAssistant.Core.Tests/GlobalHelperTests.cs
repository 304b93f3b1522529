/*
 * Checks GlobalHelper's age, weight and name helpers, and the display text built by a few model
 * properties, using only values in memory. The class has no collection attribute and does not use
 * the database. Weights are in grams throughout.
 */
using System;
using System.Collections.Generic;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using Xunit;

namespace TournamentAssistant.Core.Tests
{
    public class GlobalHelperTests
    {
        [Fact]
        public void Age_is_whole_years_on_the_start_date_or_the_year_difference()
        {
            var start = new DateTime(2024, 5, 10);
            // The start is 10 May. Born on 11 May, the birthday has not come yet, so the age is
            // 13. Born on 10 May it is 14. With the year flag set, 2024 − 2010 gives 14 even for a
            // birthday on 31 December.
            Assert.Equal(13, GlobalHelper.CalculateAge(new DateTime(2010, 5, 11), start, false));
            Assert.Equal(14, GlobalHelper.CalculateAge(new DateTime(2010, 5, 10), start, false));
            Assert.Equal(14, GlobalHelper.CalculateAge(new DateTime(2010, 12, 31), start, true));
        }

        [Fact]
        public void Weights_are_grams_shown_as_kilograms_and_the_open_top_as_min_plus()
        {
            // With the unit flag, 52000 g shows as "52 кг.". Without it, 52050 g shows as
            // "52.050", with three decimals.
            Assert.Equal("52 кг.", GlobalHelper.GetWeightString(52000, true));
            Assert.Equal("52.050", GlobalHelper.GetWeightString(52050, false));
            // A range shows only its top. A top equal to MaxWeightValue shows as the bottom
            // followed by "+".
            Assert.Equal("52.500 кг.", GlobalHelper.GetCategoryWeightRange(48000, 52500));
            Assert.Equal("90 + кг.", GlobalHelper.GetCategoryWeightRange(90000, GlobalHelper.MaxWeightValue));
            Assert.Equal(new TournamentCategory { MinWeight = 90000, MaxWeight = 1000000 }.WeightRange, GlobalHelper.GetCategoryWeightRange(90000, 1000000));
        }

        [Fact]
        public void Weight_category_text_becomes_consecutive_ranges_in_grams()
        {
            // Commas and semicolons both split the text, and each value is a top in kilograms.
            // Each range starts at the top of the one before, the first starts at 0, and "40+"
            // runs from 40000 up to MaxWeightValue.
            var ranges = GlobalHelper.GetWeightRangeFromString("32, 36.5; 40, 40+");

            Assert.Equal(new[]
            {
                new KeyValuePair<int, int>(0, 32000),
                new KeyValuePair<int, int>(32000, 36500),
                new KeyValuePair<int, int>(36500, 40000),
                new KeyValuePair<int, int>(40000, GlobalHelper.MaxWeightValue)
            }, ranges);
            Assert.Empty(GlobalHelper.GetWeightRangeFromString(null));
        }

        [Fact]
        public void Full_names_are_parsed_as_last_first_middle_and_shortened_to_initials()
        {
            // Extra spaces are dropped, and the words are read as last, first and middle name.
            // Null gives three empty strings.
            var names = GlobalHelper.ParseFullName("  Сидоров  Иван Петрович ");

            Assert.Equal(Tuple.Create("Сидоров", "Иван", "Петрович"), names);
            Assert.Equal(Tuple.Create(string.Empty, string.Empty, string.Empty), GlobalHelper.ParseFullName(null));
            Assert.Equal("Сидоров Иван Петрович", GlobalHelper.GetFullName("Иван", "Петрович", "Сидоров"));
            Assert.Equal("Сидоров И.П.", GlobalHelper.GetShortName("Иван", "Петрович", "Сидоров"));
            // FormatFio fixes the letter case before the short form is built from the last name
            // and the initial.
            Assert.Equal("Сидоров И.", GlobalHelper.GetShortNameFromString("  сидоров  ИВАН".FormatFio()));
            Assert.Equal(string.Empty, GlobalHelper.GetShortNameFromString(null));
        }

        [Fact]
        public void Category_names_show_ages_or_birth_years_weight_and_group()
        {
            var category = new TournamentCategory { Name = "Юноши", MinAge = 12, MaxAge = 13, MinWeight = 40000, MaxWeight = 45000, Gender = Gender.Male, ParentCategoryId = Guid.NewGuid(), GroupLetter = "A" };

            Assert.Equal("Юноши (12-13 лет) 45 кг. (гр. A)", category.DisplayName(false, 2024));
            // With birth years shown for 2024, ages 12-13 become 2024−13 = 2011 to 2024−12 = 2012.
            Assert.Equal("Юноши (Года рождения: 2011-2012) 45 кг. (гр. A)", category.DisplayName(true, 2024));
            Assert.Equal("Юноши (12-13 лет), Муж. 45 кг. (гр. A)", category.ExtendedDisplayName);
            Assert.Equal("5 участников", new PatternCategory { People = { new Sportsman(), new Sportsman(), new Sportsman(), new Sportsman(), new Sportsman() } }.PeopleCountLegend);
            Assert.Equal("года", GlobalHelper.GetAgeString(22));
        }

        [Fact]
        public void A_qualification_without_a_name_is_found_by_its_value()
        {
            // In the list "КМС, МС", МС is the second entry, so its key is 2.
            Assert.Equal(2, new SportSettings { SportQualificationRange = "КМС, МС" }.GetSportQualificationKey("МС"));
        }
    }
}
