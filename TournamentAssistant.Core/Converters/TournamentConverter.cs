/*
 * Converts a tournament between its stored entity and the client model. ToServer copies the
 * fields, packs the permissions and then stamps a hash over the result. ToClient copies the
 * fields, checks that hash, unpacks the permissions and rebuilds each loaded child collection,
 * sorting some of them and linking staff to judge titles by id. Collections that are null on the
 * entity are skipped rather than replaced with empty lists.
 */
using System.Collections.Generic;
using System.Linq;
using Omu.ValueInjecter;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Converters
{
    public class TournamentConverter
    {
        public static TournamentEntity ToServer(Tournament from)
        {
            var to = new TournamentEntity();

            to.InjectFrom(from);
            to.SetPermissions(from.TournamentPermissions);
            // The hash is computed last so it covers both the injected fields and the permissions
            // set just before; ToClient checks it again through IsTournamentValid.
            to.Hash = to.CalculateHash();

            return to;
        }

        public static Tournament ToClient(TournamentEntity from)
        {
            var to = new Tournament();

            if (from == null) return to;        
    
            to.InjectFrom(from);

            to.IsHashValid = from.IsTournamentValid();
            to.TournamentPermissions = from.GetPermissions();

            if (from.JudgeTitles != null)
            {
                to.JudgeTitles = new List<JudgeTitle>();

                foreach (var item in from.JudgeTitles.OrderBy(t => t.Order))
                {
                    var newItem = new JudgeTitle();
                    newItem.InjectFrom(item);
                    to.JudgeTitles.Add(newItem);
                }
            }

            if (from.WeightCategories != null)
            {
                to.WeightCategories = new List<WeightCategory>();

                // Sorted by gender, then age category, then maximum age, so all Female categories
                // come before Male ones, for example.
                foreach (var item in from.WeightCategories.OrderBy(t => t.Gender).ThenBy(c => c.AgeCategory).ThenBy(c => c.MaxAge))
                {
                    var newItem = new WeightCategory();
                    newItem.InjectFrom(item);
                    // Removes every occurrence of the literal fragment "( лет)" from the name;
                    // Name must be non-null here or Replace throws.
                    newItem.Name = newItem.Name.Replace("( лет)", string.Empty);
                    to.WeightCategories.Add(newItem);
                }                
            }

            if (from.TerminationReasons != null)
            {                
                to.TerminationReasons = new List<TerminationReason>();

                foreach (var item in from.TerminationReasons.OrderBy(t => t.Order))
                {
                    var newItem = new TerminationReason();
                    newItem.InjectFrom(item);
                    to.TerminationReasons.Add(newItem);
                }                
            }

            if (from.TournamentCategorys != null)
            {
                to.TournamentCategorys = new List<TournamentCategory>();

                foreach (var item in from.TournamentCategorys)
                {
                    var newItem = new TournamentCategory();
                    newItem.InjectFrom(item);
                    to.TournamentCategorys.Add(newItem);
                }                
            }

            if (from.TournamentPatternCategories != null)
            {
                to.PatternCategories = new List<PatternCategory>();

                foreach (var item in from.TournamentPatternCategories)
                {
                    var newItem = new PatternCategory();
                    newItem.InjectFrom(item);
                    to.PatternCategories.Add(newItem);
                }
            }

            if (from.Staff != null)
            {
                to.Staff = new List<TournamentStaff>();
                // Without loaded JudgeTitles the staff get no roles.
                var judgeTitles = System.Array.ConvertAll((from.JudgeTitles ?? new List<JudgeTitleEntity>()).OrderBy(s => s.Order).ToArray(), JudgeTitleConverter.ToClient);

                foreach (var item in from.Staff)
                {
                    // Roles holds title ids joined by ';', the format
                    // TournamentStaffConverter.ToServer writes, and it must be non-null here.
                    var roleCodes = item.Roles.Split(';').ToList();
                    var newItem = new TournamentStaff();
                    newItem.InjectFrom(item);
                    // Keeps the titles whose Id text appears among the codes: Roles "a;b" matches
                    // titles with Id "a" or "b", and unknown codes are ignored. The Where is
                    // deferred, so it runs again over the shared array each time Roles is
                    // enumerated.
                    newItem.Roles = judgeTitles.Where(g => roleCodes.Contains(g.Id.ToString()));
                    newItem.TournamenId = from.Id;
                    
                    to.Staff.Add(newItem);
                }
            }

            if (from.TournamentStructures != null)
            {
                to.TournamentStructures = new List<TournamentStructure>();

                foreach (var item in from.TournamentStructures)
                {
                    var newItem = new TournamentStructure();
                    newItem.InjectFrom(item);

                    to.TournamentStructures.Add(newItem);
                }
            }

            // Only the first pattern settings record is used; any further records are ignored.
            if (from.PatternSettings != null && from.PatternSettings.Count > 0)
            {
                var patternSettings = from.PatternSettings.First();
                to.PatternSettings = PatternSettingsConverter.ToClient(patternSettings);
            }
            else
            {
                // This is to avoid null reference exception in case old tournament does not have pattern settings
                to.PatternSettings = new PatternSettings
                {
                    Id = System.Guid.Empty,
                    TournamentId = from.Id,
                    DefaultBracketGenerationType = from.BracketGenerationType
                };
            }

            return to;
        }
    }
}
