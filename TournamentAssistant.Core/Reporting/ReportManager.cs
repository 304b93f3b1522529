/*
 * Turns XML report templates into ReportSettings objects and supplies the data models that report
 * pages are filled with. GetReportSettings and GetReportSettingsFromFile load the XML, and the
 * private readers walk it section by section: root attributes, cover page, two headers, two
 * footers, and pages holding content items. The public Get…Model methods take tournament and
 * structure ids as plain objects and check them as GUIDs. They then pull data from
 * TournamentService, ReportService or TeamService and reshape it into view models. The bracket and
 * pair-order methods sort categories by the same keys and turn bracket nodes, keyed by depth, into
 * named rounds with numbered pairs. The class has no fields, so each call depends only on its
 * arguments and the services it calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Reporting.Models;
using TournamentAssistant.Core.Reporting.ReportsSettings;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.Core.Reporting
{
    /// <summary>
    /// Every public data method calls ToString on its tournament id before the GUID check, so a
    /// null tournament id throws rather than returning null. A null structure id is tolerated
    /// wherever the code uses structureId?.ToString().
    /// </summary>
    public static class ReportManager
    {
        /// <summary>
        /// Parses template XML held in memory. Any exception from LoadXml, or from an attribute
        /// conversion inside GetReportSettingsFromXml, is written to the console and turned into
        /// null. Callers therefore get either fully read settings or null, never a half-filled
        /// object.
        /// </summary>
        public static ReportSettings GetReportSettings(string template)
        {
            ReportSettings reportSettings = new ReportSettings();
            XmlDocument xmlDoc = new XmlDocument();

            try
            {
                xmlDoc.LoadXml(template);
                GetReportSettingsFromXml(xmlDoc, reportSettings);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }

            return reportSettings;
        }

        /// <summary>
        /// Same as GetReportSettings, but XmlDocument.Load reads the XML from the given path. Load
        /// and parse errors are swallowed without logging and give null.
        /// </summary>
        public static ReportSettings GetReportSettingsFromFile(string path)
        {
            ReportSettings reportSettings = new ReportSettings();
            XmlDocument xmlDoc = new XmlDocument();

            try
            {
                xmlDoc.Load(path);
                GetReportSettingsFromXml(xmlDoc, reportSettings);
            }
            catch
            {
                return null;
            }

            return reportSettings;
        }

        /// <summary>
        /// Fills repSettings in place from the document. Element names are compared in lower case,
        /// so "CoverPage" and "coverpage" both match. Attribute names go through the
        /// XmlAttributeCollection indexer, which matches case-sensitively, so they must be written
        /// in lower case. Numeric attributes pass through Convert.ToInt32: a missing attribute
        /// yields a null string and becomes 0, while text such as "12px" throws FormatException up
        /// to the public caller.
        /// </summary>
        private static void GetReportSettingsFromXml(XmlDocument xmlDoc, ReportSettings repSettings)
        {
            var rootNode = xmlDoc.DocumentElement;

            // Example: a root <report name="A" width="800" lmargin="10"> gives Name "A", Width
            // 800, LeftMargin 10, and 0 for Height and the other margins.
            if (rootNode?.Attributes != null)
            {
                repSettings.Name = rootNode.Attributes["name"]?.Value;
                repSettings.Width = Convert.ToInt32(rootNode.Attributes["width"]?.Value);
                repSettings.Height = Convert.ToInt32(rootNode.Attributes["height"]?.Value);
                repSettings.LeftMargin = Convert.ToInt32(rootNode.Attributes["lmargin"]?.Value);
                repSettings.TopMargin = Convert.ToInt32(rootNode.Attributes["tmargin"]?.Value);
                repSettings.RightMargin = Convert.ToInt32(rootNode.Attributes["rmargin"]?.Value);
                repSettings.BottomMargin = Convert.ToInt32(rootNode.Attributes["bmargin"]?.Value);
            }

            // Each root child is checked against every section name in turn. Unknown elements are
            // ignored, and if a section appears twice, the later one overwrites the earlier
            // result.
            if (rootNode != null && rootNode.ChildNodes.Count > 0)
            {
                foreach (XmlNode childNode in rootNode.ChildNodes)
                {
                    if (childNode.Name.ToLower() == "coverpage")
                    {
                        repSettings.CoverPageSettings = ReadCoverPageSection(childNode);
                    }

                    if (childNode.Name.ToLower() == "headers")
                    {
                        // Only header1 and header2 are read inside <headers>; other child elements
                        // are skipped.
                        foreach (XmlNode innerNode in childNode.ChildNodes)
                        {
                            if (innerNode.Name.ToLower() == "header1")
                            {
                                repSettings.Header1 = ReadHeaderSection(innerNode);
                            }

                            if (innerNode.Name.ToLower() == "header2")
                            {
                                repSettings.Header2 = ReadHeaderSection(innerNode);
                            }
                        }
                    }

                    if (childNode.Name.ToLower() == "footers")
                    {
                        // Only footer1 and footer2 are read inside <footers>; a repeated footer1
                        // replaces the earlier one.
                        foreach (XmlNode innerNode in childNode.ChildNodes)
                        {
                            if (innerNode.Name.ToLower() == "footer1")
                            {
                                repSettings.Footer1 = ReadFooterSection(innerNode);
                            }

                            if (innerNode.Name.ToLower() == "footer2")
                            {
                                repSettings.Footer2 = ReadFooterSection(innerNode);
                            }
                        }
                    }

                    // Builds a fresh list for each <pages> element and assigns it at the end. A
                    // second <pages> element therefore replaces the first rather than adding to
                    // it.
                    if (childNode.Name.ToLower() == "pages")
                    {
                        List<PageSetting> pageSettings = new List<PageSetting>();

                        // Every child node of <pages> becomes a PageSetting, whatever its name. A
                        // comment node has no Attributes collection (XmlNode.Attributes is null
                        // for non-elements), so it yields a PageSetting with all values left at
                        // their defaults.
                        foreach (XmlNode pageNode in childNode.ChildNodes)
                        {
                            PageSetting pageSetting = new PageSetting();

                            if (pageNode.Attributes != null)
                            {
                                pageSetting.LeftMargin = Convert.ToInt32(pageNode.Attributes["lmargin"]?.Value);
                                pageSetting.TopMargin = Convert.ToInt32(pageNode.Attributes["tmargin"]?.Value);
                                pageSetting.RightMargin = Convert.ToInt32(pageNode.Attributes["rmargin"]?.Value);
                                pageSetting.BottomMargin = Convert.ToInt32(pageNode.Attributes["bmargin"]?.Value);
                                pageSetting.SpaceBetweenItems = Convert.ToInt32(pageNode.Attributes["spacebetweenitems"]?.Value);
                                // Convert.ToBoolean accepts "true" or "false" in any letter case;
                                // a missing attribute gives false, and text such as "yes" throws
                                // FormatException.
                                pageSetting.IsLandscape = Convert.ToBoolean(pageNode.Attributes["islandscape"]?.Value);
                                pageSetting.Order = Convert.ToInt32(pageNode.Attributes["order"]?.Value);
                            }

                            // Only <contentitems> children are read. If a page holds more than
                            // one, each assignment replaces PageItems, so the last one wins; with
                            // none, PageItems keeps whatever PageSetting starts with.
                            foreach (XmlNode contentItemsNode in pageNode.ChildNodes.Cast<XmlNode>().Where(n => n.Name.ToLower() == "contentitems"))
                            {
                                // Each child node of <contentitems> becomes one PageItemSettings,
                                // kept in document order.
                                pageSetting.PageItems = contentItemsNode.ChildNodes.Cast<XmlNode>().Select(ReadContentItemSection).ToList();
                            }

                            pageSettings.Add(pageSetting);
                        }

                        repSettings.Pages = pageSettings;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the cover page. A missing isvisible attribute leaves IsVisible false. The template
        /// is kept as the raw markup inside &lt;template&gt;; for example, &lt;template&gt;&lt;Grid
        /// /&gt;&lt;/template&gt; gives "&lt;Grid /&gt;".
        /// </summary>
        private static CoverPageSettings ReadCoverPageSection(XmlNode node)
        {
            CoverPageSettings coverPageSettings = new CoverPageSettings();

            if (node.Attributes != null)
            {
                coverPageSettings.IsVisible = node.Attributes["isvisible"] != null && Convert.ToBoolean(node.Attributes["isvisible"].Value);
            }

            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name.ToLower() == "data")
                {
                    // The ?. chain leaves MethodName null when <data> has no methodname attribute
                    // instead of throwing.
                    coverPageSettings.MethodName = childNode.Attributes?["methodname"]?.Value;
                }

                if (childNode.Name.ToLower() == "template")
                {
                    coverPageSettings.Template = childNode.InnerXml;
                }
            }

            return coverPageSettings;
        }

        /// <summary>
        /// A header is a height plus an optional method name and template. A missing height
        /// converts to 0, and when &lt;data&gt; or &lt;template&gt; repeats, the last one wins.
        /// </summary>
        private static HeaderSettings ReadHeaderSection(XmlNode node)
        {
            HeaderSettings header = new HeaderSettings
            {
                Height = Convert.ToInt32(node.Attributes?["height"]?.Value)
            };

            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name.ToLower() == "data")
                {
                    header.MethodName = childNode.Attributes?["methodname"]?.Value;
                }

                if (childNode.Name.ToLower() == "template")
                {
                    header.Template = childNode.InnerXml;
                }
            }

            return header;
        }

        /// <summary>
        /// Reads a footer the same way as ReadHeaderSection: height attribute, methodname from
        /// &lt;data&gt;, raw inner markup of &lt;template&gt;.
        /// </summary>
        private static FooterSettings ReadFooterSection(XmlNode node)
        {
            FooterSettings footer = new FooterSettings
            {
                Height = Convert.ToInt32(node.Attributes?["height"]?.Value)
            };

            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name.ToLower() == "data")
                {
                    footer.MethodName = childNode.Attributes?["methodname"]?.Value;
                }

                if (childNode.Name.ToLower() == "template")
                {
                    footer.Template = childNode.InnerXml;
                }
            }

            return footer;
        }

        /// <summary>
        /// Maps one content item element. Missing numeric attributes become 0, and missing booleans
        /// become false. Order stays a string here, while page Order is converted to int.
        /// </summary>
        private static PageItemSettings ReadContentItemSection(XmlNode node)
        {
            PageItemSettings contentItemSettings = new PageItemSettings();

            if (node.Attributes != null)
            {
                contentItemSettings.Title = node.Attributes["title"]?.Value;
                contentItemSettings.TitleAlignment = node.Attributes["titlealignment"]?.Value;
                contentItemSettings.TitleFontSize = Convert.ToInt32(node.Attributes["titlefontsize"]?.Value);
                contentItemSettings.TitleHeight = Convert.ToInt32(node.Attributes["titleheight"]?.Value);
                contentItemSettings.Order = node.Attributes["order"]?.Value;
                contentItemSettings.PageBreakBefore = Convert.ToBoolean(node.Attributes?["pagebreakbefore"]?.Value);
            }

            // Child elements named data, header, footer and row are recognised; repeats overwrite
            // earlier values.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name.ToLower() == "data")
                {
                    contentItemSettings.MethodName = childNode.Attributes?["methodname"]?.Value;
                    contentItemSettings.OneItemPerPage = Convert.ToBoolean(childNode.Attributes?["oneitemperpage"]?.Value);
                }

                if (childNode.Name.ToLower() == "header")
                {
                    contentItemSettings.HeaderHeight = Convert.ToInt32(childNode.Attributes?["height"]?.Value);

                    if (childNode.HasChildNodes)
                    {
                        // Unlike the cover page and the header and footer sections, the template
                        // here is the inner markup of the first child. The wrapper element's own
                        // tag is dropped: <header height="20"><template><TextBlock
                        // /></template></header> gives HeaderTemplate "<TextBlock />" and
                        // HeaderHeight 20.
                        contentItemSettings.HeaderTemplate = childNode.ChildNodes[0].InnerXml;
                    }
                }

                if (childNode.Name.ToLower() == "footer")
                {
                    contentItemSettings.FooterHeight = Convert.ToInt32(childNode.Attributes?["height"]?.Value);

                    if (childNode.HasChildNodes)
                    {
                        contentItemSettings.FooterTemplate = childNode.ChildNodes[0].InnerXml;
                    }
                }

                // Row height and template follow the same first-child rule as the item's header
                // and footer.
                if (childNode.Name.ToLower() == "row")
                {
                    contentItemSettings.RowHeight = Convert.ToInt32(childNode.Attributes?["height"]?.Value);

                    if (childNode.HasChildNodes)
                    {
                        contentItemSettings.RowTemplate = childNode.ChildNodes[0].InnerXml;
                    }
                }
            }

            return contentItemSettings;
        }

        /// <summary>
        /// Builds the cover page model for a tournament, optionally titled after one of its
        /// structures. An id that does not parse as a GUID gives null.
        /// </summary>
        public static CoverPageModel GetCoverPageModel(object tournamentid, object structureId)
        {
            if (GlobalHelper.IsGuid(tournamentid.ToString(), out Guid id))
            {
                var model = TournamentService.GetTournamentWithStructures(id);

                var tournamentTitle = model.Name;

                // The structure name replaces the tournament name only when structureId parses and
                // matches a structure of this tournament. An unknown id falls back to the
                // tournament name through the ?? operator.
                if (structureId != null && GlobalHelper.IsGuid(structureId.ToString(), out Guid restoredStructureId))
                {
                    tournamentTitle = model.TournamentStructures.FirstOrDefault(S => S.Id == restoredStructureId)?.Name ?? model.Name;
                }

                // The logo is embedded as a 200 by 200 ImageEx element string, with the stored
                // base64 text placed in its Base64 attribute.
                var imgTemp = $"<controls:ImageEx Width=\"200\" Height=\"200\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Center\" Base64=\"{model?.Logo}\" />";

                if (model != null)
                {
                    // Region stands in only when City is null or empty.
                    var city = string.IsNullOrEmpty(model.City) ? model.Region : model.City;
                    
                    // Double quotes are removed from the city and replaced by apostrophes in the
                    // organizer and title. For example, a city of ab"c with a start year Y gives
                    // CityDate "ABC, Y".
                    return new CoverPageModel{ CityDate = $"{city.Replace("\"", "").ToUpper()}, {model.StartDate.Year}", Logo = imgTemp, Organizer = model.Organizer.Replace("\"", "'"), TournamentTitle = tournamentTitle.Replace("\"", "'").ToUpper() };
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Returns the weighing protocol rows from ReportService for the tournament, narrowed by
        /// the structure id when one is given.
        /// </summary>
        public static List<CategoryWeightingProtocolModel> GetWeightingProtocolModels(object tournamentId, object structureId)
        {
            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            // The result of IsGuid is ignored here. Only its out value is used, so a null or
            // malformed structureId passes on whatever IsGuid leaves in curStructureId.
            GlobalHelper.IsGuid(structureId?.ToString(), out Guid curStructureId);

            return ReportService.GetWeightingProtocolInfo(id, curStructureId, "ru");
        }

        /// <summary>
        /// Builds the page header model: city, address, date, upper-case title and a smaller logo.
        /// It picks the title the same way as GetCoverPageModel.
        /// </summary>
        public static MainHeaderModel GetMainHeaderModel(object tournamentid, object structureId = null)
        {
            if (!GlobalHelper.IsGuid(tournamentid.ToString(), out Guid id))
            {
                return null;
            }

            var model = TournamentService.GetTournamentWithStructures(id);

            var tournamentTitle = model.Name;

            if (structureId != null && GlobalHelper.IsGuid(structureId.ToString(), out Guid restoredStructureId))
            {
                tournamentTitle = model.TournamentStructures.FirstOrDefault(S => S.Id == restoredStructureId)?.Name ?? model.Name;
            }

            // With no logo, Logo is an empty string, so no image element reaches the header
            // template.
            var imgTemp = !string.IsNullOrWhiteSpace(model?.Logo) ? $"<controls:ImageEx Width=\"70\" Height=\"70\" VerticalAlignment=\"Top\" HorizontalAlignment=\"Center\" Base64=\"{model?.Logo}\" />"
                : string.Empty;

            if (model != null)
            {
                var city = string.IsNullOrEmpty(model.City) ? model.Region : model.City;

                // City and Title are stripped of double quotes and trimmed. Address may be null,
                // and the ?. operator keeps it null instead of throwing.
                return new MainHeaderModel
                {
                    City = city.Replace("\"", "").Trim(),
                    Address = model.Address?.Replace("\"", "'").Trim(),
                    Date = model.TournamentDate,
                    Title = tournamentTitle.Replace("\"", "'").ToUpper().Trim(),
                    Logo = imgTemp
                };
            }

            return null;
        }

        /// <summary>
        /// Returns the signature block for the tournament. When DisplaySignaturesAndStamp is false,
        /// both judge signatures and the stamp are blanked to empty strings, so templates bound to
        /// them render nothing.
        /// </summary>
        public static ReportSignsModel GetReportSignsModel(object tournamentId, object structureId = null)
        {
            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            var reportSignModel = ReportService.GetReportSignModel(id, "ru");

            if (!reportSignModel.DisplaySignaturesAndStamp)
            {
                reportSignModel.Judge1Signature = string.Empty;
                reportSignModel.Judge2Signature = string.Empty;
                reportSignModel.Stamp = string.Empty;
            }

            return reportSignModel;
        }

        /// <summary>
        /// Places-per-category rows for the tournament, with 4 passed as the third argument to
        /// ReportService.
        /// </summary>
        public static List<PlacesInCategoryModel> GetPlacesInCategoriesModels(object tournamentId, object structureId = null)
        {
            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            GlobalHelper.IsGuid(structureId?.ToString(), out Guid curStructureId);

            return ReportService.GetPlacesInCategoriesModels(id, curStructureId, 4, "ru");
        }

        /// <summary>
        /// Differs from GetPlacesInCategoriesModels only in passing int.MaxValue as the third
        /// argument.
        /// </summary>
        public static List<PlacesInCategoryModel> GetFullPlacesInCategoriesModels(object tournamentId, object structureId = null)
        {
            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            GlobalHelper.IsGuid(structureId?.ToString(), out Guid curStructureId);

            return ReportService.GetPlacesInCategoriesModels(id, curStructureId, int.MaxValue, "ru");
        }

        /// <summary>
        /// Same call shape as GetFullPlacesInCategoriesModels, but for pattern categories.
        /// </summary>
        public static List<PlacesInCategoryModel> GetFullPlacesInPatternCategoriesModels(object tournamentId, object structureId = null)
        {
            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            GlobalHelper.IsGuid(structureId?.ToString(), out Guid curStructureId);

            return ReportService.GetPlacesInPatternCategoriesModels(id, curStructureId, int.MaxValue, "ru");
        }

        /// <summary>
        /// Team final protocol rows from ReportService, narrowed by structure when one is given.
        /// </summary>
        public static List<TeamsFinalProtocolModel> GetTeamsFinalProtocolModels(object tournamentId, object structureId = null)
        {
            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            GlobalHelper.IsGuid(structureId?.ToString(), out Guid curStructureId);

            return ReportService.GetTeamsFinalProtocolModels(id, curStructureId);
        }

        /// <summary>
        /// The model is created before the id check, but an invalid tournament id still returns
        /// null rather than an empty model.
        /// </summary>
        public static TournamentTeamsModel GetTournamentTeamsModel(object tournamentId, object structureId = null)
        {
            TournamentTeamsModel tournamentTeamsModel = new TournamentTeamsModel();

            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            GlobalHelper.IsGuid(structureId?.ToString(), out Guid curStructureId);

            // Teams are sorted by ShortName and numbered from 1 by position. For example, short
            // names "B" and "A" give A = 1 and B = 2. Counts come from TeamMembers: Sportsmen adds
            // up every member's sportsmen, so members with 3 and 2 give 5. Coaches and Jury count
            // members holding the Coach or Judge status.
            tournamentTeamsModel.Teams = TeamService.GetTournamentTeams(id, curStructureId)
                .OrderBy(c => c.ShortName)
                .Select((p, i) => new TournamentTeamModel
                {
                    Number = i + 1,
                    Team = p.ShortName.Replace("\"", "'"),
                    Region = GlobalHelper.GetCity(p.City),
                    Sportsmen = p.TeamMembers.Sum(s => s.Sportsmen.Count),
                    Coaches = p.TeamMembers.Count(c => c.Statuses.Contains(MemberStatus.Coach)),
                    Jury = p.TeamMembers.Count(c => c.Statuses.Contains(MemberStatus.Judge)),
                    Allowed = p.TeamMembers.Sum(s => s.Sportsmen.Count(t => t.TournamentFormatAssessments.Any(f => f.IsActive && f.Confirmed)))
                }).ToList();

            return tournamentTeamsModel;
        }

        /// <summary>
        /// Staff rows are sorted by MainRoleOrder and numbered from 1 in that order. The full name
        /// is assembled by GlobalHelper from the three name parts.
        /// </summary>
        public static TournamentJuryModel GetTournamentJuryModel(object tournamentId, object structureId = null)
        {
            TournamentJuryModel tournamentJuryModel = new TournamentJuryModel();

            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            GlobalHelper.IsGuid(structureId?.ToString(), out Guid curStructureId);

            tournamentJuryModel.Jury = ReportService.GetTournamentStaff(id, curStructureId, "ru").OrderBy(c => c.MainRoleOrder).Select((t, i) =>
                new JuryModel
                {
                    Number = i + 1,
                    FullName = GlobalHelper.GetFullName(t.FirstName, t.MiddleName, t.LastName),
                    ExtraInfo = t.ExtraInfo,
                    City = t.City,
                    Roles = t.RolesToString
                }).ToList();

            return tournamentJuryModel;
        }

        /// <summary>
        /// Returns every person ReportService lists for the tournament, materialised into a list.
        /// </summary>
        public static TournamentProtocolModel GetTournamentProtocolModel(object tournamentId, object structureId = null)
        {
            TournamentProtocolModel protocolModel = new TournamentProtocolModel();

            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            protocolModel.People = ReportService.GetTournamentPeople(id, "ru").ToList();

            return protocolModel;
        }

        /// <summary>
        /// The ring variants differ only in the area number they pass: 1 for the first ring up to 5
        /// for the fifth.
        /// </summary>
        public static List<BracketsModel> GetTournamentBracketsFirstRingModel(object tournamentId, object structureId = null)
        {
            return GetTournamentBracketsModelByArea(tournamentId, structureId, 1);
        }

        public static List<BracketsModel> GetTournamentBracketsSecondRingModel(object tournamentId, object structureId = null)
        {
            return GetTournamentBracketsModelByArea(tournamentId, structureId, 2);
        }

        public static List<BracketsModel> GetTournamentBracketsThirdRingModel(object tournamentId, object structureId = null)
        {
            return GetTournamentBracketsModelByArea(tournamentId, structureId, 3);
        }

        public static List<BracketsModel> GetTournamentBracketsForthRingModel(object tournamentId, object structureId = null)
        {
            return GetTournamentBracketsModelByArea(tournamentId, structureId, 4);
        }

        public static List<BracketsModel> GetTournamentBracketsFifthRingModel(object tournamentId, object structureId = null)
        {
            return GetTournamentBracketsModelByArea(tournamentId, structureId, 5);
        }

        /// <summary>
        /// Passing no area means categories from all areas are included.
        /// </summary>
        public static List<BracketsModel> GetTournamentBracketsModel(object tournamentId, object structureId = null)
        {
            return GetTournamentBracketsModelByArea(tournamentId, structureId);
        }
        /// <summary>
        /// Same as GetTournamentBracketsModel, but passes showPairsOrder as false to the bracket
        /// visualiser.
        /// </summary>
        public static List<BracketsModel> GetTournamentBracketsModelForFinalReport(object tournamentId, object structureId = null)
        {
            return GetTournamentBracketsModelByArea(tournamentId, structureId, null, false);
        }
        /// <summary>
        /// Builds one BracketsModel holding a bracket entry per round-robin category and one entry
        /// per sheet for other schemas. Categories come from the active categories of the
        /// tournament, optionally narrowed by area and by structure.
        /// </summary>
        private static List<BracketsModel> GetTournamentBracketsModelByArea(object tournamentId, object structureId = null, int? area = null, bool showPairsOrder = true)
        {
            List<BracketsModel> result = new List<BracketsModel>();

            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            GlobalHelper.IsGuid(structureId?.ToString(), out Guid curStructureId);

            Tournament tournament = TournamentService.GetTournament(id);

            IEnumerable<TournamentCategory> categories;

            // A null area skips the area filter, while any value keeps only categories whose Area
            // equals it.
            if (area == null)
            {
                categories = TournamentService.GetActiveTournamentCategories(id);
            }
            else
            {
                categories = TournamentService.GetActiveTournamentCategories(id).Where(c => c.Area == area.Value);
            }

            // Only a non-empty structure id that resolves to a structure narrows the list.
            // Categories are kept when their whole age range fits inside the structure's range:
            // with a structure of 12 to 15, a 12 to 13 category stays and a 14 to 17 category is
            // dropped.
            if (curStructureId != Guid.Empty)
            {

                var structure = TournamentService.GetTournamentStructure(curStructureId);

                if (structure != null)
                {
                    categories = categories.Where(c => c.MinAge >= structure.MinAge && c.MaxAge <= structure.MaxAge);
                }
            }

            // Sorts by MaxAge, then MaxWeight, then Gender descending, then display name. ToList
            // runs the deferred filters and sort once, before the loop reads the sequence.
            categories = categories
                .OrderBy(r => r.MaxAge)
                .ThenBy(r => r.MaxWeight)
                .ThenByDescending(r => r.Gender)
                .ThenBy(r => r.DisplayName(tournament.YearBasedAge, tournament.StartDate.Year))
                .ToList();

            BracketsModel brackettsModel = new BracketsModel();

            // order counts categories, not entries. Every sheet of one category shares the same
            // Order value.
            int order = 0;

            foreach (var category in categories)
            {
                var bracketModel = new BracketModel
                {
                    Order = order + 1,
                    Category = category.DisplayName(tournament.YearBasedAge, tournament.StartDate.Year),
                    SportsmenCount = category.PeopleCount,
                    Letter = ((char)(64 + category.Area)).ToString().ToUpper()
                };

                // A round-robin category is drawn as a single visual, so it adds exactly one entry
                // and advances order by one.
                if (category.BracketsInfo.ExecutionSchema == ExecutionSchema.RoundRobin)
                {
                    bracketModel.CategoryBracket = XamlBracketsVisializer.VisualizeRoundRobinBrackets(category.BracketsInfo, tournament.AllAreasContiniousOrder, category.Area, tournament.UseAreaLetter, showPairsOrder);
                    bracketModel.Category = category.DisplayName(tournament.YearBasedAge, tournament.StartDate.Year);
                    brackettsModel.Brackets.Add(bracketModel);
                    order++;
                }
                else
                {
                    // For other schemas the visualiser returns a list of sheets. The fourth
                    // argument is true for every schema except SingleEliminationOneThirdPlace, and
                    // the last argument is false here but true in the pattern version.
                    var populatedBrackets = XamlBracketsVisializer.GetPopulatedBrackets(category.BracketsInfo, tournament.AllAreasContiniousOrder, true, category.BracketsInfo.ExecutionSchema != ExecutionSchema.SingleEliminationOneThirdPlace, category.Area, tournament.UseAreaLetter, showPairsOrder, false);

                    for (int i = 0; i < populatedBrackets.Count; i++)
                    {
                        var bracket = populatedBrackets[i];

                        // Each sheet gets its own BracketModel, replacing the one built before the
                        // schema check.
                        bracketModel = new BracketModel
                        {
                            Order = order + 1,
                            Category = category.DisplayName(tournament.YearBasedAge, tournament.StartDate.Year),
                            SportsmenCount = category.PeopleCount,
                            CategoryBracket = bracket,
                            Letter = ((char)(64 + category.Area)).ToString().ToUpper()
                        };


                        // The sheet suffix is added only when there are several sheets. Three
                        // sheets give " (лист 1 из 3)", " (лист 2 из 3)" and " (лист 3 из 3)"; a
                        // single sheet gets no suffix.
                        if (populatedBrackets.Count > 1)
                        {
                            bracketModel.ExtraInfo = $" (лист {i + 1} из {populatedBrackets.Count})";
                        }

                        brackettsModel.Brackets.Add(bracketModel);
                    }

                    // Incremented once after all sheets, so the next category's entries get the
                    // next Order.
                    order++;
                }
            }

            // The result list always holds exactly one BracketsModel, even when no category
            // matched, unless the tournament id was invalid.
            result.Add(brackettsModel);

            return result;
        }

        /// <summary>
        /// Pattern ring variants pass areas 1 to 5 to GetPatternTournamentBracketsModelByArea.
        /// </summary>
        public static List<BracketsModel> GetPatternTournamentBracketsFirstRingModel(object tournamentId, object structureId = null)
        {
            return GetPatternTournamentBracketsModelByArea(tournamentId, structureId, 1);
        }

        public static List<BracketsModel> GetPatternTournamentBracketsSecondRingModel(object tournamentId, object structureId = null)
        {
            return GetPatternTournamentBracketsModelByArea(tournamentId, structureId, 2);
        }

        public static List<BracketsModel> GetPatternTournamentBracketsThirdRingModel(object tournamentId, object structureId = null)
        {
            return GetPatternTournamentBracketsModelByArea(tournamentId, structureId, 3);
        }

        public static List<BracketsModel> GetPatternTournamentBracketsForthRingModel(object tournamentId, object structureId = null)
        {
            return GetPatternTournamentBracketsModelByArea(tournamentId, structureId, 4);
        }

        public static List<BracketsModel> GetPatternTournamentBracketsFifthRingModel(object tournamentId, object structureId = null)
        {
            return GetPatternTournamentBracketsModelByArea(tournamentId, structureId, 5);
        }

        public static List<BracketsModel> GetPatternTournamentBracketsModel(object tournamentId, object structureId = null)
        {
            return GetPatternTournamentBracketsModelByArea(tournamentId, structureId);
        }

        /// <summary>
        /// Final-report variant for pattern categories: no area filter, and showPairsOrder is
        /// false.
        /// </summary>
        public static List<BracketsModel> GetPatternTournamentBracketsModelForFinalReport(object tournamentId, object structureId = null)
        {
            return GetPatternTournamentBracketsModelByArea(tournamentId, structureId, null, false);
        }
        /// <summary>
        /// Mirrors GetTournamentBracketsModelByArea for PatternCategory. The differences are the
        /// category source, sorting by ExtraInfo in place of MaxWeight, and passing true as the
        /// last argument to GetPopulatedBrackets.
        /// </summary>
        private static List<BracketsModel> GetPatternTournamentBracketsModelByArea(object tournamentId, object structureId = null, int? area = null, bool showPairsOrder = true)
        {
            List<BracketsModel> result = new List<BracketsModel>();

            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            GlobalHelper.IsGuid(structureId?.ToString(), out Guid curStructureId);

            Tournament tournament = TournamentService.GetTournament(id);

            IEnumerable<PatternCategory> categories;

            if (area == null)
            {
                categories = TournamentService.GetActiveTournamentPatternCategories(id);
            }
            else
            {
                categories = TournamentService.GetActiveTournamentPatternCategories(id).Where(c => c.Area == area.Value);
            }

            // The structure age filter works the same as for weight categories: a category's age
            // range must lie within the structure's.
            if (curStructureId != Guid.Empty)
            {
                var structure = TournamentService.GetTournamentStructure(curStructureId);

                if (structure != null)
                {
                    categories = categories.Where(c => c.MinAge >= structure.MinAge && c.MaxAge <= structure.MaxAge);
                }
            }

            // Ties on MaxAge are broken by ExtraInfo, then by Gender descending, then by display
            // name.
            categories = categories
                .OrderBy(r => r.MaxAge)
                .ThenBy(r => r.ExtraInfo)
                .ThenByDescending(r => r.Gender)
                .ThenBy(r => r.DisplayName(tournament.YearBasedAge, tournament.StartDate.Year))
                .ToList();

            BracketsModel brackettsModel = new BracketsModel();

            int order = 0;

            foreach (PatternCategory category in categories)
            {
                var bracketModel = new BracketModel
                {
                    Order = order + 1,
                    Category = category.DisplayName(tournament.YearBasedAge, tournament.StartDate.Year),
                    SportsmenCount = category.PeopleCount,
                    Letter = ((char)(64 + category.Area)).ToString().ToUpper()
                };

                if (category.BracketsInfo.ExecutionSchema == ExecutionSchema.RoundRobin)
                {
                    bracketModel.CategoryBracket = XamlBracketsVisializer.VisualizeRoundRobinBrackets(category.BracketsInfo, tournament.AllAreasContiniousOrder, category.Area, tournament.UseAreaLetter, showPairsOrder);
                    bracketModel.Category = category.DisplayName(tournament.YearBasedAge, tournament.StartDate.Year);
                    brackettsModel.Brackets.Add(bracketModel);
                    order++;
                }
                else
                {
                    // The fourth argument is false only for SingleEliminationOneThirdPlace, the
                    // same rule as in the weight-category version.
                    var populatedBrackets = XamlBracketsVisializer.GetPopulatedBrackets(category.BracketsInfo, tournament.AllAreasContiniousOrder, true,
                        category.BracketsInfo.ExecutionSchema != ExecutionSchema.SingleEliminationOneThirdPlace, category.Area, tournament.UseAreaLetter, showPairsOrder, true);

                    for (int i = 0; i < populatedBrackets.Count; i++)
                    {
                        var bracket = populatedBrackets[i];

                        bracketModel = new BracketModel
                        {
                            Order = order + 1,
                            Category = category.DisplayName(tournament.YearBasedAge, tournament.StartDate.Year),
                            SportsmenCount = category.PeopleCount,
                            CategoryBracket = bracket,
                            Letter = ((char)(64 + category.Area)).ToString().ToUpper()
                        };

                        // A category split across several sheets gets the same "sheet i of n"
                        // suffix as in GetTournamentBracketsModelByArea.
                        if (populatedBrackets.Count > 1)
                        {
                            bracketModel.ExtraInfo = $" (лист {i + 1} из {populatedBrackets.Count})";
                        }

                        brackettsModel.Brackets.Add(bracketModel);
                    }

                    order++;
                }
            }

            result.Add(brackettsModel);

            return result;
        }

        /// <summary>
        /// Builds the team standings. Medal weights start at 10, 5 and 1 and are replaced by the
        /// converted arguments.
        /// </summary>
        public static TeamsResultModel GetTeamsResultModel(object tournamentId, object structureId, object goldFactor, object silverFactor, object bronzeFactor)
        {
            TeamsResultModel teamsResultModel = new TeamsResultModel();

            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            GlobalHelper.IsGuid(structureId?.ToString(), out Guid curStructureId);

            int curGoldFactor = 10;
            int curSilverFactor = 5;
            int curBronzeFactor = 1;

            // Conversions run in order and stop at the first failure, leaving the remaining
            // factors at their defaults. For example, gold "20" and silver "x" give 20, 5 and 1. A
            // null factor does not throw; Convert.ToInt32 turns it into 0.
            try
            {
                curGoldFactor = Convert.ToInt32(goldFactor);
                curSilverFactor = Convert.ToInt32(silverFactor);
                curBronzeFactor = Convert.ToInt32(bronzeFactor);
            }
            catch
            {
            }

            // Double quotes in team names become apostrophes; the other fields are copied from
            // ReportService unchanged.
            teamsResultModel.Teams = ReportService.GetTournamentTeamsResults(id, curStructureId, curGoldFactor, curSilverFactor, curBronzeFactor, "ru")
                .Select(t => new TeamResultModel
                {
                    Place = t.Place,
                    Team = t.TeamName.Replace('"', '\''),
                    Gold = t.FirstPlaces,
                    Silver = t.SecondPlaces,
                    Bronze = t.ThirdPlaces,
                    Total = t.Total,
                    Rank = t.Rank
                }).ToList();

            return teamsResultModel;
        }

        /// <summary>
        /// Coach rating follows the same rules as GetTeamsResultModel: default weights 10, 5 and 1,
        /// partial conversion on failure, and null converting to 0.
        /// </summary>
        public static CoachesRatingModel GetCoachesRatingModel(object tournamentId, object structureId, object goldFactor, object silverFactor, object bronzeFactor)
        {
            CoachesRatingModel coachesRatingModel = new CoachesRatingModel();

            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            GlobalHelper.IsGuid(structureId?.ToString(), out Guid curStructureId);

            int curGoldFactor = 10;
            int curSilverFactor = 5;
            int curBronzeFactor = 1;

            try
            {
                curGoldFactor = Convert.ToInt32(goldFactor);
                curSilverFactor = Convert.ToInt32(silverFactor);
                curBronzeFactor = Convert.ToInt32(bronzeFactor);
            }
            catch
            {
            }

            // Each coach row keeps the order ReportService returns; only the team name is altered,
            // with quotes swapped for apostrophes.
            coachesRatingModel.Coaches = ReportService.GetTournamentCoachesRating(id, curStructureId, curGoldFactor, curSilverFactor, curBronzeFactor, "ru")
                .Select(t => new CoachRatingModel
                {
                    Place = t.Place,
                    Fio = t.Fio,
                    Team = t.TeamName.Replace('"', '\''),
                    Gold = t.FirstPlaces,
                    Silver = t.SecondPlaces,
                    Bronze = t.ThirdPlaces,
                    Total = t.Total,
                    Rank = t.Rank
                }).ToList();

            return coachesRatingModel;
        }

        /// <summary>
        /// Collects the bout order for one area: pairs of every category with more than one person,
        /// grouped by round. The round flags then choose which rounds are kept.
        /// </summary>
        public static AreaCategoriesModel GetFightProtocolModel(object tournamentId, object structureId, object area, object r32, object r16, object r8, object r4, object r2, object rExtra, object r1, object categoryId)
        {
            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            // Defaults are area 1, every round kind switched on, and no category filter.
            int lArea = 1;
            bool lR32 = true;
            bool lR16 = true;
            bool lR8 = true;
            bool lR4 = true;
            bool lR2 = true;
            bool lRExtra = true;
            bool lR1 = true;
            Guid lCategoryId = Guid.Empty;

            // One failed conversion stops the rest, which keep their defaults. A null flag does
            // not keep the default true: Convert.ToBoolean turns null into false, so that round
            // kind is switched off.
            try
            {
                lArea = Convert.ToInt32(area);
                lR32 = Convert.ToBoolean(r32);
                lR16 = Convert.ToBoolean(r16);
                lR8 = Convert.ToBoolean(r8);
                lR4 = Convert.ToBoolean(r4);
                lR2 = Convert.ToBoolean(r2);
                lRExtra = Convert.ToBoolean(rExtra);
                lR1 = Convert.ToBoolean(r1);
                if (categoryId != null)
                {

                    // Malformed category text throws FormatException, which is caught, so the id
                    // stays Guid.Empty and all categories of the area are used.
                    lCategoryId = new Guid(categoryId.ToString());
                }
            }
            catch
            {
            }

            Tournament tournament = TournamentService.GetTournament(id);

            // Letter is derived from the area number, so area 2 gives "B".
            AreaCategoriesModel areaModel = new AreaCategoriesModel
            {
                Area = lArea,
                Letter = ((char)(64 + lArea)).ToString().ToUpper(),
                UseLetterInPairsOrder = tournament.UseAreaLetter
            };

            List<CategoriesPairOrdersModel> returnResult = new List<CategoriesPairOrdersModel>();

            // One dictionary is reused for every category, keyed by round depth and cleared at the
            // start of each loop pass.
            Dictionary<int, List<TournamentPair>> nodes = new Dictionary<int, List<TournamentPair>>();

            IEnumerable<TournamentCategory> categories;

            // A non-empty category id narrows the area's categories to that single category.
            if (lCategoryId != Guid.Empty)
            {
                categories = TournamentService.GetTournamentCategoriesForArea(id, lArea).Where(c => c.Id == lCategoryId);
            }
            else
            {
                categories = TournamentService.GetTournamentCategoriesForArea(id, lArea);
            }

            // Categories with 0 or 1 person are skipped, since no bout can be drawn. The sort keys
            // match the bracket reports, with Area and GroupLetter added as final tie-breakers; a
            // null GroupLetter sorts as an empty string.
            foreach (TournamentCategory category in categories
                    .Where(c => c.PeopleCount > 1)
                    .OrderBy(r => r.MaxAge)
                    .ThenBy(r => r.MaxWeight)
                    .ThenByDescending(r => (byte)r.Gender)
                    .ThenBy(r => r.DisplayName(tournament.YearBasedAge, tournament.StartDate.Year))
                    .ThenBy(r => r.Area)
                    .ThenBy(r => r.GroupLetter ?? string.Empty)
                    .ToList())
            {
                var hasTwoThirdPlaces = category.BracketsInfo.ExecutionSchema == ExecutionSchema.SingleEliminationTwoThirdPlaces;
                // Clearing keeps the previous category's rounds from being emitted again under
                // this category.
                nodes.Clear();

                if (category.BracketsInfo.ExecutionSchema == ExecutionSchema.RoundRobin)
                {
                    // Round-robin rounds are keyed as round minus 1. Rounds 1, 2 and 3 land under
                    // keys 0, 1 and 2, and GetNewPairsOrders later shows keys 2, 1 and 0 as
                    // circles 1, 2 and 3. Distinct keeps Dictionary.Add from meeting a duplicate
                    // key.
                    foreach (int round in category.BracketsInfo.RoundRobin.Rounds.OrderByDescending(p => p.Round).Select(p => p.Round).Distinct())
                    {
                        nodes.Add(round - 1, category.BracketsInfo.RoundRobin.Rounds.Where(r => r.Round == round).Select(p => p.Pair).ToList());
                    }
                }
                else
                {
                    // Elimination brackets are collected from the main bracket with -100 as the
                    // starting key, and extra rounds are then merged in.
                    BracketsHelper.CollectNodes(category.BracketsInfo.Main, -100, ref nodes);

                    CollectExternalRoundsNodes(nodes, category);
                }

                returnResult.AddRange(GetNewPairsOrders(nodes, category, category.People.ToArray(), hasTwoThirdPlaces, tournament.YearBasedAge, tournament.AllAreasContiniousOrder, tournament.UseAreaLetter, lArea, tournament.StartDate.Year));
            }

            var roundOrder = new List<CategoriesPairOrdersModel>();

            // Rounds are listed from the highest Round value down.
            roundOrder.AddRange(returnResult.Distinct().OrderByDescending(r => r.Round));

            // Round values map to flags: 5 to r32, 4 to r16, 3 to r8, 2 to r4, 1 or 0 to r2, and
            // -100 to r1. Values from -50 to -1 go to rExtra, so third-place bouts at -50 follow
            // rExtra. Only models whose Area equals the requested area are kept.
            areaModel.Pairs = roundOrder.Where(item =>
            {
                return item.Area == lArea && (
                 (lR32 && item.Round == 5) || (lR16 && item.Round == 4) || (lR8 && item.Round == 3) || (lR4 && item.Round == 2) || (lR2 && (item.Round == 1 || item.Round == 0)) || (lR1 && item.Round == -100) || (lRExtra && item.Round >= -50 && item.Round < 0)
                );
            }).ToList();

            return areaModel;
        }

        /// <summary>
        /// The Guid is checked as text and passed on; structureId does not reach the ReportService
        /// call.
        /// </summary>
        public static List<TeamSportsmenModel> GetTeamSportsmensModel(Guid id, object structureId)
        {
            if (!GlobalHelper.IsGuid(id.ToString(), out Guid tournamentId))
            {
                return null;
            }

            return ReportService.GetTeamSportsmensModel(tournamentId, "ru");
        }

        /// <summary>
        /// Returns team representatives for the tournament from ReportService.
        /// </summary>
        public static List<TeamRepresentitivesModel> GetTeamRepresentitivesModel(Guid id)
        {
            if (!GlobalHelper.IsGuid(id.ToString(), out Guid tournamentId))
            {
                return null;
            }

            return ReportService.GetTeamRepresentitivesModel(tournamentId, "ru");
        }

        /// <summary>
        /// The one-to-five-area variants differ only in the fixed area number they pass to
        /// GetCategoriesPairOrdersModel.
        /// </summary>
        public static AreaCategoriesModel GetCategoriesPairOrdersModelOneArea(object tournamentId, object structureId)
        {
            return GetCategoriesPairOrdersModel(tournamentId, 1);
        }

        public static AreaCategoriesModel GetCategoriesPairOrdersModelTwoAreas(object tournamentId, object structureId)
        {
            return GetCategoriesPairOrdersModel(tournamentId, 2);
        }

        public static AreaCategoriesModel GetCategoriesPairOrdersModelThreeAreas(object tournamentId, object structureId)
        {
            return GetCategoriesPairOrdersModel(tournamentId, 3);
        }

        public static AreaCategoriesModel GetCategoriesPairOrdersModelForAreas(object tournamentId, object structureId)
        {
            return GetCategoriesPairOrdersModel(tournamentId, 4);
        }

        public static AreaCategoriesModel GetCategoriesPairOrdersModelFiveAreas(object tournamentId, object structureId)
        {
            return GetCategoriesPairOrdersModel(tournamentId, 5);
        }

        /// <summary>
        /// Numbers the pairs of one area in a single sequence across categories and returns only
        /// rounds that still have an unfinished pair. Rounds from all categories are gathered and
        /// renumbered deepest first, so all early rounds come before semifinals and finals.
        /// </summary>
        public static AreaCategoriesModel GetCategoriesPairOrdersModel(object tournamentId, int area)
        {
            AreaCategoriesModel result = new AreaCategoriesModel
            {
                Area = area
            };

            if (!GlobalHelper.IsGuid(tournamentId.ToString(), out Guid id))
            {
                return null;
            }

            var tournament = TournamentService.GetTournament(id);

            // Rounds are grouped by each category's own Area, but only the group for the requested
            // area is emitted.
            Dictionary<int, List<Round>> rounds = new Dictionary<int, List<Round>>();

            // order rises once per round rather than per category. A category's rounds all get
            // smaller CategoryOrder values than those of any later category, which keeps the
            // category order among rounds of equal depth.
            int order = 1;

            foreach (TournamentCategory category in TournamentService.GetTournamentCategoriesForArea(id, area)
                .Where(c => c.PeopleCount > 1)
                .OrderBy(r => r.MaxAge)
                .ThenBy(r => r.MaxWeight)
                .ThenByDescending(r => (byte)r.Gender)
                .ThenBy(r => r.DisplayName(tournament.YearBasedAge, tournament.StartDate.Year))
                .ThenBy(r => r.Area)
                .ThenBy(r => r.GroupLetter ?? string.Empty)
                .ToList())
            {
                if (!rounds.ContainsKey(category.Area))
                {
                    rounds.Add(category.Area, new List<Round>());
                }

                Dictionary<int, List<TournamentPair>> nodes = new Dictionary<int, List<TournamentPair>>();

                // Fills nodes with the category's bracket pairs keyed by depth.
                BracketsHelper.CollectCategoryBracketNodes(category, nodes);

                // Drops rounds already stored for this category id, so the same category cannot be
                // counted twice.
                rounds[category.Area].RemoveAll(r => r.CategoryId == category.Id);

                foreach (var key in nodes.Keys.ToList())
                {
                    Round round = new Round
                    {
                        CategoryName = category.DisplayName(tournament.YearBasedAge, tournament.StartDate.Year) ?? string.Empty,
                        CategoryId = category.Id,
                        CategoryOrder = order,
                        CategoryGender = category.Gender,
                        CategoryMaxAge = category.MaxAge,
                        CategoryMaxWeight = category.MaxWeight,
                        Depth = key,
                        IsRoundRobin = category.BracketsInfo.ExecutionSchema == ExecutionSchema.RoundRobin,
                        Nodes = nodes[key].Where(n => n != null).Where(n => n.Left != null && n.Right != null).OrderBy(n => n.Order).Select(n => new Node
                        {
                            Name = n.NodeName,
                            IsEmpty = n.PersonId == Guid.Empty,
                            Order = n.Order,
                            PairId = n.Id,
                            LeftPersonId = n.Left.PersonId,
                            RightPersonId = n.Right.PersonId,
                            LeftOrder = n.Left.Order,
                            RightOrder = n.Right.Order,
                            Left = category.People.FirstOrDefault(p => p.Id == n.Left.PersonId),
                            Right = category.People.FirstOrDefault(p => p.Id == n.Right.PersonId)
                        }).ToList()
                    };

                    rounds[category.Area].Add(round);
                    order++;
                }

                int pairOrder = 1;
                Dictionary<Guid, Tuple<int, int>> semifinalOrders = new Dictionary<Guid, Tuple<int, int>>();

                // Every pass renumbers all rounds gathered so far for the area, so the pass after
                // the last category decides the final numbers. Example: two categories, each with
                // two depth-2 pairs and two depth-1 pairs, give cat1 depth 2 = 1,2; cat2 depth 2 =
                // 3,4; cat1 depth 1 = 5,6; cat2 depth 1 = 7,8. Depth -50 sorts before -100, and
                // both come last.
                List<Round> orderedRounds = rounds[category.Area].OrderByDescending(r => r.Depth).ThenBy(r => r.CategoryOrder).ToList();

                foreach (Round round in orderedRounds)
                {
                    foreach (Node node in round.Nodes)
                    {
                        node.Order = pairOrder;

                        pairOrder = pairOrder + 1;
                    }

                    // Marks the semifinal pair by its node names so the third-place bout (depth
                    // -50) of the same category can refer back to the semifinal orders.
                    if (round.Depth == 1 && round.Nodes.Count == 2 && round.Nodes[0].Name == "M0_1L" && round.Nodes[1].Name == "M0_1R")
                    {
                        semifinalOrders[round.CategoryId] = Tuple.Create(round.Nodes[0].Order, round.Nodes[1].Order);
                    }

                    // A single-node depth -50 round takes the left and right orders saved from the
                    // semifinal of its category. If no semifinal matched above, both stay 0.
                    if (round.Depth == -50 && round.Nodes.Count == 1)
                    {
                        // The descending depth sort puts depth 1 before depth -50, so the
                        // semifinal orders are stored before the third-place round reads them.
                        semifinalOrders.TryGetValue(round.CategoryId, out Tuple<int, int> orders);
                        round.Nodes[0].LeftOrder = orders?.Item1 ?? 0;
                        round.Nodes[0].RightOrder = orders?.Item2 ?? 0;
                    }
                }
            }
            List<CategoriesPairOrdersModel> roundOrder = new List<CategoriesPairOrdersModel>();

            // An area with no stored rounds yields an empty list, so result.Pairs ends up empty.
            foreach (var round in (rounds.ContainsKey(area) ? rounds[area] : new List<Round>()).OrderByDescending(r => r.Depth).ThenBy(r => r.CategoryOrder))
            {
                // For elimination rounds, roundNumber is the depth itself and is passed to every
                // PairModel of the round.
                int roundNumber = round.Depth;

                // Round-robin depths 2, 1 and 0 are shown as circles 1, 2 and 3; any other depth
                // keeps its own number.
                if (round.IsRoundRobin)
                {
                    if (round.Depth == 2)
                    {
                        roundNumber = 1;
                    }

                    if (round.Depth == 0)
                    {
                        roundNumber = 3;
                    }

                    if (round.Depth == 1)
                    {
                        roundNumber = 2;
                    }

                    round.RoundName = $"Круговая система (Круг № {roundNumber})";
                }
                else
                {
                    // -100 names the final, -50 the third-place bout, 1 the semifinal, and -49 to
                    // -1 the consolation bouts. Any other depth d is named 1/2^d: depth 3 gives
                    // "Поединки 1/8".
                    if (round.Depth == -100)
                    {
                        round.RoundName = "Финальный поединок";
                    }
                    else if (round.Depth == -50)
                    {
                        round.RoundName = "Поединок за 3-е место";
                    }
                    else if (round.Depth == 1)
                    {
                        round.RoundName = "Полуфинал";
                    }
                    else if (round.Depth < 0 && round.Depth > -50)
                    {
                        round.RoundName = "Утешительные поединки от финалистов/полуфиналистов";
                    }
                    else
                    {
                        round.RoundName = $"Поединки 1/{Math.Pow(2, round.Depth)}";
                    }
                }

                var roundModel = new CategoriesPairOrdersModel
                {
                    Area = result.Area,
                    CategoryName = round.CategoryName,
                    Round = round.Depth,
                    IsRoundRobin = round.IsRoundRobin,
                    RoundName = round.RoundName,
                    Pairs = round.Nodes.Where(r => r.IsEmpty).OrderBy(n => n.Order).Select(pair => new PairModel(pair.Order, pair.Left, pair.Right, pair.LeftOrder, pair.RightOrder, round.CategoryName, roundNumber, pair.PersonId, tournament.YearBasedAge, tournament.AllAreasContiniousOrder, tournament.UseAreaLetter, result.Area)).ToList()
                };

                roundOrder.Add(roundModel);
            }

            // A round is kept only when at least one of its pairs reports Finished as false; fully
            // finished rounds and empty rounds drop out.
            result.Pairs = roundOrder.Where(r => r.Pairs.Any(p => p.Finished == false)).ToList();

            return result;
        }

        /// <summary>
        /// For the two consolation schemas and SingleEliminationOneThirdPlace, adds the pairs of
        /// every extra round to nodes. Other schemas, or a null or empty ExtraRounds, leave nodes
        /// unchanged.
        /// </summary>
        private static void CollectExternalRoundsNodes(Dictionary<int, List<TournamentPair>> nodes,
            TournamentCategory category)
        {
            if (category.BracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromFinalists ||
                category.BracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromSemiFinalists ||
                category.BracketsInfo.ExecutionSchema == ExecutionSchema.SingleEliminationOneThirdPlace)
            {
                if (category.BracketsInfo.ExtraRounds != null && category.BracketsInfo.ExtraRounds.Count >= 1)
                {
                    foreach (var round in category.BracketsInfo.ExtraRounds)
                    {
                        // Each extra round is collected into its own dictionary starting at key
                        // -50. It is then merged by key, so pairs sharing a depth are appended
                        // rather than replacing one another.
                        Dictionary<int, List<TournamentPair>> externalNodes = new Dictionary<int, List<TournamentPair>>();

                        BracketsHelper.CollectNodes(round.Brackets, -50, ref externalNodes);

                        foreach (var pair in externalNodes)
                        {
                            if (!nodes.ContainsKey(pair.Key))
                            {
                                nodes.Add(pair.Key, new List<TournamentPair>());
                            }

                            nodes[pair.Key].AddRange(pair.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites LeftOrder and RightOrder for every pair in the flattened list, matching only
        /// within the same Category. Pairs are updated one by one, so later lookups already see
        /// earlier changes.
        /// </summary>
        private static void SetPairNumbers(List<CategoriesPairOrdersModel> returnResult)
        {
            var pairs = returnResult.SelectMany(r => r.Pairs).ToList();

            foreach (var pair in pairs)
            {
                if (pair.RoundNumber == -50)
                {
                    // A third-place pair takes the two orders just before its own: a pair with
                    // Order 7 gets LeftOrder 5 and RightOrder 6 when those pairs exist, else 0.
                    pair.LeftOrder = pairs.FirstOrDefault(p => p.Category == pair.Category && p.Order == pair.Order - 2)?.Order ?? 0;

                    pair.RightOrder = pairs.FirstOrDefault(p => p.Category == pair.Category && p.Order == pair.Order - 1)?.Order ?? 0;
                }
                else
                {
                    // Any other pair keeps its LeftOrder and RightOrder only when a pair with that
                    // Order exists in the same category; otherwise the value becomes 0.
                    pair.LeftOrder = pairs.FirstOrDefault(p => p.Category == pair.Category && p.Order == pair.LeftOrder)?.Order ?? 0;
                    pair.RightOrder = pairs.FirstOrDefault(p => p.Category == pair.Category && p.Order == pair.RightOrder)?.Order ?? 0;
                }
            }
        }

        /// <summary>
        /// Projects a built Report into nested anonymous objects, with page sizes, margins, cover
        /// page, headers, footers and content items. The result is wrapped as { Report = … }.
        /// </summary>
        public static object GetDynamicReport(Report report)
        {
            dynamic result = new
            {
                ActualHeight = report.ActualHeight,
                ActualWidth = report.ActualWidth,
                CoverPageVisible = report.CoverPageVisible,
                CoverPageTemplate = report.CoverPageTemplate,
                PageHeight = report.PageHeight,
                PageWidth = report.PageWidth,
                PageLeftMargin = report.PageLeftMargin,
                PageTopMargin = report.PageTopMargin,
                PageRightMargin = report.PageRightMargin,
                PageBottomMargin = report.PageBottomMargin,
                Pages = new List<dynamic>()
            };

            foreach (var page in report.Pages)
            {
                // Pages with no Content, or with zero content items, are left out of Pages.
                if (page.Content != null && page.Content.ContentItems.Count != 0)
                {
                    dynamic curPage = new
                    {
                        Header1 = new
                        {
                            Height = page.Header1.Height,
                            Template = page.Header1.Template
                        },
                        Header2 = new
                        {
                            Height = page.Header2.Height,
                            Template = page.Header2.Template
                        },
                        Footer1 = new
                        {
                            Height = page.Footer1.Height,
                            Template = page.Footer1.Template
                        },
                        Footer2 = new
                        {
                            Height = page.Footer2.Height,
                            Template = page.Footer2.Template
                        },
                        IsLandscape = page.IsLandscape,
                        PageNumber = page.PageNumber,
                        Content = new
                        {
                            LeftMargin = page.Content.LeftMargin,
                            BottomMargin = page.Content.BottomMargin,
                            RightMargin = page.Content.RightMargin,
                            TopMargin = page.Content.TopMargin,
                            SpaceBetweenItems = page.Content.SpaceBetweenItems,
                            ContentItems = new List<dynamic>()
                        }
                    };

                    // The anonymous types have read-only properties, but their ContentItems and
                    // Pages lists are mutable. Items are therefore added after the page object is
                    // built, through casts and dynamic calls.
                    foreach (var contentItem in page.Content.ContentItems)
                    {
                        var pageItem = new
                        {
                            Title = contentItem.Title,
                            TitleAlignment = contentItem.TitleAlignment,
                            TitleFontSize = contentItem.TitleFontSize,
                            HeaderHeight = contentItem.HeaderHeight,
                            HeaderTemplate = contentItem.HeaderTemplate,
                            FooterHeight = contentItem.FooterHeight,
                            FooterTemplate = contentItem.FooterTemplate,
                            RowHeight = contentItem.RowHeight,
                            RowTemplate = contentItem.RowTemplate
                        };

                        ((List<dynamic>)curPage.Content.ContentItems).Add(pageItem);
                    }

                    result.Pages.Add(curPage);
                }
            }

            return new { Report = result };
        }

        /// <summary>
        /// Returns the pairs of the first round, searching from the deepest key down, that still
        /// holds a pair with an empty PersonId. It also sets round to that round's label. The loop
        /// stops at the first such round, so later rounds are never included.
        /// </summary>
        private static List<TournamentPair> GetOrderedPairs(Dictionary<int, List<TournamentPair>> nodes, bool isRoundRobin, int count, out string round)
        {
            round = string.Empty;
            List<TournamentPair> pairs = new List<TournamentPair>();

            for (var depth = nodes.Count - 1; depth >= 0; depth--)
            {
                var curDepth = depth;

                // For elimination with count 3, keys are read one higher. Depth d is looked up
                // under key d + 1, and the labels below test that shifted key.
                if (!isRoundRobin && count == 3)
                {
                    curDepth = depth + 1;
                }

                if (nodes[curDepth] != null && nodes[curDepth].Any(n => n.PersonId == Guid.Empty))
                {
                    // Labels are set in sequence, and later checks overwrite earlier ones: key 1
                    // ends as the final, key 2 as the semifinal, and keys above 2 as 1/2^d.
                    if (curDepth == 0 && isRoundRobin == false)
                    {
                        round = "Бой за 3-е место:";
                    }
                    else
                    {
                        round = "Поединки по круговой системе:";
                    }

                    if (curDepth == 1)
                    {
                        round = "Финальный поединок:";
                    }

                    if (curDepth == 2)
                    {
                        round = "Полуфинал:";
                    }

                    if (curDepth > 2)
                    {
                        // The fraction uses the loop depth, reduced by one for elimination with
                        // count above 3. Depth 3 with count 4 gives d = 2 and the label "Поединки
                        // 1/4 финала:".
                        var d = !isRoundRobin && count > 3 ? (depth - 1) : depth;

                        round = $"Поединки 1/{Math.Pow(2, d)} финала:";
                    }

                    pairs.AddRange(nodes[curDepth].Where(p => p.PersonId == Guid.Empty).OrderBy(n => n.Order));

                    break;
                }
            }

            return pairs;
        }

        /// <summary>
        /// Turns depth-keyed nodes of one category into one CategoriesPairOrdersModel per non-empty
        /// depth, each with a round name and PairModels. The people array supplies the sportsmen
        /// for each pair side.
        /// </summary>
        private static List<CategoriesPairOrdersModel> GetNewPairsOrders(Dictionary<int, List<TournamentPair>> nodes, TournamentCategory category, Sportsman[] people, bool isOlimpic = false, bool yearBased = false, bool useContiniousNumbering = false, bool useAreaLetter = false, int area = 1, int tournamentYear = 0)
        {
            List<CategoriesPairOrdersModel> returnResult = new List<CategoriesPairOrdersModel>();

            // Keys are visited from highest to lowest, so early rounds come before the semifinal
            // (1) and the keys -50 and -100.
            foreach (var node in nodes.OrderByDescending(n => n.Key))
            {
                // A failure while building one round is written to the console and only that round
                // is skipped; the other rounds still come back.
                try
                {
                    if (nodes[node.Key] != null && nodes[node.Key].Any())
                    {
                        var roundNumber = node.Key;

                        string roundName;

                        // Round-robin keys 2, 1 and 0 become circle numbers 1, 2 and 3. That
                        // number is used in both the name and each PairModel.
                        if (category.BracketsInfo.ExecutionSchema == ExecutionSchema.RoundRobin)
                        {
                            if (node.Key == 2)
                            {
                                roundNumber = 1;
                            }

                            if (node.Key == 0)
                            {
                                roundNumber = 3;
                            }

                            if (node.Key == 1)
                            {
                                roundNumber = 2;
                            }

                            roundName = $"Круговая система (Круг № {roundNumber})";
                        }
                        else
                        {
                            // Elimination naming is the same as in GetCategoriesPairOrdersModel:
                            // final, third place, semifinal, consolation for -49 to -1, and
                            // 1/2^key for the rest.
                            if (node.Key == -100)
                            {
                                roundName = "Финальный поединок";
                            }
                            else if (node.Key == -50)
                            {
                                roundName = "Поединок за 3-е место";
                            }
                            else if (node.Key == 1)
                            {
                                roundName = "Полуфинал";
                            }
                            else if (node.Key < 0 && node.Key > -50)
                            {
                                roundName = "Утешительные поединки от финалистов/полуфиналистов";
                            }
                            else
                            {
                                roundName = $"Поединки 1/{Math.Pow(2, node.Key)}";
                            }
                        }

                        // Pairs missing either side are skipped. A side whose PersonId is not
                        // among people is passed to PairModel as null.
                        var pairs = nodes[node.Key].Where(p => p != null).Where(p => p.Left != null && p.Right != null).OrderBy(n => n.Order).Select(pair => new PairModel(pair.Order, people.FirstOrDefault(p => p.Id == pair.Left.PersonId), people.FirstOrDefault(p => p.Id == pair.Right.PersonId), pair.Left.Order, pair.Right.Order, category.DisplayName(yearBased, tournamentYear), roundNumber, pair.PersonId, yearBased, useContiniousNumbering, useAreaLetter, area)).ToList();

                        returnResult.Add(new CategoriesPairOrdersModel
                        {
                            CategoryName = category.DisplayName(yearBased, tournamentYear),
                            Pairs = pairs,
                            RoundName = roundName,
                            Round = node.Key,
                            IsRoundRobin = category.BracketsInfo.ExecutionSchema == ExecutionSchema.RoundRobin,
                            Area = category.Area
                        });
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            // Each round's pairs are re-sorted by the Order that PairModel exposes.
            foreach (CategoriesPairOrdersModel r in returnResult)
            {
                r.Pairs = r.Pairs.OrderBy(p => p.Order).ToList();
            }

            // Rounds are then ordered by the smallest pair Order they contain, so the output
            // follows bout order rather than depth.
            return returnResult.OrderBy(r => r.Pairs.Min(p => p.Order)).ToList();
        }
    }
}
