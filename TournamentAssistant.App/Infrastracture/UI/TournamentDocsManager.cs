/*
 * Builds the report in two passes over a list of sheets. Generate reads the definition and hands
 * Layout a callback, which GetData answers by calling the named ReportManager method through
 * reflection. Layout.Build places the cover and every page item, advancing the current sheet's Y.
 * Ensure, Add and NewSheet share the current sheet in _sheet, and a new Sheet opens when a part
 * does not fit. Only after all content is placed does Render fetch the header and footer data and
 * stamp them on every sheet, since PageCount is the final number of sheets. It then wraps each
 * sheet's markup in a FixedPage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using TournamentAssistant.Core.Reporting;
using TournamentAssistant.Core.Reporting.Models;
using TournamentAssistant.Core.Reporting.ReportsSettings;

namespace TournamentAssistant.App.Infrastracture.UI
{
    /// <summary>
    /// Turns a report definition (the XML read by ReportManager.GetReportSettingsFromFile) into
    /// FixedDocument XAML, as plain text, so it can run off the UI thread and in tests.
    /// Data: each "methodname" names a public static ReportManager method. It gets the tournament
    /// id first; each later parameter takes the value of the same name from the dictionary, or
    /// else (except structureId) the next positional parameter, or else its default.
    /// Tokens: {Name} is the XML-escaped property Name of the row, then of its item, then of the
    /// page values PageNumber and PageCount; {Name:xaml} inserts the value as markup (bracket
    /// sheets, logos). Unknown tokens become empty.
    /// Layout: every definition page starts a new sheet of the definition's size (swapped when
    /// landscape). Header1 tops the first sheet after the cover, header2 the others; footer1 ends
    /// every sheet; footer2 follows the last content. An item's data gives one group per row
    /// container (a container whose rows are containers gives one per row); the title opens the
    /// item, the header opens each group and is repeated on each continuation sheet.
    /// </summary>
    public static class TournamentDocsManager
    {
        /// <summary>
        /// These are declared once on the FixedDocument root, so every template fragment placed
        /// inside can use the default, x: and controls: prefixes (such as controls:ImageEx) without
        /// declaring them.
        /// </summary>
        public const string XamlNamespaces = "xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" xmlns:controls=\"clr-namespace:TournamentAssistant.App.Controls;assembly=TournamentAssistant.App\"";

        /// <summary>
        /// Group 1 is the name, made only of letters, digits and underscores; group 2 is present
        /// only for the ":xaml" form. Braces around any other text, such as "{Full Name}", are not
        /// matched and stay in the output as typed.
        /// </summary>
        private static readonly Regex Token = new Regex(@"\{(\w+)(:xaml)?\}");

        public static string GenerateReportFromFile(string path, Guid id, Dictionary<string, string> dict)
        {
            return Generate(path, id, dict, null);
        }

        public static string GenerateReportFromFileWithParams(string path, Guid id, object[] parameters)
        {
            return Generate(path, id, null, parameters);
        }

        private static string Generate(string path, Guid id, Dictionary<string, string> named, object[] positional)
        {
            // The callers write Windows separators.
            var settings = ReportManager.GetReportSettingsFromFile(path.Replace('\\', Path.DirectorySeparatorChar));

            if (settings == null)
            {
                throw new InvalidDataException($"Не удалось прочитать описание отчёта {path}");
            }

            // The callback closes over the id and both parameter sources, so every part of the
            // layout that names a method gets its data the same way.
            return new Layout(settings, method => GetData(method, id, named, positional)).Build();
        }

        private static object GetData(string methodName, Guid id, Dictionary<string, string> named, object[] positional)
        {
            // Header and footer sections without a method also arrive here with null, and their
            // templates then fill only from the page values.
            if (string.IsNullOrEmpty(methodName))
            {
                return null;
            }

            // Methods are matched by name alone; with overloads, whichever one GetMethods lists
            // first is called.
            var method = typeof(ReportManager).GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == methodName);

            if (method == null)
            {
                Console.WriteLine($"ReportManager.{methodName} не найден");
                return null;
            }

            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            var next = 0;

            for (var i = 0; i < parameters.Length; i++)
            {
                var name = parameters[i].Name;
                object value = null;

                if (i == 0)
                {
                    // The first parameter takes the id whatever its name.
                    value = id;
                }
                else if (named != null && named.Keys.Any(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)))
                {
                    // The name match ignores case, so a key "CategoryId" fills a parameter named
                    // categoryId.
                    value = named.First(k => string.Equals(k.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
                }
                else if (name != "structureId" && positional != null && next < positional.Length)
                {
                    // structureId never consumes a positional value, and next advances only when a
                    // value is used. Example: for (Guid id, Guid categoryId, Guid structureId =
                    // default, int round = 0) and positional values {c, 2}, categoryId gets c,
                    // structureId keeps its default and round gets 2.
                    value = positional[next++];
                }
                else if (parameters[i].HasDefaultValue)
                {
                    value = parameters[i].DefaultValue;
                }

                // A parameter left without a value is null here, which ToType turns into the
                // type's default, so the method is still called.
                args[i] = ToType(value, parameters[i].ParameterType);
            }

            try
            {
                // The target is null since the method is static; an exception thrown inside the
                // method arrives wrapped, hence the InnerException below.
                return method.Invoke(null, args);
            }
            catch (Exception e)
            {
                // A data method that fails leaves its part of the report empty.
                Console.WriteLine($"{methodName}: {(e.InnerException ?? e).Message}");
                return null;
            }
        }

        /// <summary>
        /// Null gives the zero value of a value type (0, false, Guid.Empty) or null. A value
        /// already of the type passes unchanged. A Guid is parsed from its text, since
        /// Convert.ChangeType does not produce Guids. Other conversions use the invariant culture,
        /// so "1.5" reads as one and a half on any machine.
        /// </summary>
        private static object ToType(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            if (type.IsInstanceOfType(value))
            {
                return value;
            }

            return type == typeof(Guid) ? Guid.Parse(value.ToString()) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A container whose rows are all containers is replaced by those rows, one level only:
        /// their own rows are not split further. Any other container is one group, and a non-string
        /// sequence is flattened by applying the same rule to each element. Null gives no group,
        /// and any other object is one group. Example: a list of two containers, each holding three
        /// row containers, gives six groups.
        /// </summary>
        private static List<object> Groups(object data)
        {
            if (data is IReportRowsContainer container)
            {
                var rows = Rows(container);

                return rows.Count > 0 && rows.All(r => r is IReportRowsContainer) ? rows : new List<object> { data };
            }

            if (data is IEnumerable list && !(data is string))
            {
                return list.Cast<object>().SelectMany(Groups).ToList();
            }

            return data == null ? new List<object>() : new List<object> { data };
        }

        /// <summary>
        /// A non-container or a null result gives no rows, and a NullReferenceException raised
        /// while collecting the rows is also read as no rows.
        /// </summary>
        private static List<object> Rows(object group)
        {
            try
            {
                return (group as IReportRowsContainer)?.GetReportRows()?.ToList() ?? new List<object>();
            }
            catch (NullReferenceException)
            {
                return new List<object>();
            }
        }

        /// <summary>
        /// Sources are searched in the order given, so in Fill(template, row, group) a row property
        /// hides a group property of the same name. Formattable values use the invariant culture,
        /// so 2.5 prints as "2.5" whatever the machine's settings.
        /// </summary>
        private static string Fill(string template, params object[] sources)
        {
            if (string.IsNullOrEmpty(template))
            {
                return string.Empty;
            }

            return Token.Replace(template, m =>
            {
                var value = Lookup(m.Groups[1].Value, sources);
                var text = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? string.Empty;

                return m.Groups[2].Success ? text : SecurityElement.Escape(text);
            });
        }

        /// <summary>
        /// Dictionary sources are searched by key with the dictionary's own comparer, and a missing
        /// key moves on to the next source. Other objects are searched for a public instance
        /// property, ignoring case. The first source that has the name wins even when its value is
        /// null, which then prints as empty.
        /// </summary>
        private static object Lookup(string name, object[] sources)
        {
            foreach (var source in sources.Where(s => s != null))
            {
                if (source is IDictionary<string, object> values)
                {
                    if (values.TryGetValue(name, out var value))
                    {
                        return value;
                    }

                    continue;
                }

                var property = source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                if (property != null)
                {
                    return property.GetValue(source);
                }
            }

            return null;
        }

        /// <summary>
        /// All sizes are in FixedPage units. Y is the top of the next free space and Bottom the
        /// lowest point content may reach. Used turns true with the first placed part, and Body
        /// collects the placed Grid elements.
        /// </summary>
        private class Sheet
        {
            public int Width;
            public int Height;
            public int Left;
            public int ContentWidth;
            public int Bottom;
            public int Y;
            public bool Used;
            public bool IsCover;
            public bool IsFirst;
            /// <summary>
            /// -1 means footer2 is not on this sheet; only the sheet that ends the content gets a
            /// top.
            /// </summary>
            public int Footer2Top = -1;
            public readonly StringBuilder Body = new StringBuilder();
        }

        /// <summary>
        /// One instance is made per report; _sheet is the sheet being filled, and null makes the
        /// next Ensure open a new one.
        /// </summary>
        private class Layout
        {
            private readonly ReportSettings _settings;
            private readonly Func<string, object> _data;
            private readonly List<Sheet> _sheets = new List<Sheet>();
            private Sheet _sheet;

            public Layout(ReportSettings settings, Func<string, object> data)
            {
                _settings = settings;
                _data = data;
            }

            public string Build()
            {
                var cover = _settings.CoverPageSettings;

                // The cover takes a sheet of its own with default page settings and no header or
                // footer, and its template is given the whole area between the margins.
                if (cover != null && cover.IsVisible)
                {
                    var sheet = NewSheet(new PageSetting(), true);
                    Place(sheet, sheet.Left, sheet.Y, sheet.ContentWidth, sheet.Bottom - sheet.Y, Fill(cover.Template, _data(cover.MethodName)));
                }

                foreach (var page in _settings.Pages.OrderBy(p => p.Order))
                {
                    // A definition page whose items yield no groups opens no sheet at all.
                    _sheet = null;

                    foreach (var item in page.PageItems)
                    {
                        AddItem(page, item);
                    }
                }

                // A report with no content still gets one empty sheet, marked first, so Header1
                // and Footer1 are drawn.
                if (_sheets.All(s => s.IsCover))
                {
                    NewSheet(_settings.Pages.FirstOrDefault() ?? new PageSetting(), false);
                }

                if (!string.IsNullOrEmpty(_settings.Footer2?.Template))
                {
                    // When the last definition page placed nothing, footer2 goes on the last
                    // sheet; after the step above that is never the cover, which is always created
                    // first.
                    _sheet = _sheet ?? _sheets.Last();
                    Ensure(_settings.Pages.LastOrDefault() ?? new PageSetting(), _settings.Footer2.Height);
                    // Y is not advanced, since nothing is placed after footer2; Render draws it at
                    // this top.
                    _sheet.Footer2Top = _sheet.Y;
                }

                // Render runs last because PageCount needs the final number of sheets.
                return Render();
            }

            private void AddItem(PageSetting page, PageItemSettings item)
            {
                // Containers without rows are dropped, while other objects stay as groups that
                // only fill the title, header and footer.
                var groups = Groups(_data(item.MethodName)).Where(g => !(g is IReportRowsContainer) || Rows(g).Count > 0).ToList();

                // A break is made only when the current sheet already holds something, so an item
                // at the top of a fresh sheet does not leave a blank one.
                if (item.PageBreakBefore && _sheet != null && _sheet.Used)
                {
                    _sheet = null;
                }

                for (var i = 0; i < groups.Count; i++)
                {
                    var group = groups[i];
                    var rows = Rows(group);
                    // Only the first group of the item gets the title.
                    var titleHeight = i == 0 && !string.IsNullOrEmpty(item.Title) ? item.TitleHeight : 0;

                    // Each group then starts on its own sheet, again only when the current one is
                    // used.
                    if (item.OneItemPerPage && _sheet != null && _sheet.Used)
                    {
                        _sheet = null;
                    }

                    // The title and the header stay with the first row.
                    Ensure(page, titleHeight + item.HeaderHeight + (rows.Count > 0 ? item.RowHeight : item.FooterHeight));

                    if (titleHeight > 0)
                    {
                        // Left alignment and font size 11 apply when the definition gives none.
                        var alignment = string.IsNullOrEmpty(item.TitleAlignment) ? "Left" : item.TitleAlignment;
                        var fontSize = item.TitleFontSize > 0 ? item.TitleFontSize : 11;
                        // The title text is escaped before its tokens are filled, so quotes or
                        // angle brackets in it cannot break the attribute; the token values are
                        // escaped by Fill.
                        Add(titleHeight, $"<TextBlock Text=\"{Fill(SecurityElement.Escape(item.Title), group)}\" FontSize=\"{fontSize}\" FontWeight=\"Bold\" TextAlignment=\"{alignment}\" VerticalAlignment=\"Center\" TextWrapping=\"Wrap\" />");
                    }

                    Add(item.HeaderHeight, Fill(item.HeaderTemplate, group));

                    foreach (var row in rows)
                    {
                        // Example: with Bottom 1000, Y 980 and RowHeight 30, 1010 passes Bottom,
                        // so a new sheet is opened and the header is repeated at its top before
                        // the row.
                        if (_sheet.Y + item.RowHeight > _sheet.Bottom)
                        {
                            Ensure(page, item.HeaderHeight + item.RowHeight);
                            Add(item.HeaderHeight, Fill(item.HeaderTemplate, group));
                        }

                        // Row first, then group, so the row's own values win and group values such
                        // as the category's stay reachable.
                        Add(item.RowHeight, Fill(item.RowTemplate, row, group));
                    }

                    // The footer can move to a sheet of its own when only it does not fit.
                    Ensure(page, item.FooterHeight);
                    Add(item.FooterHeight, Fill(item.FooterTemplate, group));
                    // The gap is added after every group, even when it carries Y past Bottom; the
                    // next Ensure then opens a new sheet.
                    _sheet.Y += page.SpaceBetweenItems;
                }
            }

            /// <summary>
            /// Starts a new sheet when there is none yet or when the height does not fit on a used
            /// one; a part taller than a whole sheet is placed anyway.
            /// </summary>
            private void Ensure(PageSetting page, int height)
            {
                // An unused sheet is kept even when the height does not fit, so an oversize part
                // cannot open empty sheets without end.
                if (_sheet == null || (_sheet.Used && _sheet.Y + height > _sheet.Bottom))
                {
                    _sheet = NewSheet(page, false);
                }
            }

            private void Add(int height, string xaml)
            {
                // The sheet keeps its Y and its Used flag here, so an empty header template takes
                // no space even when HeaderHeight is set.
                if (height <= 0 || string.IsNullOrWhiteSpace(xaml))
                {
                    return;
                }

                Place(_sheet, _sheet.Left, _sheet.Y, _sheet.ContentWidth, height, xaml);
                _sheet.Y += height;
                _sheet.Used = true;
            }

            private Sheet NewSheet(PageSetting page, bool isCover)
            {
                // These defaults are used when the definition gives no size.
                var width = _settings.Width > 0 ? _settings.Width : 794;
                var height = _settings.Height > 0 ? _settings.Height : 1123;

                // The swap is made only for a portrait size, so a definition already wider than
                // tall is kept.
                if (page.IsLandscape && width < height)
                {
                    (width, height) = (height, width);
                }

                // The first sheet that is not the cover.
                var isFirst = !isCover && _sheets.All(s => s.IsCover);
                var header = isCover ? null : isFirst ? _settings.Header1 : _settings.Header2;
                var footer = isCover ? null : _settings.Footer1;
                // Content margins add the report's and the page's own margins.
                var left = _settings.LeftMargin + page.LeftMargin;

                // Example: height 1123, top and bottom margins 40, Header1 height 60, Footer1
                // height 30 and zero page margins give Y = 40 + 60 + 0 = 100 and Bottom = 1123 -
                // 40 - 30 - 0 = 1053.
                var sheet = new Sheet
                {
                    Width = width,
                    Height = height,
                    Left = left,
                    ContentWidth = width - left - _settings.RightMargin - page.RightMargin,
                    Y = _settings.TopMargin + (header?.Height ?? 0) + page.TopMargin,
                    Bottom = height - _settings.BottomMargin - (footer?.Height ?? 0) - page.BottomMargin,
                    IsCover = isCover,
                    IsFirst = isFirst
                };

                // The list order is the printed order and gives PageNumber.
                _sheets.Add(sheet);

                return sheet;
            }

            private static void Place(Sheet sheet, int left, int top, int width, int height, string xaml)
            {
                // Every part is an absolutely positioned Grid; negative sizes, from margins wider
                // than the sheet, are clamped to 0, as WPF does not accept a negative Width or
                // Height.
                sheet.Body.Append($"<Grid FixedPage.Left=\"{left}\" FixedPage.Top=\"{top}\" Width=\"{Math.Max(width, 0)}\" Height=\"{Math.Max(height, 0)}\">{xaml}</Grid>");
            }

            private string Render()
            {
                // Each header and footer method is called once and its data reused on every sheet.
                var header1 = _data(_settings.Header1?.MethodName);
                var header2 = _data(_settings.Header2?.MethodName);
                var footer1 = _data(_settings.Footer1?.MethodName);
                var footer2 = _data(_settings.Footer2?.MethodName);
                var result = new StringBuilder($"<FixedDocument {XamlNamespaces}>");

                for (var i = 0; i < _sheets.Count; i++)
                {
                    var sheet = _sheets[i];
                    // PageNumber counts the cover too, and PageCount includes it.
                    var values = new Dictionary<string, object> { ["PageNumber"] = i + 1, ["PageCount"] = _sheets.Count };
                    // Headers and footers span the report margins only; the page's own margins
                    // apply to the content.
                    var band = sheet.Width - _settings.LeftMargin - _settings.RightMargin;

                    if (!sheet.IsCover)
                    {
                        var header = sheet.IsFirst ? _settings.Header1 : _settings.Header2;

                        if (header != null)
                        {
                            // The header sits right below the top margin, in the space NewSheet
                            // left above Y.
                            Place(sheet, _settings.LeftMargin, _settings.TopMargin, band, header.Height, Fill(header.Template, sheet.IsFirst ? header1 : header2, values));
                        }

                        if (_settings.Footer1 != null)
                        {
                            // Footer1 sits right above the bottom margin, in the space NewSheet
                            // kept below Bottom.
                            Place(sheet, _settings.LeftMargin, sheet.Height - _settings.BottomMargin - _settings.Footer1.Height, band, _settings.Footer1.Height, Fill(_settings.Footer1.Template, footer1, values));
                        }

                        if (sheet.Footer2Top >= 0)
                        {
                            // Footer2 stays in the content column at the top recorded by Build.
                            Place(sheet, sheet.Left, sheet.Footer2Top, sheet.ContentWidth, _settings.Footer2.Height, Fill(_settings.Footer2.Template, footer2, values));
                        }
                    }

                    // Since Place appends, headers and footers follow the content in each sheet's
                    // markup and so are drawn over it.
                    result.Append($"<PageContent><FixedPage Width=\"{sheet.Width}\" Height=\"{sheet.Height}\" Background=\"White\">{sheet.Body}</FixedPage></PageContent>");
                }

                return result.Append("</FixedDocument>").ToString();
            }
        }
    }
}
