/*
 * Stamps a signature footer onto pages of a WPF FixedDocument from a XAML template file. The
 * template is filled in two passes: ProcessTemplate runs once with the judge and secretary names,
 * signature and stamp values, then ProcessMarginsTemplate runs for each page with offsets from
 * GlobalHelper.GetRandomShift, after which the page width replaces #grid-width#. The resulting
 * XAML is parsed into an element and placed near the bottom of a transparent canvas covering the
 * whole page. The remaining private methods copy elements, either through a XAML round trip or by
 * hand for a few element types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using TournamentAssistant.Core.Reporting.Models;
using TournamentAssistant.Core.Helpers;
using System.Xml;
using System.Xml.Serialization;
namespace TournamentAssistant.Core.Helpers.Extensions
{
    public static class FixedDocumentTemplateExtensions
    {
        /// <summary>
        /// page is 1-based: footers go on that page and every page after it, so the default of 1
        /// covers the whole document. Arguments are checked before the file is read, and a missing
        /// template file raises FileNotFoundException.
        /// </summary>
        public static void AddFooterFromTemplateFile(this FixedDocument document, string templateFilePath, ReportSignsModel data, int page=1)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            if (!File.Exists(templateFilePath))
                throw new FileNotFoundException("Файл шаблона не найден", templateFilePath);
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            string templateContent = File.ReadAllText(templateFilePath);
            string processedTemplate = ProcessTemplate(templateContent, data);
            AddFooterToAllPages(document, processedTemplate,page);
        }

        private static string ProcessTemplate(string template, ReportSignsModel data)
        {
            // Keys are matched without regard to case, so {judgename} is replaced too, and null
            // values become empty text.
            var replacements = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["{JudgeName}"] = data.Judge1Fio ?? "",
                ["{SecretaryName}"] = data.Judge2Fio ?? "",
                ["{JudgeSignature}"] = data.Judge1Signature ?? "",
                ["{SecretarySignature}"] = data.Judge2Signature ?? "",
                ["{Stamp}"] = data.Stamp ?? "",
                ["{SecretaryStampVisibility}"] = data.StampOverSignatureOfSecretary ? "Visible" : "Collapsed",
                ["ImageEx"] = "controls:ImageEx"
            };


            string pattern = @"\{(\w+)\}";
            // Placeholders without an entry are returned unchanged, which keeps the margin
            // placeholders for ProcessMarginsTemplate to fill per page. #grid-width# never matches
            // the pattern and is left for AddFooterToPage.
            return Regex.Replace(template, pattern, match =>
            {
                string placeholder = match.Value;
                if (replacements.ContainsKey(placeholder))
                    return replacements[placeholder];
                return placeholder;
            });
        }


        private static string ProcessMarginsTemplate(string template)
        {
            // The table is rebuilt on every call, so each page's footer gets its own
            // GetRandomShift results for the signature and stamp margins.
            var replacements = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["{JudgeSignatureLeftMargin}"] = GlobalHelper.GetRandomShift(0, 0).ToString(),
                ["{JudgeSignatureTopMargin}"] = GlobalHelper.GetRandomShift(-15, 5).ToString(),
                ["{JudgeSignatureRightMargin}"] = GlobalHelper.GetRandomShift(0, 0).ToString(),
                ["{JudgeSignatureBottomMargin}"] = GlobalHelper.GetRandomShift(-20, 5).ToString(),
                ["{SecretarySignatureLeftMargin}"] = GlobalHelper.GetRandomShift(0, 0).ToString(),
                ["{SecretarySignatureTopMargin}"] = GlobalHelper.GetRandomShift(-15, 5).ToString(),
                ["{SecretarySignatureRightMargin}"] = GlobalHelper.GetRandomShift(0, 0).ToString(),
                ["{SecretarySignatureBottomMargin}"] = GlobalHelper.GetRandomShift(-20, 5).ToString(),
                ["{Stamp1LM}"] = GlobalHelper.GetRandomShift(-75, 5).ToString(),
                ["{Stamp1TM}"] = GlobalHelper.GetRandomShift(-90, 10).ToString(),
                ["{Stamp1RM}"] = GlobalHelper.GetRandomShift(0, 0).ToString(),
                ["{Stamp1BM}"] = GlobalHelper.GetRandomShift(-20, 10).ToString(),
                ["{Stamp2LM}"] = GlobalHelper.GetRandomShift(-70, 5).ToString(),
                ["{Stamp2TM}"] = GlobalHelper.GetRandomShift(-90, 15).ToString(),
                ["{Stamp2RM}"] = GlobalHelper.GetRandomShift(0, 0).ToString(),
                ["{Stamp2BM}"] = GlobalHelper.GetRandomShift(-20, 10).ToString()
            };

            string pattern = @"\{(\w+)\}";
            return Regex.Replace(template, pattern, match =>
            {
                string placeholder = match.Value;
                if (replacements.ContainsKey(placeholder))
                    return replacements[placeholder];
                return placeholder;
            });
        }

        private static void AddFooterToAllPages(this FixedDocument document, string template,int page)
        {
            
                // 740 is used until a page reports a positive width. After that, the last such
                // width minus 20 carries over to any page whose width is not positive.
                double width = 740;

            for (int i = page-1; i < document.Pages.Count; i++)
            {
                PageContent pageContent = document.Pages[i];

                // A page 816 wide gives a footer grid width of 796.
                if (pageContent.Child.Width > 0) width = pageContent.Child.Width - 20;

                // The margin pass runs per page on the shared, name-filled template, so the first
                // pass is not repeated.
                string procecced = ProcessMarginsTemplate(template);

                AddFooterToPage(pageContent, procecced,width);
            }
        }

        private static void AddFooterToPage(PageContent pageContent, string processedTemplate, double width)
        {
            FixedPage fixedPage = pageContent.Child;
            // A page without a FixedPage child, or a template that parses to null, is skipped
            // without error.
            if (fixedPage == null) return;

            // XAML reads numbers with a dot, whatever the current culture.
            processedTemplate = processedTemplate.Replace("#grid-width#", width.ToString(System.Globalization.CultureInfo.InvariantCulture));

            UIElement footer = ParseXaml(processedTemplate);
            if (footer == null) return;

            UIElement footerContainer = CreateFooterContainer(fixedPage, footer);
            // Each call appends a new container, so running this twice on the same page draws the
            // footer twice.
            fixedPage.Children.Add(footerContainer);
        }

        private static UIElement CreateFooterContainer(FixedPage fixedPage, UIElement footer)
        {
            // The canvas spans the whole page and ignores hit testing, so it lies over the content
            // without taking mouse input.
            var container = new Canvas
            {
                Width = fixedPage.Width,
                Height = fixedPage.Height,
                Background = Brushes.Transparent,
                IsHitTestVisible = false
            };
            footer.Measure(new Size(fixedPage.Width, fixedPage.Height));
            double footerHeight = footer.DesiredSize.Height;
            // The footer's bottom sits 10 units above the page bottom: on a page 1056 high, a
            // footer 200 high gets Top 846. A footer taller than the page minus 10 is pinned to
            // Top 0.
            double topPosition = Math.Max(0, fixedPage.Height - footerHeight - 10);

            Canvas.SetTop(footer, topPosition);
            Canvas.SetLeft(footer, 0);

            container.Children.Add(footer);
            return container;
        }

        private static UIElement ParseXaml(string xaml)
        {
            try
            {
                using (StringReader stringReader = new StringReader(xaml))
                using (XmlReader xmlReader = XmlReader.Create(stringReader))
                {
                    // Any parse failure, including a root that is not a UIElement, is rethrown as
                    // InvalidOperationException carrying the parser's message and the original
                    // exception.
                    return (UIElement)XamlReader.Load(xmlReader);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Ошибка парсинга XAML шаблона: {ex.Message}", ex);
            }
        }
        private static UIElement CloneUIElement(UIElement original)
        {
            try
            {
                // A XamlWriter save followed by a XamlReader load gives a separate element tree;
                // if that fails, the hand-built copy below is used instead.
                String str = XamlWriter.Save(original);
                using (StringReader stringReader = new StringReader(str))
                using (XmlReader xmlReader = XmlReader.Create(stringReader))
                {
                    return (UIElement)XamlReader.Load(xmlReader);
                }
            }
            catch (Exception)
            {
                return CreateFallbackClone(original);
            }
        }

        private static UIElement CreateFallbackClone(UIElement original)
        {
            if (original is Grid originalGrid)
            {
                // Only the Grid's margin, size, background and column definitions are copied. Row
                // definitions are not, though each cloned child gets its Grid.Row and Grid.Column.
                var grid = new Grid
                {
                    Margin = originalGrid.Margin,
                    Height = originalGrid.Height,
                    Width = originalGrid.Width,
                    Background = originalGrid.Background
                };

                foreach (var columnDef in originalGrid.ColumnDefinitions)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = columnDef.Width });
                }

                foreach (UIElement child in originalGrid.Children)
                {
                    // Children that are not FrameworkElements are left out.
                    if (child is FrameworkElement child_element)
                    {
                        var cloneChild = CreateSimpleClone(child_element);
                        if (cloneChild != null)
                        {
                            Grid.SetColumn(cloneChild, Grid.GetColumn(child));
                            Grid.SetRow(cloneChild, Grid.GetRow(child));
                            grid.Children.Add(cloneChild);
                        }
                    }
                }

                return grid;
            }

            return CreateSimpleClone(original as FrameworkElement);
        }

        private static FrameworkElement CreateSimpleClone(FrameworkElement original)
        {
            // TextBlock and Border get a partial copy of a few layout and text properties, and a
            // Border is copied without its child. Any other element becomes a TextBlock reading
            // "[Unsupported element]".
            if (original == null) return null;

            // Для TextBlock
            if (original is TextBlock textBlock)
            {
                return new TextBlock
                {
                    Text = textBlock.Text,
                    FontWeight = textBlock.FontWeight,
                    Margin = textBlock.Margin,
                    VerticalAlignment = textBlock.VerticalAlignment,
                    HorizontalAlignment = textBlock.HorizontalAlignment
                };
            }

            // Для Border
            if (original is Border border)
            {
                return new Border
                {
                    BorderThickness = border.BorderThickness,
                    BorderBrush = border.BorderBrush,
                    Margin = border.Margin
                };
            }

            // Fallback для других типов
            return new TextBlock { Text = "[Unsupported element]" };
        }
    }
}
