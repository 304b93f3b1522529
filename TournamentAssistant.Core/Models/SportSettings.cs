/*
 * Turns comma-separated qualification lists into numbered lookup tables and maps display text back
 * to its number. TechQualification and SportQualification each rebuild their dictionary from the
 * range and name strings on every read. The Get...Key methods search that freshly built
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace TournamentAssistant.Core.Models
{
    public class SportSettings
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string RingName { get; set; }

        public string TechQualificationName { get; set; }
        public string TechQualificationRange { get; set; }

        public string SportQualificationName { get; set; }
        public string SportQualificationRange { get; set; }

        public Dictionary<int, string> TechQualification => GetDictionary(TechQualificationRange, TechQualificationName);
        public Dictionary<int, string> SportQualification => GetDictionary(SportQualificationRange, SportQualificationName);

        public int GetTechQualificationKey(string value)
        {
            return GetKeyByValue(TechQualification, value, TechQualificationName);
        }

        public int GetSportQualificationKey(string value)
        {
            return GetKeyByValue(SportQualification, value, SportQualificationName);
        }

        /// <summary>
        /// Keys are 1-based positions and each entry is trimmed, with the name appended after a
        /// space when it is not blank. For example, range "A, B" with name "X" gives {1: "A X", 2:
        /// "B X"}. A null range throws from Split.
        /// </summary>
        private Dictionary<int, string> GetDictionary(string range, string name)
        {
            var result = new Dictionary<int, string>();
            var arr = range.Split(',');
            for (int i = 0; i < arr.Length; i++)
            {
                result.Add(i + 1, string.IsNullOrWhiteSpace(name) ? arr[i].Trim() : arr[i].Trim() + " " + name);
            }
            return result;
        }

        /// <summary>
        /// Returns the key of the first entry whose text matches ignoring case, for example value
        /// "a" with name "X" matches "A X". It returns -1 for a null dictionary, a blank value or
        /// no match.
        /// </summary>
        public int GetKeyByValue(Dictionary<int, string> dictionary, string value, string name)
        {
            if (dictionary is null || string.IsNullOrWhiteSpace(value))
            {
                return -1;
            }

            foreach (var pair in dictionary)
            {
                // Matching appends " name" as the dictionary does, and nothing when the name is blank.
                if (pair.Value.Equals(string.IsNullOrWhiteSpace(name) ? value : $"{value} {name}", StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Key;
                }
            }
            return -1;
        }
    }
}
