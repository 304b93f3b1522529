/*
 * Turns a tournament's bracket data into XAML markup strings made of Grid, Border, TextBlock and
 * Viewbox elements. Elimination brackets take one of two routes. One reads a layout template from
 * disk, pads the pair tree to a fixed depth with NormalizeBrackets, then walks it and replaces
 * named placeholders such as "node#FIO" with escaped sportsman data. The other, VisualizePair,
 * builds a grid from scratch, placing each pair at a computed row and column; it serves extra
 * rounds and round-robin cards. Later steps (third place, result table, consolation, winner) only
 * fill placeholders that are still left, so padding must come before filling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Helpers
{
	/// <summary>
	/// A stateless helper: every member is static, and each method returns or edits a string of
	/// markup rather than building UI objects.
	/// </summary>
	public class XamlBracketsVisializer
	{
		/// <summary>
		/// Puts the round cards and the score table into one layout; the Viewbox scales the whole
		/// result to the space it is given.
		/// </summary>
		public static string VisualizeRoundRobinBrackets(BracketsInfo bracketsInfo, bool useAllAreasContiniousOrder, int area = 1, bool useAreaLetter = false, bool showPairsOrder = true)
		{
			// Row 0 spans all three columns and holds the cards. Row 1 puts the table in the
			// middle Auto column, between two star columns, so it stays centred under the cards.
			string grid = "<Grid><Viewbox Stretch=\"Uniform\"><Grid Margin=\"0\" ><Grid.RowDefinitions><RowDefinition Height=\" * \"></RowDefinition><RowDefinition Height=\"Auto\"></RowDefinition></Grid.RowDefinitions><Grid.ColumnDefinitions><ColumnDefinition Width=\" * \"></ColumnDefinition><ColumnDefinition Width=\"Auto\"></ColumnDefinition><ColumnDefinition Width=\" * \"></ColumnDefinition></Grid.ColumnDefinitions><Border Grid.Row=\"0\" Grid.Column=\"0\" Grid.ColumnSpan=\"3\">#ROUND_ROBIN_BRAKECTS#</Border><Border Grid.Row=\"1\" Grid.Column=\"1\" Margin=\"0,35,0,15\" VerticalAlignment=\"Bottom\">#ROUND_ROBIN_TABLE#</Border></Grid></Viewbox></Grid>";
			string bracketsContent = GetRrBracketsContent(bracketsInfo, useAllAreasContiniousOrder, area, useAreaLetter, showPairsOrder);
			// The table labels are always built in Russian here, whatever the caller's language.
			string tableContent = GetRrTableContent(bracketsInfo, "ru");
			return grid.Replace("#ROUND_ROBIN_BRAKECTS#", bracketsContent).Replace("#ROUND_ROBIN_TABLE#", tableContent);
		}

		/// <summary>
		/// Returns one markup string per template page. Small categories give one page; larger
		/// consolation categories give two or three. The flags are passed through to the fill,
		/// result-table and consolation steps.
		/// </summary>
		public static List<string> GetPopulatedBrackets(BracketsInfo bracketsInfo, bool useAllAreasContiniousOrder, bool showResultTable = true, bool isOlimpic = false, int area = 1, bool useAreaLetter = false, bool showPairsOrder = true, bool isPattern = false)
		{
			List<string> result = new List<string>();

			// With no main tree there is nothing to lay out, so the list holds only a single
			// centred notice telling the user to check the tournament category.
			if (bracketsInfo.Main == null)
			{
				result.Add("<TextBlock TextAlignment=\"Center\" VerticalAlignment =\"Center\" FontSize=\"14\" TextWrapping=\"WrapWithOverflow\">ПРОВЕРЬТЕ ТУРНИРНУЮ КАТЕГОРИЮ. ВОЗМОЖНО ОНА НЕ ПОДТВЕРЖДЕНА!</TextBlock>");

				return result;
			}

			// Normalization adds nodes, so it works on the value returned by Clone and never on
			// Main itself.
			var clonedMain = bracketsInfo.Main.Clone() as TournamentPair;

			int finalDepth;
			List<string> bracketsFile = new List<string>();

			// The sportsman count picks the template size. For example, 12 sportsmen fall into the
			// "<= 16" branch: one or two 16-slot pages with finalDepth 4.
			if (bracketsInfo.SportsmenInfo.Count <= 8)
			{
				// Both consolation schemas share the Consolidated_* templates. Every other schema
				// uses the plain size templates.
				if (bracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromFinalists
					|| bracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromSemiFinalists)
				{
					bracketsFile.Add("Consolidated_8.xml");
				}
				else
				{
					bracketsFile.Add("8.xml");
				}

				finalDepth = 3;
			}
			else if (bracketsInfo.SportsmenInfo.Count <= 16)
			{
				if (bracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromFinalists
					|| bracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromSemiFinalists)
				{
					bracketsFile.Add("Consolidated_16.xml");
					// The F page is a second page filled from the same tree. Placeholders that
					// page does not contain are simply not found.
					bracketsFile.Add("Consolidated_F.xml");
				}
				else
				{
					bracketsFile.Add("16.xml");
				}

				finalDepth = 4;
			}
			else if (bracketsInfo.SportsmenInfo.Count <= 32)
			{
				if (bracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromFinalists
					|| bracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromSemiFinalists)
				{
					bracketsFile.Add("Consolidated_32.xml");
					bracketsFile.Add("Consolidated_F.xml");
				}
				else
				{
					bracketsFile.Add("32.xml");
				}
				finalDepth = 5;
			}
			else
			{

				if (bracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromFinalists
					|| bracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromSemiFinalists)
				{
					// More than 32 sportsmen spread the bracket over several pages; each page is
					// filled from the same normalized tree.
					bracketsFile.Add("Consolidated_64_1.xml");
					bracketsFile.Add("Consolidated_64_2.xml");
					bracketsFile.Add("Consolidated_64_F.xml");
				}
				else
				{
					bracketsFile.Add("64_1.xml");
					bracketsFile.Add("64_2.xml");
				}

				// finalDepth is the number of rounds from the root to the first-round leaves: 8→3,
				// 16→4, 32→5, 64→6. It matches the depth NormalizeBrackets pads to.
				finalDepth = 6;
			}

			// After this call every leaf sits exactly at finalDepth. The fill methods depend on
			// that to tell first-round slots (currentDepth == finalDepth) from match slots.
			NormalizeBrackets(clonedMain, 0, finalDepth);

			for (int bracketCount = 0; bracketCount < bracketsFile.Count; bracketCount++)
			{

				string bracketsTemplate;
				// A relative path, so it resolves against the process's current directory. A
				// missing template file throws and ends the whole call.
				using (FileStream fileStream = new FileStream($@"Reporting\brackets\Default\{bracketsFile[bracketCount]}", FileMode.Open, FileAccess.Read))
				using (StreamReader streamReader = new StreamReader(fileStream))
				{
					bracketsTemplate = streamReader.ReadToEnd();
				}
				// Area 1 becomes 'A' (64 + 1 = 65), area 2 becomes 'B', and so on. With
				// useAreaLetter off the letter is empty and order labels show only the number.
				string areaLetter = useAreaLetter ? ((char)(64 + area)).ToString() : string.Empty;
				

					// The 16-slot and smaller templates use the plain fill. Larger ones use the 32
					// variant, which also sets the Gold placeholders and writes name and team into
					// a single field.
					if (bracketsInfo.SportsmenInfo.Count <= 16)
					{
						FillBracketsModern(bracketsInfo, useAllAreasContiniousOrder, clonedMain, finalDepth, 0, false, areaLetter, ref bracketsTemplate, showPairsOrder);
						// These three Replace calls act only on Opacity placeholders the recursive
						// fill did not consume, setting those slots to full opacity.
						bracketsTemplate = bracketsTemplate.Replace("M0_1L_2R_3L#Opacity", "1");
						bracketsTemplate = bracketsTemplate.Replace("M0_1R_2R_3L#Opacity", "1");
						bracketsTemplate = bracketsTemplate.Replace("M0_1R_2L_3L#Opacity", "1");


					}
					else
						FillBrackets32Modern(bracketsInfo, useAllAreasContiniousOrder, clonedMain, finalDepth, 0, false, areaLetter, ref bracketsTemplate, showPairsOrder);
				
				// Runs on every page. On pages without "Th0" placeholders its Replace calls find
				// nothing.
				bracketsTemplate = PopulateThirdPlaceNew(bracketsInfo, bracketsTemplate, areaLetter, showPairsOrder);

				// With the table turned off the placeholder is removed, so no literal
				// "#RESULT_TABLE#" text is left in the markup.
				if (!showResultTable)
				{
					bracketsTemplate = bracketsTemplate.Replace("#RESULT_TABLE#", string.Empty);
				}
				else
				{
					string bracketsTable = GetResultTable(bracketsInfo, isOlimpic, isPattern);
					bracketsTemplate = bracketsTemplate.Replace("#RESULT_TABLE#", bracketsTable);
				}

				// Fills the consolation areas only when the page contains #EXTRA_A# or #EXTRA_B#.
				bracketsTemplate = PopulateConsolidated(bracketsInfo, bracketsTemplate, useAllAreasContiniousOrder, areaLetter, showPairsOrder);
				// With fewer than 4 sportsmen the consolation block is collapsed.
				if (bracketsInfo.SportsmenInfo.Count < 4)
					bracketsTemplate = bracketsTemplate.Replace("CONSOLIDATED#Visibility", "Collapsed");
				else
					bracketsTemplate = bracketsTemplate.Replace("CONSOLIDATED#Visibility", "Visible");

				result.Add(bracketsTemplate);
			}


			return result;
		}

		/// <summary>
		/// Fills the "Th0" placeholders for the third-place pair and switches its block on or off.
		/// Only SingleEliminationOneThirdPlace with more than 3 sportsmen and at least one extra
		/// round shows it.
		/// </summary>
		private static string PopulateThirdPlaceNew(BracketsInfo bracketsInfo, string grid, string areaLetter, bool showPairsOrder)
		{			
				if (bracketsInfo.ExecutionSchema == ExecutionSchema.SingleEliminationOneThirdPlace && bracketsInfo.SportsmenInfo.Count > 3
					&& bracketsInfo.ExtraRounds != null && bracketsInfo.ExtraRounds.Count > 0)
				{
				// The first extra round's root is the third-place pair. Its PersonId is the
				// winner; Left and Right are the two contestants.
				var thdPlacePair = bracketsInfo.ExtraRounds[0].Brackets;
				var winner = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == thdPlacePair.PersonId);
				// Wider padding for two-digit orders. With area "A", order 5 gives "A 5" and order
				// 12 gives "A   12".
				var orderPadding = thdPlacePair.Order > 9 ? "   " : " ";
				grid = grid.Replace("Th0#Ord", areaLetter.ToUpper() + orderPadding + thdPlacePair.Order.ToString());
					if (winner != null)
					{
						grid = grid.Replace("Th0#FIO", EscapeMarkup(winner.Name));
						grid = grid.Replace("Th0#Team", EscapeMarkup(winner.Team));
						grid = grid.Replace("Th0#Sort", winner.SortitionNumber.ToString());
					}
					else
					{
						grid = grid.Replace("Th0#FIO", string.Empty);
						grid = grid.Replace("Th0#Team", string.Empty);
						grid = grid.Replace("Th0#Sort", string.Empty);
					}

				// A contestant not found in SportsmenInfo leaves its name, team and sortition
				// fields empty instead of keeping the placeholder text.
				var thdPlaceLeftSportsman = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == thdPlacePair.Left.PersonId);
				if (thdPlaceLeftSportsman != null)
				{
					grid = grid.Replace("Th0_1L#FIO", EscapeMarkup(thdPlaceLeftSportsman.Name));
					grid = grid.Replace("Th0_1L#Team", EscapeMarkup(thdPlaceLeftSportsman.Team.ToUpper()));
					grid = grid.Replace("Th0_1L#Sort", thdPlaceLeftSportsman.SortitionNumber.ToString());
				}
				else
				{
					grid = grid.Replace("Th0_1L#FIO", string.Empty);
					grid = grid.Replace("Th0_1L#Team", string.Empty);
					grid = grid.Replace("Th0_1L#Ord", string.Empty);
					grid = grid.Replace("Th0_1L#Sort", string.Empty);
				}
				var thdPlaceRightSportsman = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == thdPlacePair.Right.PersonId);
				if (thdPlaceRightSportsman != null)
				{
					grid = grid.Replace("Th0_1R#FIO", EscapeMarkup(thdPlaceRightSportsman.Name));
					grid = grid.Replace("Th0_1R#Team", EscapeMarkup(thdPlaceRightSportsman.Team.ToUpper()));
					grid = grid.Replace("Th0_1R#Sort", thdPlaceRightSportsman.SortitionNumber.ToString());
				}
				else
				{
					grid = grid.Replace("Th0_1R#FIO", string.Empty);
					grid = grid.Replace("Th0_1R#Team", string.Empty);
					grid = grid.Replace("Th0_1R#Sort", string.Empty);
				}
				// ThdPlace#Visible is resolved in both branches, so the template never keeps it as
				// literal text.
				grid = grid.Replace("ThdPlace#Visible", "Visible");
			}
				else
				{
					grid = grid.Replace("ThdPlace#Visible", "Collapsed");
				}

				// Th0#Width is set whether or not the third-place block is shown: 0 hides the
				// order column, 30 shows it.
				if (!showPairsOrder)
				{
					grid = grid.Replace("Th0#Width", "0");
				}
				else
					grid = grid.Replace("Th0#Width", "30");
			

			return grid;
		}
		/// <summary>
		/// Fills the "64-Final" placeholders from the root of Main: the final's order label, its
		/// winner (the root's PersonId) and the two finalists (the root's Left and Right).
		/// </summary>
		private static string PopulateWinnerNew(BracketsInfo bracketsInfo, string grid, string areaLetter, bool showPairsOrder)
		{
			var winnerPair = bracketsInfo.Main;
			var winner = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == winnerPair.PersonId);
			if (!showPairsOrder)
			{
				grid = grid.Replace("64-Final#Width", "0");
			}
			else
				grid = grid.Replace("64-Final#Width", "30");
			// Same label rule as the third-place pair: the upper-cased area letter, padding, then
			// the order.
			var orderPadding = winnerPair.Order > 9 ? "   " : " ";
			grid = grid.Replace("64-Final#Ord", areaLetter.ToUpper() + orderPadding + winnerPair.Order.ToString());
				if (winner != null)
				{
					grid = grid.Replace("64-Final#FIO", EscapeMarkup(winner.Name));
					grid = grid.Replace("64-Final#Team", EscapeMarkup(winner.Team));
					grid = grid.Replace("64-Final#Sort", winner.SortitionNumber.ToString());
				}
				else
				{
					grid = grid.Replace("64-Final#FIO", string.Empty);
					grid = grid.Replace("64-Final#Team", string.Empty);
					grid = grid.Replace("64-Final#Sort", string.Empty);
				}

			// Left and Right are read without a null check, so this relies on Main having both
			// children.
			var leftSportsman = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == winnerPair.Left.PersonId);
			if (leftSportsman != null)
			{
				grid = grid.Replace("64-Final_1L#FIO", EscapeMarkup(leftSportsman.Name));
				grid = grid.Replace("64-Final_1L#Team", EscapeMarkup(leftSportsman.Team.ToUpper()));
				grid = grid.Replace("64-Final_1L#Sort", leftSportsman.SortitionNumber.ToString());
			}
			else
			{
				grid = grid.Replace("64-Final_1L#FIO", string.Empty);
				grid = grid.Replace("64-Final_1L#Team", string.Empty);
				grid = grid.Replace("64-Final_1L#Sort", string.Empty);
			}
			var rightSportsman = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == winnerPair.Right.PersonId);
			if (rightSportsman != null)
			{
				grid = grid.Replace("64-Final_1R#FIO", EscapeMarkup(rightSportsman.Name));
				grid = grid.Replace("64-Final_1R#Team", EscapeMarkup(rightSportsman.Team.ToUpper()));
				grid = grid.Replace("64-Final_1R#Sort", rightSportsman.SortitionNumber.ToString());
			}
			else
			{
				grid = grid.Replace("64-Final_1R#FIO", string.Empty);
				grid = grid.Replace("64-Final_1R#Team", string.Empty);
				grid = grid.Replace("64-Final_1R#Sort", string.Empty);
			}			

			return grid;
		}
		/// <summary>
		/// Lays the two consolation brackets, A and B, into a template page. Only consolation
		/// schemas are handled, and only pages with an #EXTRA_A# or #EXTRA_B# placeholder are
		/// touched.
		/// </summary>
		private static string PopulateConsolidated(BracketsInfo bracketsInfo, string grid, bool useAllAreasContiniousOrder, string area, bool showPairsOrder)
		{
			if (grid.Contains("#EXTRA_A#") || grid.Contains("#EXTRA_B#"))
			{


				if (bracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromFinalists || bracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromSemiFinalists)
				{
					if (bracketsInfo.ExtraRounds.Count > 0 && bracketsInfo.ExtraRounds[0].Brackets != null)
					{
						// Height follows bracket depth: depths 0–2 give 100, 3 gives 180, 4 gives
						// 290, and anything deeper gives 340.
						var maxDepth = BracketsHelper.GetMaxDepth(bracketsInfo.ExtraRounds[0].Brackets);
						switch (maxDepth)
						{
							case 0:
							case 1:
							case 2:
								grid = grid.Replace("EXTRA-A#Height", "100");
								break;

							case 3:
								grid = grid.Replace("EXTRA-A#Height", "180");
								break;

							case 4:
								grid = grid.Replace("EXTRA-A#Height", "290");
								break;

							default:
								grid = grid.Replace("EXTRA-A#Height", "340");
								break;
						}


						// The consolation bracket is drawn by the grid generator, not by template
						// placeholders, so it follows VisualizePair's layout.
						var content = VisualizePair(bracketsInfo, bracketsInfo.ExtraRounds[0].Brackets, area, useAllAreasContiniousOrder, showPairsOrder);
						grid = grid.Replace("#EXTRA_A#", content);
						// Once a bracket is present, the A visibility placeholder becomes
						// Collapsed. Areas left empty get Visible further down.
						grid = grid.Replace("EXTRA-A#Visibility", "Collapsed");
					}

					if (bracketsInfo.ExtraRounds.Count > 1 && bracketsInfo.ExtraRounds[1].Brackets != null)
					{
						var maxDepth = BracketsHelper.GetMaxDepth(bracketsInfo.ExtraRounds[1].Brackets);
						switch (maxDepth)
						{
							case 0:
							case 1:
							case 2:
								grid = grid.Replace("EXTRA-B#Height", "100");
								break;

							case 3:
								grid = grid.Replace("EXTRA-B#Height", "180");
								break;

							case 4:
								grid = grid.Replace("EXTRA-B#Height", "290");
								break;

							default:
								grid = grid.Replace("EXTRA-B#Height", "340");
								break;
						}

						var content = VisualizePair(bracketsInfo, bracketsInfo.ExtraRounds[1].Brackets, area, useAllAreasContiniousOrder, showPairsOrder);
						grid = grid.Replace("#EXTRA_B#", content);
						grid = grid.Replace("EXTRA-B#Visibility", "Collapsed");
					}

					// A placeholder still present here means that group had no bracket. It is
					// cleared, shown as Visible, and given the smallest height of 100.
					if (grid.IndexOf("#EXTRA_A#") != -1)
					{
						grid = grid.Replace("#EXTRA_A#", string.Empty);
						grid = grid.Replace("EXTRA-A#Visibility", "Visible");
						grid = grid.Replace("EXTRA-A#Height", "100");
					}

					if (grid.IndexOf("#EXTRA_B#") != -1)
					{
						grid = grid.Replace("#EXTRA_B#", string.Empty);
						grid = grid.Replace("EXTRA-B#Visibility", "Visible");
						grid = grid.Replace("EXTRA-B#Height", "100");
					}
					// Only pages that carry the final's placeholders get the winner block.
					if (grid.Contains("64-Final#"))
					{
						if (bracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromFinalists || bracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromSemiFinalists)
						{
							grid = PopulateWinnerNew(bracketsInfo, grid, area, showPairsOrder);
						}
					}
				}
			}

			return grid;
		}

		/// <summary>
		/// Builds a single elimination page from one template, filling node slots through the Tag
		/// markers used by FillBracketsNew. Below the bracket it adds either a third-place block or
		/// vertical consolation nodes.
		/// </summary>
		public static string LoadAndFillSingleEliminationBrackets(BracketsInfo bracketsInfo, bool showResultTable = true, bool isOlimpic = false)
		{
			if (bracketsInfo.Main == null)
			{
				return "	<TextBlock TextAlignment=\"Center\" VerticalAlignment =\"Center\" FontSize=\"14\" TextWrapping=\"WrapWithOverflow\">ПРОВЕРЬТЕ ТУРНИРНУЮ КАТЕГОРИЮ. ВОЗМОЖНО ОНА НЕ ПОДТВЕРЖДЕНА!</TextBlock>";
			}

			string bracketsFile;
			var clonedMain = bracketsInfo.Main.Clone() as TournamentPair;

			int finalDepth;
			bool useResultTable;
			// Same size steps as GetPopulatedBrackets, but always one template. useResultTable is
			// true only for the 64 layout, where inner rounds then show only sortition numbers.
			if (bracketsInfo.SportsmenInfo.Count <= 8)
			{
				bracketsFile = "8.xml";
				finalDepth = 3;
				useResultTable = false;
			}
			else if (bracketsInfo.SportsmenInfo.Count <= 16)
			{
				bracketsFile = "16.xml";
				finalDepth = 4;
				useResultTable = false;
			}
			else if (bracketsInfo.SportsmenInfo.Count <= 32)
			{
				bracketsFile = "32.xml";
				finalDepth = 5;
				useResultTable = false;
			}
			else
			{
				bracketsFile = "64.xml";
				finalDepth = 6;
				useResultTable = true;
			}

			// Pads the cloned tree so every first-round slot exists before the Tag markers are
			// filled.
			NormalizeBrackets(clonedMain, 0, finalDepth);

			using (FileStream fileStream = new FileStream($@"Reporting\brackets\Default\{bracketsFile}", FileMode.Open, FileAccess.Read))
			using (StreamReader streamReader = new StreamReader(fileStream))
			{
				string bracketsTemplate = streamReader.ReadToEnd();
				// The last argument is a ref: the fill rewrites bracketsTemplate in place, node by
				// node.
				FillBracketsNew(bracketsInfo, clonedMain, finalDepth, 0, useResultTable, ref bracketsTemplate);
				if (!showResultTable)
				{
					bracketsTemplate = bracketsTemplate.Replace("#RESULT_TABLE#", string.Empty);
				}
				else
				{
					string bracketsTable = GetResultTable(bracketsInfo, isOlimpic);
					bracketsTemplate = bracketsTemplate.Replace("#RESULT_TABLE#", bracketsTable);
				}
				// Olympic mode skips the third-place bracket. Consolation nodes appear only for
				// the "from finalists" schema with 5 to 8 sportsmen; every other case clears the
				// placeholder.
				if (bracketsInfo.ExecutionSchema == ExecutionSchema.SingleEliminationOneThirdPlace && bracketsInfo.SportsmenInfo.Count > 3 && !isOlimpic)
				{
					var thdPlaceNode = GetThirdPlaceNode(bracketsInfo, "ru");
					bracketsTemplate = bracketsTemplate.Replace("#THIRD_PLACE_BRACKET#", thdPlaceNode);
				}
				else if (bracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromFinalists && bracketsInfo.SportsmenInfo.Count > 4 && bracketsInfo.SportsmenInfo.Count <= 8)
				{
					// Consolation groups A and B are stacked one above the other and inserted into
					// the same slot the third-place bracket would use.
					var consolationNodes = GetVerticalConsolidatedNodes(bracketsInfo, "ru");
					bracketsTemplate = bracketsTemplate.Replace("#THIRD_PLACE_BRACKET#", consolationNodes);
				}
				else
				{
					bracketsTemplate = bracketsTemplate.Replace("#THIRD_PLACE_BRACKET#", string.Empty);
				}

				// The place label reads "3" in Olympic mode and "3-4" otherwise.
				bracketsTemplate = bracketsTemplate.Replace("#thirdPlace#", isOlimpic ? "3" : "3-4");
				return bracketsTemplate;
			}
		}

		/// <summary>
		/// Builds a two-column page: consolation group A on the left and B on the right, each with
		/// a heading above and a "bout for 3rd place" caption below, all in Russian.
		/// </summary>
		public static string LoadAndFillConsolidatedBrackets(BracketsInfo bracketsInfo)
		{
			string grid = "<Grid><Grid.ColumnDefinitions><ColumnDefinition Width=\"*\" /><ColumnDefinition Width=\"*\" /></Grid.ColumnDefinitions><Grid Grid.Column=\"0\"><Grid.RowDefinitions><RowDefinition Height=\"Auto\"></RowDefinition><RowDefinition Height=\"*\"></RowDefinition><RowDefinition Height=\"Auto\"></RowDefinition></Grid.RowDefinitions><Border BorderThickness=\"1,1,1,1\" BorderBrush=\"#FFE6E6FA\" Background=\"#FFF8F8FF\"  HorizontalAlignment=\"Stretch\" Grid.Row=\"0\" Margin=\"5,0\"><TextBlock FontSize=\"11\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" Grid.Row=\"0\" Margin=\"3\" FontWeight=\"Bold\">УТЕШИТЕЛЬНЫЕ ПОЕДИНКИ ГРУППЫ \"A\"</TextBlock></Border><Border Grid.Row=\"1\" Margin=\"0,2,0,0\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Center\">#EXTRA_A#</Border><Border BorderThickness=\"1,1,1,1\" BorderBrush=\"#FFE6E6FA\" Background=\"#FFF8F8FF\"  HorizontalAlignment=\"Stretch\" Grid.Row=\"2\" Margin=\"5,0\"><TextBlock FontSize=\"11\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" Grid.Row=\"0\" Margin=\"3\" FontWeight=\"Bold\">ПОЕДИНОК ЗА 3-е МЕСТО</TextBlock></Border></Grid><Grid Grid.Column=\"1\"><Grid.RowDefinitions><RowDefinition Height=\"Auto\"></RowDefinition><RowDefinition Height=\"*\"></RowDefinition><RowDefinition Height=\"Auto\"></RowDefinition></Grid.RowDefinitions><Border BorderThickness=\"1,1,1,1\" BorderBrush=\"#FFE6E6FA\" Background=\"#FFF8F8FF\"  HorizontalAlignment=\"Stretch\" Grid.Row=\"0\" Margin=\"5,0\"><TextBlock FontSize=\"11\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" Grid.Row=\"0\" Margin=\"3\" FontWeight=\"Bold\">УТЕШИТЕЛЬНЫЕ ПОЕДИНКИ ГРУППЫ \"B\"</TextBlock></Border><Border Grid.Row=\"1\" Margin=\"0,2,0,0\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Center\">#EXTRA_B#</Border><Border BorderThickness=\"1,1,1,1\" BorderBrush=\"#FFE6E6FA\" Background=\"#FFF8F8FF\"  HorizontalAlignment=\"Stretch\" Grid.Row=\"2\" Margin=\"5,0\"><TextBlock FontSize=\"11\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" Grid.Row=\"0\" Margin=\"3\" FontWeight=\"Bold\">ПОЕДИНОК ЗА 3-е МЕСТО</TextBlock></Border></Grid></Grid>";
			if (bracketsInfo.ExtraRounds.Count > 0 && bracketsInfo.ExtraRounds[0].Brackets != null)
			{
				// Trees deeper than 3 are wrapped in a Viewbox so they scale down to the column.
				// The placeholder is put back inside the wrapper so the next Replace fills it.
				if (BracketsHelper.GetMaxDepth(bracketsInfo.ExtraRounds[0].Brackets) > 3)
				{
					grid = grid.Replace("#EXTRA_A#", "<Viewbox Stretch=\"Uniform\">#EXTRA_A#</Viewbox>");
				}
				// No area letter and no continuous numbering, so order labels show only the plain
				// number.
				var content = VisualizePair(bracketsInfo, bracketsInfo.ExtraRounds[0].Brackets, null, false);
				grid = grid.Replace("#EXTRA_A#", content);
			}

			if (bracketsInfo.ExtraRounds.Count > 1 && bracketsInfo.ExtraRounds[1] != null)
			{
				if (BracketsHelper.GetMaxDepth(bracketsInfo.ExtraRounds[1].Brackets) > 3)
				{
					grid = grid.Replace("#EXTRA_B#", "<Viewbox Stretch=\"Uniform\">#EXTRA_B#</Viewbox>");
				}
				var content = VisualizePair(bracketsInfo, bracketsInfo.ExtraRounds[1].Brackets, null, false);
				grid = grid.Replace("#EXTRA_B#", content);
			}

			// Groups with no bracket leave their placeholder, which is cleared so the column is
			// just empty.
			if (grid.IndexOf("#EXTRA_A#") != -1)
			{
				grid = grid.Replace("#EXTRA_A#", string.Empty);
			}

			if (grid.IndexOf("#EXTRA_B#") != -1)
			{
				grid = grid.Replace("#EXTRA_B#", string.Empty);
			}

			return grid;
		}

		/// <summary>
		/// Walks the tree in preorder, left before right, filling each node's placeholders in the
		/// template. A placeholder is the node's NodeName followed by a suffix such as #FIO, #Team,
		/// #Sort, #Score, #Ord, #Width, #Opacity or #Background.
		/// </summary>
		private static void FillBracketsModern(BracketsInfo bracketsInfo, bool useAllAreasContiniousOrder, TournamentPair node, int finalDepth, int currentDepth, bool useSortitionNumbers, string area, ref string grid, bool showPairsOrder)
		{
			if (node == null)
			{
				return;
			}

			string fio = string.Empty;
			string sortitionNumber = string.Empty;
			string team = string.Empty;

			// A node whose PersonId matches no sportsman, including padded empty slots, gets empty
			// name, team and sortition text.
			var foundSportsman = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == node.PersonId);
			if (foundSportsman != null)
			{
				// Continuous numbering swaps the per-area sortition number for the sportsman's
				// ContinuousNumber.
				sortitionNumber = useAllAreasContiniousOrder ? foundSportsman.ContinuousNumber.ToString() : foundSportsman.SortitionNumber.ToString();
				fio = foundSportsman.Name;
				team = foundSportsman.Team;
			}
			// With pair order hidden, the width goes to 0 before anything else can set it to 30.
			if (!showPairsOrder)
			{
				grid = grid.Replace(node.NodeName + "#Width", "0");
			}
			// Because "#" follows the name, "X_1L#FIO" is never a prefix of a deeper node's
			// "X_1L_2L#FIO", so each Replace hits only this node's fields.
			grid = grid.Replace(node.NodeName + "#FIO", EscapeMarkup(fio));
			grid = grid.Replace(node.NodeName + "#Team", EscapeMarkup(team.ToUpper()));
			grid = grid.Replace(node.NodeName + "#Sort", sortitionNumber);
			// A null score is written as empty text.
			grid = grid.Replace(node.NodeName + "#Score", node.Score ?? string.Empty);

			// First-round slot: the order column shows the sortition number instead of a pair
			// order.
			if (currentDepth == finalDepth)
			{
				grid = grid.Replace(node.NodeName + "#Ord", sortitionNumber);

				if (node.PersonId != Guid.Empty)
				{
					// A left first-round slot whose right sibling is empty is a bye. It is dimmed
					// to 0.6 opacity.
					if (node.NodeName.EndsWith("L") && node.Parent.Right.PersonId == Guid.Empty)
					{
						grid = grid.Replace(node.NodeName + "#Opacity", "0.6");
					}
					else
					{
						grid = grid.Replace(node.NodeName + "#Opacity", "1");
					}

				}
				else
				{
					// Empty slots get a LightGray background. The next Replace turns any
					// Background placeholder still left into Transparent.
					grid = grid.Replace(node.NodeName + "#Background", "LightGray");
				}
				grid = grid.Replace(node.NodeName + "#Background", "Transparent");
			}
			else
			{
				// Order 0 with the same person as the left child means the sportsman moved up
				// without a bout, for example from padding. That slot hides its order column.
				if (node.Order == 0 && node.Left != null && node.Left.PersonId == node.PersonId)
				{
					grid = grid.Replace(node.NodeName + "#Ord", string.Empty);
					grid = grid.Replace(node.NodeName + "#Width", "0");
				}
				else
				{
					grid = grid.Replace(node.NodeName + "#Width", "30");
					// Empty third-place nodes (names beginning with "Th") that have no order get a
					// blank order label.
					if (node.Order == 0 && node.NodeName != null && node.NodeName.StartsWith("Th") && node.PersonId == Guid.Empty)
					{
						grid = grid.Replace(node.NodeName + "#Ord", string.Empty);
					}
					else
					{
						// With area "B" and order 3 the label is "B 3". With no area it is just
						// "3".
						var orderPadding = node.Order > 9 ? "   " : " ";
						var str = string.IsNullOrEmpty(area) ? node.Order.ToString() : area.ToUpper() + orderPadding + node.Order.ToString();
						grid = grid.Replace(node.NodeName + "#Ord", str);
					}
				}

			}
			// Children are filled at currentDepth + 1, so padded leaves reach finalDepth and take
			// the first-round branch above.
			FillBracketsModern(bracketsInfo, useAllAreasContiniousOrder, node.Left, finalDepth, currentDepth + 1, useSortitionNumbers, area, ref grid, showPairsOrder);
			FillBracketsModern(bracketsInfo, useAllAreasContiniousOrder, node.Right, finalDepth, currentDepth + 1, useSortitionNumbers, area, ref grid, showPairsOrder);
		}
		/// <summary>
		/// The variant for 32- and 64-slot templates. It follows the same walk as
		/// FillBracketsModern, but first-round slots show "name. TEAM" in the FIO field, and any
		/// node whose person also holds the parent's slot gets a Gold highlight.
		/// </summary>
		private static void FillBrackets32Modern(BracketsInfo bracketsInfo, bool useAllAreasContiniousOrder, TournamentPair node, int finalDepth, int currentDepth, bool useSortitionNumbers, string area, ref string grid, bool showPairsOrder)
		{
			if (node == null)
			{
				return;
			}

			string fio = string.Empty;
			string sortitionNumber = string.Empty;
			string team = string.Empty;

			var foundSportsman = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == node.PersonId);
			if (!showPairsOrder)
			{
				grid = grid.Replace(node.NodeName + "#Width", "0");
			}
			if (foundSportsman != null)
			{
				sortitionNumber = useAllAreasContiniousOrder ? foundSportsman.ContinuousNumber.ToString() : foundSportsman.SortitionNumber.ToString();
				fio = foundSportsman.Name;
				team = foundSportsman.Team.ToUpper();
			}
			grid = grid.Replace(node.NodeName + "#Score", node.Score ?? string.Empty);

			if (currentDepth == finalDepth)
			{
				// For example, name "Ivanov" with team "x" becomes "Ivanov. X", escaped.
				grid = grid.Replace(node.NodeName + "#FIO", EscapeMarkup(fio + ". " + team.ToUpper()));
				grid = grid.Replace(node.NodeName + "#Ord", sortitionNumber);
				if (node.PersonId != Guid.Empty)
				{
					// A dimmed bye slot sets its Gold placeholder to Transparent here, before the
					// general Gold rule runs below.
					if (node.NodeName.EndsWith("L") && node.Parent.Right.PersonId == Guid.Empty)
					{
						grid = grid.Replace(node.NodeName + "#Opacity", "0.6");
						grid = grid.Replace(node.NodeName + "#Gold", "Transparent");
					}
					else
					{
						grid = grid.Replace(node.NodeName + "#Opacity", "1");
					}

				}
				else
				{
					grid = grid.Replace(node.NodeName + "#Background", "LightGray");
					grid = grid.Replace(node.NodeName + "#Opacity", "1");
				}
				grid = grid.Replace(node.NodeName + "#Background", "Transparent");
			}
			else
			{
				grid = grid.Replace(node.NodeName + "#FIO", EscapeMarkup(fio));
				if (node.Order == 0 && node.Left != null && node.Left.PersonId == node.PersonId)
				{
					grid = grid.Replace(node.NodeName + "#Ord", string.Empty);
					grid = grid.Replace(node.NodeName + "#Width", "0");
				}
				else
				{
					grid = grid.Replace(node.NodeName + "#Width", "30");
					if (node.Order == 0 && node.NodeName != null && node.NodeName.StartsWith("Th") && node.PersonId == Guid.Empty)
					{
						grid = grid.Replace(node.NodeName + "#Ord", string.Empty);
					}
					else
					{
						var orderPadding = node.Order > 9 ? "   " : " ";
						var str = string.IsNullOrEmpty(area) ? node.Order.ToString() : area.ToUpper() + orderPadding + node.Order.ToString();
						grid = grid.Replace(node.NodeName + "#Ord", str);
					}
				}

			}

			grid = grid.Replace(node.NodeName + "#Sort", sortitionNumber);
			// The person who also occupies the parent node moved on from this slot, so the slot is
			// marked Gold. Empty persons and the root, which has no parent, stay Transparent.
			if (node.PersonId != Guid.Empty && node.Parent != null && node.PersonId == node.Parent.PersonId)
			{
				grid = grid.Replace(node.NodeName + "#Gold", "Gold");
			}
			else
			{
				grid = grid.Replace(node.NodeName + "#Gold", "Transparent");
			}

			FillBrackets32Modern(bracketsInfo, useAllAreasContiniousOrder, node.Left, finalDepth, currentDepth + 1, useSortitionNumbers, area, ref grid, showPairsOrder);
			FillBrackets32Modern(bracketsInfo, useAllAreasContiniousOrder, node.Right, finalDepth, currentDepth + 1, useSortitionNumbers, area, ref grid, showPairsOrder);
		}
		/// <summary>
		/// Fills slots that are marked in the template by attributes such as Tag="name"&gt;. The
		/// person's markup is inserted right after the closing "&gt;", so the Tag attribute stays
		/// in place.
		/// </summary>
		private static void FillBracketsNew(BracketsInfo bracketsInfo, TournamentPair node, int finalDepth, int currentDepth, bool useSortitionNumbers, ref string grid)
		{
			if (node == null)
			{
				return;
			}

			// Replace targets the whole marker, closing ">" included, so it matches only the
			// element whose tag is exactly this node's name.
			string marker = $"Tag=\"{node.NodeName}\">";

			string fio;
			if (currentDepth == 0 || currentDepth == finalDepth)
			{
				fio = $"{marker}{GetFullPersonInfo(bracketsInfo, node.PersonId)}";
			}
			else
			{
				// With useSortitionNumbers on, inner rounds below depth 1 show only the sortition
				// number. The root, depth 1 and first-round slots keep full info.
				if (useSortitionNumbers && currentDepth > 1)
				{
					fio = $"{marker}{GetSportsmanSortitionInfo(bracketsInfo, node.PersonId)}";
				}
				else
				{
					fio = $"{marker}{GetFullPersonInfo(bracketsInfo, node.PersonId)}";
				}
			}
			// Padded nodes always show full info, whatever their depth.
			if (node.Normalized)
			{
				fio = $"{marker}{GetFullPersonInfo(bracketsInfo, node.PersonId)}";
			}
			grid = grid.Replace(marker, fio);

			FillBracketsNew(bracketsInfo, node.Left, finalDepth, currentDepth + 1, useSortitionNumbers, ref grid);
			FillBracketsNew(bracketsInfo, node.Right, finalDepth, currentDepth + 1, useSortitionNumbers, ref grid);
		}
		/// <summary>
		/// An older placeholder scheme: a quoted node name such as "\"X_1L\"" is swapped for a
		/// quoted text value. This means the template keeps these names inside attribute values.
		/// </summary>
		private static void FillBrackets(BracketsInfo bracketsInfo, TournamentPair node, int finalDepth, int currentDepth, bool useSortitionNumbers, ref string grid)
		{
			if (node == null)
			{
				return;
			}

			// Including the quotes stops a name from also matching inside a longer name.
			string key = $"\"{node.NodeName}\"";

			string fio;
			if (currentDepth == 0 || currentDepth == finalDepth)
			{
				fio = $"\"{GetPersonInfo(bracketsInfo, node.PersonId, true)}\"";
			}
			else
			{
				if (useSortitionNumbers)
				{
					fio = $"\"{GetPersonSortition(bracketsInfo, node.PersonId)}\"";
				}
				else
				{
					fio = $"\"{GetPersonInfo(bracketsInfo, node.PersonId, true, false)}\"";
				}
			}
			if (node.Normalized)
			{
				fio = $"\"{GetPersonInfo(bracketsInfo, node.PersonId, true)}\"";
			}
			grid = grid.Replace(key, fio);

			FillBrackets(bracketsInfo, node.Left, finalDepth, currentDepth + 1, useSortitionNumbers, ref grid);
			FillBrackets(bracketsInfo, node.Right, finalDepth, currentDepth + 1, useSortitionNumbers, ref grid);
		}

		/// <summary>
		/// Pads the tree so every path reaches limitDepth. A missing left child copies the parent's
		/// PersonId, so the parent's person appears as if they came up from the first round; a
		/// missing right child is empty. New nodes are named parent name + "_" + depth + "L" or
		/// "R".
		/// </summary>
		private static void NormalizeBrackets(TournamentPair node, int currentDepth, int limitDepth, List<Guid> normilized = null)
		{
			if (normilized == null)
			{
				normilized = new List<Guid>();
			}

			// Stops at any node deeper than the limit, so existing nodes beyond it are left as
			// they are.
			if (currentDepth > limitDepth)
			{
				return;
			}

			// currentDepth now holds the depth of the children. With limit 3: root 0 → 1, … a leaf
			// at 3 → 4, where 4 <= 3 fails and nothing more is added.
			currentDepth++;
			if (node?.Left != null)
			{
				NormalizeBrackets(node.Left, currentDepth, limitDepth, normilized);
			}
			else if (currentDepth <= limitDepth && node != null)
			{
				// For example, root "M0" with no left child gains "M0_1L" at Depth 1, marked
				// Normalized, and that child is then padded in turn.
				node.Left = new TournamentPair()
				{
					PersonId = node.PersonId,
					Parent = node,
					Depth = currentDepth,
					NodeName = $"{node.NodeName}_{currentDepth}L",
					Normalized = true
				};
				NormalizeBrackets(node.Left, currentDepth, limitDepth, normilized);
			}

			if (node?.Right != null)
			{
				NormalizeBrackets(node.Right, currentDepth, limitDepth, normilized);
			}
			else if (currentDepth <= limitDepth && node != null)
			{
				// The right pad has an empty PersonId, which the fill methods treat as an empty
				// slot (LightGray background, dimmed left sibling).
				node.Right = new TournamentPair()
				{
					PersonId = Guid.Empty,
					Parent = node,
					Depth = currentDepth,
					NodeName = $"{node.NodeName}_{currentDepth}R",
					Normalized = true
				};
				NormalizeBrackets(node.Right, currentDepth, limitDepth, normilized);
			}
		}

		/// <summary>
		/// Lays out one card per round-robin round in a wrapping panel at most 900 wide. The area
		/// letter is left out when useAreaLetter is off.
		/// </summary>
		private static string GetRrBracketsContent(BracketsInfo bracketsInfo, bool useAllAreasContiniousOrder, int area, bool useAreaLetter, bool showPairsOrder)
		{
			StringBuilder mainContent = new StringBuilder();
			mainContent.Append("<Grid Margin=\"5\"><Grid.RowDefinitions><RowDefinition Height=\" * \"></RowDefinition><RowDefinition Height=\"Auto\"></RowDefinition><RowDefinition Height=\" * \"></RowDefinition></Grid.RowDefinitions><Grid.ColumnDefinitions><ColumnDefinition Width=\" * \"></ColumnDefinition><ColumnDefinition Width=\"Auto\"></ColumnDefinition><ColumnDefinition Width=\" * \"></ColumnDefinition></Grid.ColumnDefinitions><WrapPanel Grid.Row=\"1\" Grid.Column=\"1\" MaxWidth=\"900\">");

			string areaLetter = useAreaLetter ? ((char)(64 + area)).ToString() : string.Empty;
			// Each round's single pair is drawn as its own small bracket grid. The Select is lazy
			// and runs as the foreach reads it.
			var pairnodes = bracketsInfo.RoundRobin.Rounds.Select(round => VisualizePair(bracketsInfo, round.Pair, areaLetter, useAllAreasContiniousOrder, showPairsOrder));
			foreach (var pair in pairnodes)
			{
				mainContent.Append("<Border Margin=\"10\" Padding=\"2\">");
				mainContent.Append(pair);
				mainContent.Append("</Border>");
			}

			mainContent.Append("</WrapPanel></Grid>");

			return mainContent.ToString();
		}

		/// <summary>
		/// Builds a bracket by nesting grids: each node sits in the right column beside a two-row
		/// left column, which holds the left subtree above and the right subtree below.
		/// </summary>
		private static string VisualizeBrackets(BracketsInfo bracketsInfo, TournamentPair node, bool isRight = false, int depth = 0)
		{
			if (node == null)
			{
				return string.Empty;
			}

			// Placeholders carry the depth, such as "2_#LEFT_NODE#", so each level replaces its
			// own marks rather than those of the nested grids.
			var outterGrid = $"<Grid Margin=\"0\"><Grid.ColumnDefinitions><ColumnDefinition Width=\" * \"></ColumnDefinition><ColumnDefinition Width=\"Auto\"></ColumnDefinition></Grid.ColumnDefinitions><Grid.RowDefinitions><RowDefinition Height=\" * \"></RowDefinition><RowDefinition Height=\" * \"></RowDefinition></Grid.RowDefinitions><Border Grid.Column=\"1\" Grid.Row=\"0\" Grid.RowSpan=\"2\">{depth}_#CURRENT_NODE#</Border><Border Grid.Column=\"0\" Grid.Row=\"0\">{depth}_#LEFT_NODE#</Border><Border Grid.Column=\"0\" Grid.Row=\"1\">{depth}_#RIGHT_NODE#</Border></Grid>";

			string currentNodeContent = FillNode(bracketsInfo, node, depth);
			string desk = outterGrid.Replace($"{depth}_#CURRENT_NODE#", currentNodeContent);

			// After the increment, depth - 1 refers back to this node's placeholders while depth
			// is handed to the children.
			depth++;
			string leftNodeContent = (node.Left != null) ? VisualizeBrackets(bracketsInfo, node.Left, false, depth) : string.Empty;
			string leftDesk = desk.Replace($"{depth - 1}_#LEFT_NODE#", leftNodeContent);

			string rightNodeContent = (node.Left != null) ? VisualizeBrackets(bracketsInfo, node.Right, true, depth) : string.Empty;
			return leftDesk.Replace($"{depth - 1}_#RIGHT_NODE#", rightNodeContent);
		}

		/// <summary>
		/// Renders one node: a bordered name box with connector lines on its left, drawn only
		/// toward children that exist.
		/// </summary>
		private static string FillNode(BracketsInfo bracketsInfo, TournamentPair node, int depth)
		{
			string output = GetGridContainer(depth);
			if (node == null)
			{
				return string.Empty;
			}

			string fioBlock = $"<Border BorderThickness=\"1\" Padding=\"0\" Margin=\"0,2\" BorderBrush=\"Gray\" Background=\"#background#\"><TextBlock Width=\"135\" FontSize=\"10\">{depth}_#FULL_NAME#</TextBlock></Border>";
			fioBlock = fioBlock.Replace($"{depth}_#FULL_NAME#", GetPersonInfo(bracketsInfo, node.PersonId, false));
			// Padded nodes get a faint background; real nodes are Transparent.
			fioBlock = fioBlock.Replace("#background#", node.Normalized ? "#FFF8F8FF" : "Transparent");

			output = output.Replace($"{depth}_#PERSON_INFO#", fioBlock);
			// A top connector appears only when there is a left child, a bottom connector only
			// when there is a right child. Otherwise the slot is emptied.
			if (node.Left != null)
			{
				string topDesk = GetTopConnectionLines();
				output = output.Replace($"{depth}_#TOP_CONNECTOR#", topDesk);
			}
			else
			{
				output = output.Replace($"{depth}_#TOP_CONNECTOR#", string.Empty);
			}

			if (node.Right != null)
			{
				string bottomDesk = GetBottomConnectionLines();
				output = output.Replace($"{depth}_#BOTTOM_CONNECTOR#", bottomDesk);
			}
			else
			{
				output = output.Replace($"{depth}_#BOTTOM_CONNECTOR#", string.Empty);
			}

			return output;
		}

		/// <summary>
		/// Returns escaped text such as "7- Short (Team)". The sortition prefix appears only on
		/// request and the team only when displayTeamInfo is true. Empty or unknown ids give an
		/// empty string.
		/// </summary>
		private static string GetPersonInfo(BracketsInfo bracketsInfo, Guid id, bool addSortitionNUmber = false, bool displayTeamInfo = true)
		{
			if (id == Guid.Empty)
			{
				return string.Empty;
			}

			var foundSportsman = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == id);
			if (foundSportsman != null)
			{
				var fio = GlobalHelper.GetShortNameFromString(foundSportsman.Name);
				var sortitionNumber = addSortitionNUmber ? $"{foundSportsman.SortitionNumber}- " : string.Empty;
				if (displayTeamInfo)
				{
					return EscapeMarkup(sortitionNumber + fio + " (" + foundSportsman.Team + ")");
				}

				return EscapeMarkup(sortitionNumber + fio);
			}

			return string.Empty;
		}
		/// <summary>
		/// Fills the name/team template. Strings are immutable and Replace returns new ones, so the
		/// shared template field is never changed.
		/// </summary>
		private static string GetSportsmanInfo(BracketsInfo bracketsInfo, Guid id)
		{
			string result = _sportsmanInfo.Clone().ToString();
			if (id == Guid.Empty)
			{
				return result.Replace("##FIO##", string.Empty).Replace("##Team##", string.Empty);
			}

			var foundSportsman = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == id);
			if (foundSportsman != null)
			{
				result = result.Replace("##FIO##", EscapeMarkup(foundSportsman.Name));
				result = result.Replace("##Team##", EscapeMarkup(foundSportsman.Team.ToUpper()));
				return result;
			}

			return result.Replace("##FIO##", string.Empty).Replace("##Team##", string.Empty);
		}
		/// <summary>
		/// Fills the template with sortition number, full name and team, all escaped except the
		/// number. An empty or unknown id clears all three placeholders.
		/// </summary>
		private static string GetFullPersonInfo(BracketsInfo bracketsInfo, Guid id)
		{
			string result = _fullSportsmanInfo.Clone().ToString();
			if (id == Guid.Empty)
			{
				return result.Replace("##SORTITIONNUMBER##", string.Empty).Replace("##FIO##", string.Empty).Replace("##Team##", string.Empty);
			}

			var foundSportsman = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == id);
			if (foundSportsman != null)
			{
				result = result.Replace("##SORTITIONNUMBER##", foundSportsman.SortitionNumber.ToString());
				result = result.Replace("##FIO##", EscapeMarkup(foundSportsman.Name));
				result = result.Replace("##Team##", EscapeMarkup(foundSportsman.Team));
				return result;
			}

			return result.Replace("##SORTITIONNUMBER##", string.Empty).Replace("##FIO##", string.Empty).Replace("##Team##", string.Empty);
		}
		/// <summary>
		/// Like GetFullPersonInfo but without team.
		/// </summary>
		private static string GetShortPersonInfo(BracketsInfo bracketsInfo, Guid id)
		{
			if (id == Guid.Empty)
			{
				return _shortSportsmanInfo.Clone().ToString().Replace("##SORTITIONNUMBER##", string.Empty).Replace("##FIO##", string.Empty);
			}

			var foundSportsman = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == id);
			if (foundSportsman != null)
			{
				return _shortSportsmanInfo.Clone().ToString().Replace("##SORTITIONNUMBER##", foundSportsman.SortitionNumber.ToString()).Replace("##FIO##", EscapeMarkup(foundSportsman.Name));
			}

			return _shortSportsmanInfo.Clone().ToString().Replace("##SORTITIONNUMBER##", string.Empty).Replace("##FIO##", string.Empty);
		}
		/// <summary>
		/// Fills the narrow sortition-only template, or blanks it for empty or unknown ids.
		/// </summary>
		private static string GetSportsmanSortitionInfo(BracketsInfo bracketsInfo, Guid id)
		{
			if (id == Guid.Empty)
			{
				return _sportsmanSortitionInfo.Clone().ToString().Replace("##SORTITIONNUMBER##", string.Empty);
			}

			var foundSportsman = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == id);
			if (foundSportsman != null)
			{
				return _sportsmanSortitionInfo.Clone().ToString().Replace("##SORTITIONNUMBER##", foundSportsman.SortitionNumber.ToString());
			}

			return _sportsmanSortitionInfo.Clone().ToString().Replace("##SORTITIONNUMBER##", string.Empty);
		}
		/// <summary>
		/// Overload over a plain list. It always includes the team in parentheses.
		/// </summary>
		private static string GetPersonInfo(List<ShortSportsmanInfo> sportsmen, Guid id, bool addSortitionNUmber = false)
		{
			if (id == Guid.Empty)
			{
				return string.Empty;
			}

			var foundSportsman = sportsmen.FirstOrDefault(s => s.Id == id);
			if (foundSportsman != null)
			{
				var fio = GlobalHelper.GetShortNameFromString(foundSportsman.Name);
				var sortitionNumber = addSortitionNUmber ? $"{foundSportsman.SortitionNumber}- " : string.Empty;
				return EscapeMarkup(sortitionNumber + fio + " (" + foundSportsman.Team + ")");
			}

			return string.Empty;
		}
		/// <summary>
		/// Returns only the sortition number as text, or an empty string.
		/// </summary>
		private static string GetPersonSortition(BracketsInfo bracketsInfo, Guid id)
		{
			if (id == Guid.Empty)
			{
				return string.Empty;
			}

			var foundSportsman = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == id);
			if (foundSportsman != null)
			{
				return foundSportsman.SortitionNumber.ToString();
			}

			return string.Empty;
		}

		/// <summary>
		/// Cell layout for FillNode: the person box sits in the middle Auto row of column 1, beside
		/// a two-row connector column. The isEmpty form has no connector placeholders.
		/// </summary>
		private static string GetGridContainer(int depth, bool isEmpty = false)
		{
			if (!isEmpty)
			{
				return $"<Grid><Grid.ColumnDefinitions><ColumnDefinition Width=\"*\"></ColumnDefinition><ColumnDefinition Width=\"Auto\"></ColumnDefinition></Grid.ColumnDefinitions><Grid.RowDefinitions><RowDefinition Height=\"*\"></RowDefinition><RowDefinition Height=\"Auto\"></RowDefinition><RowDefinition Height=\"*\"></RowDefinition></Grid.RowDefinitions><Border Grid.Column=\"1\" Grid.Row=\"1\">{depth}_#PERSON_INFO#</Border><Grid Grid.Row=\"0\" Grid.RowSpan=\"3\" Grid.Column=\"0\"><Grid.RowDefinitions><RowDefinition Height=\" * \"></RowDefinition><RowDefinition Height=\" * \"></RowDefinition></Grid.RowDefinitions><Border Grid.Row=\"0\">{depth}_#TOP_CONNECTOR#</Border><Border Grid.Row=\"1\">{depth}_#BOTTOM_CONNECTOR#</Border></Grid></Grid>";
			}
			else
			{
				return $"<Grid><Grid.ColumnDefinitions><ColumnDefinition Width=\"*\"></ColumnDefinition><ColumnDefinition Width=\"Auto\"></ColumnDefinition></Grid.ColumnDefinitions><Grid.RowDefinitions><RowDefinition Height=\"*\"></RowDefinition><RowDefinition Height=\"Auto\"></RowDefinition><RowDefinition Height=\"*\"></RowDefinition></Grid.RowDefinitions><Border Grid.Column=\"1\" Grid.Row=\"1\">{depth}_#PERSON_INFO#</Border><Grid Grid.Row=\"0\" Grid.RowSpan=\"3\" Grid.Column=\"0\"><Grid.RowDefinitions><RowDefinition Height=\" * \"></RowDefinition><RowDefinition Height=\" * \"></RowDefinition></Grid.RowDefinitions><Border Grid.Row=\"0\"></Border><Border Grid.Row=\"1\"></Border></Grid></Grid>";
			}
		}
		/// <summary>
		/// Two 10-wide columns. The lower-right cell draws left and bottom edges, and a top edge
		/// runs across the lower-left cell, forming the elbow toward the upper child.
		/// </summary>
		private static string GetTopConnectionLines()
		{
			return "<Grid><Grid.ColumnDefinitions><ColumnDefinition Width=\"10\"></ColumnDefinition><ColumnDefinition Width=\"10\"></ColumnDefinition></Grid.ColumnDefinitions><Grid.RowDefinitions><RowDefinition Height=\"*\"></RowDefinition><RowDefinition Height=\"*\"></RowDefinition></Grid.RowDefinitions><Border BorderThickness=\"1,0,0,1\" BorderBrush=\"Gray\" Grid.Row=\"1\" Grid.Column=\"1\"></Border><Border BorderThickness=\"0,1,0,0\" BorderBrush=\"Gray\" Grid.Row=\"1\" Grid.Column=\"0\"></Border></Grid>";
		}
		/// <summary>
		/// The mirror elbow for the lower child: left and top edges in the upper-right cell, with
		/// the same top edge in the lower-left cell.
		/// </summary>
		private static string GetBottomConnectionLines()
		{
			return "<Grid><Grid.ColumnDefinitions><ColumnDefinition Width=\"10\"></ColumnDefinition><ColumnDefinition Width=\"10\"></ColumnDefinition></Grid.ColumnDefinitions><Grid.RowDefinitions><RowDefinition Height=\"*\"></RowDefinition><RowDefinition Height=\"*\"></RowDefinition></Grid.RowDefinitions><Border BorderThickness=\"1,1,0,0\" BorderBrush=\"Gray\" Grid.Row=\"0\" Grid.Column=\"1\"></Border><Border BorderThickness=\"0,1,0,0\" BorderBrush=\"Gray\" Grid.Row=\"1\" Grid.Column=\"0\"></Border></Grid>";
		}

		/// <summary>
		/// Wraps the first extra round's bracket under a "bout for 3rd place" heading, inside a
		/// Viewbox so it scales to its slot. The lang argument does not change the text here.
		/// </summary>
		private static string GetThirdPlaceNode(BracketsInfo bracketsInfo, string lang = "ru")
		{
			string result = "<Viewbox Stretch=\"Uniform\"><Grid VerticalAlignment=\"Stretch\"><Grid.RowDefinitions><RowDefinition Height=\"Auto\"></RowDefinition><RowDefinition Height=\"*\"></RowDefinition></Grid.RowDefinitions><Border BorderThickness=\"1\" BorderBrush=\"#FFE6E6FA\" Background=\"#FFF8F8FF\" HorizontalAlignment=\"Stretch\"  Grid.Row=\"0\" Margin=\"0,0,0,10\"><TextBlock HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" FontWeight=\"Bold\" FontSize=\"11\" Margin=\"0,2\" >ПОЕДИНОК ЗА 3-е МЕСТО</TextBlock></Border><Border Grid.Row=\"1\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Center\">#EXTRA_BRACKET#</Border></Grid></Viewbox>";
			var content = VisualizePair(bracketsInfo, bracketsInfo.ExtraRounds[0].Brackets);
			return result.Replace("#EXTRA_BRACKET#", content);
		}
		/// <summary>
		/// Stacks repechage groups A and B vertically. "en" switches the heading text; any other
		/// value keeps Russian.
		/// </summary>
		private static string GetVerticalConsolidatedNodes(BracketsInfo bracketsInfo, string lang = "ru")
		{
			string leftText = "УТЕШИТЕЛЬНЫЕ ПОЕДИНКИ ГРУППЫ ";
			if (lang == "en")
			{
				leftText = "REPACHAGE OF POOL ";
			}

			string grid = "<Viewbox Stretch=\"Uniform\"><Grid VerticalAlignment=\"Stretch\"><Grid.RowDefinitions><RowDefinition Height=\"Auto\"></RowDefinition><RowDefinition Height=\"*\"></RowDefinition><RowDefinition Height=\"Auto\"></RowDefinition><RowDefinition Height=\"*\"></RowDefinition></Grid.RowDefinitions><Border BorderThickness=\"1\" BorderBrush=\"#FFE6E6FA\" Background=\"#FFF8F8FF\" HorizontalAlignment=\"Stretch\"  Grid.Row=\"0\" Margin=\"0,0,0,10\"><TextBlock HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" FontWeight=\"Bold\" FontSize=\"11\" Margin=\"0,2\" >" + leftText + "\"A\"</TextBlock></Border><Border Grid.Row=\"1\" Margin=\"0,30\" HorizontalAlignment=\"Center\">#EXTRA_A#</Border><Border BorderThickness=\"1\" BorderBrush=\"#FFE6E6FA\" Background=\"#FFF8F8FF\" HorizontalAlignment=\"Stretch\"  Grid.Row=\"2\" Margin=\"0,10,0,10\"><TextBlock HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\"  FontWeight=\"Bold\" FontSize=\"11\" Margin=\"0,2\" >" + leftText + "\"B\"</TextBlock></Border><Border Grid.Row=\"3\" Margin=\"0,30\" HorizontalAlignment=\"Center\">#EXTRA_B#</Border></Grid></Viewbox>";

			if (bracketsInfo.ExtraRounds.Count > 0 && bracketsInfo.ExtraRounds[0].Brackets != null)
			{
				var content = VisualizePair(bracketsInfo, bracketsInfo.ExtraRounds[0].Brackets);
				grid = grid.Replace("#EXTRA_A#", content);
			}

			if (bracketsInfo.ExtraRounds.Count > 1 && bracketsInfo.ExtraRounds[1] != null)
			{
				var content = VisualizePair(bracketsInfo, bracketsInfo.ExtraRounds[1].Brackets);
				grid = grid.Replace("#EXTRA_B#", content);
			}
			if (grid.IndexOf("#EXTRA_A#") != -1)
			{
				grid = grid.Replace("#EXTRA_A#", string.Empty);
			}

			if (grid.IndexOf("#EXTRA_B#") != -1)
			{
				grid = grid.Replace("#EXTRA_B#", string.Empty);
			}

			return grid;
		}

		/// <summary>
		/// Builds result table rows for the template's #RESULT_TABLE# slot. The rows use Grid.Row
		/// and Grid.Column, so the template's enclosing grid has to define at least three columns.
		/// </summary>
		private static string GetResultTable(BracketsInfo bracketsInfo, bool isOlimpic = false, bool isPattern = false)
		{
			StringBuilder result = new StringBuilder();

			// Keeps places 1–4, or 1–3 in Olympic mode, ordered by place and then by name, so tied
			// third places list alphabetically. isPattern reads PlaceInPatternCategory instead of
			// Place.
			var results = isPattern
				? bracketsInfo.SportsmenInfo.Where(a => a.PlaceInPatternCategory < (isOlimpic ? 4 : 5) && a.PlaceInPatternCategory > 0).OrderBy(a => a.PlaceInPatternCategory).ThenBy(a => a.Name)
					.ToArray()
				: bracketsInfo.SportsmenInfo.Where(a => a.Place < (isOlimpic ? 4 : 5) && a.Place > 0).OrderBy(a => a.Place).ThenBy(a => a.Name).ToArray();

			// Rows appear only once someone holds first place. Until then a single notice says
			// results will show after all bouts in the category are done.
			if (results.Any(p => p.Place == 1) || results.Any(p => p.PlaceInPatternCategory == 1))
			{
				

				// Rows start at Grid.Row 3 (i + 2 with i from 1), below the template's header
				// rows. Three results go in rows 3, 4 and 5.
				for (int i = 1; i <= results.Length; i++)
				{
					var competitor = results[i - 1];
					var place = isPattern ? competitor.PlaceInPatternCategory : competitor.Place;
					result.Append($"<Border Grid.Row = \"{i + 2}\" Grid.Column = \"0\" BorderThickness = \"0,0,0,0.5\" BorderBrush = \"#FF778899\" VerticalAlignment = \"Center\" Margin = \"0\">");
					result.Append($"<TextBlock Text = \"{place}\" FontWeight = \"Normal\" Padding = \"1,0,0,0\" TextAlignment = \"Justify\" Margin = \"2,0,0,0\" HorizontalAlignment = \"Left\" VerticalAlignment = \"Center\" /></Border >");

					result.Append($"<Border Grid.Row = \"{i + 2}\" Grid.Column = \"1\" BorderThickness = \"0,0,0,0.5\" BorderBrush = \"#FF778899\" VerticalAlignment = \"Center\" Margin = \"0\">");
					result.Append("<TextBlock Text = \"" + EscapeMarkup(competitor.Name) + "\" FontWeight = \"Normal\" Padding = \"1,0,0,0\" TextAlignment = \"Justify\" Margin = \"2,0,0,0\" HorizontalAlignment = \"Left\" VerticalAlignment = \"Center\" /></Border >");

					result.Append($"<Border Grid.Row = \"{i + 2}\" Grid.Column = \"2\" BorderThickness = \"0,0,0,0.5\" BorderBrush = \"#FF778899\" VerticalAlignment = \"Center\" Margin = \"0\">");
					result.Append("<TextBlock Text = \"" + EscapeMarkup(competitor.Team.ToUpper()) + "\" FontWeight = \"Normal\" Padding = \"1,0,0,0\" TextAlignment = \"Justify\" Margin = \"2,0,0,0\" HorizontalAlignment = \"Left\" VerticalAlignment = \"Center\" /></Border >");
				}
			}
			else
			{
				result.Append("<Border Grid.Row=\"3\"  Grid.ColumnSpan = \"3\"  BorderThickness=\"0.5\" BorderBrush=\"LightGray\" Margin=\"5\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Stretch\"><TextBlock TextAlignment=\"Center\" Margin=\"5\"  TextWrapping=\"Wrap\">РЕЗУЛЬТАТЫ БУДУТ ОТОБРАЖЕНЫ ПОСЛЕ ЗАВЕРШЕНИЯ ВСЕХ ПОЕДИНКОВ В КАТЕГОРИИ</TextBlock></Border>");
			}
			return result.ToString();
		}

		/// <summary>
		/// Builds a cross table. With N attendees there are N + 1 rows and N + 3 columns: names in
		/// column 0, one column per attendee, then wins and place. With N = 4, wins are in column 5
		/// and place in column 6.
		/// </summary>
		private static string GetRrTableContent(BracketsInfo bracketsInfo, string lang = "ru")
		{
			StringBuilder result = new StringBuilder();
			StringBuilder rows = new StringBuilder();
			string wins = "ПОБЕД";
			string place = "МЕСТО";
			if (lang == "en")
			{
				wins = "WINS";
				place = "PLACE";
			}

			// The extra row holds the header, with attendee names across the top.
			rows.Append("<RowDefinition Height=\"Auto\"></RowDefinition>");
			for (int i = 0; i < bracketsInfo.RoundRobin.Attendies.Count; i++)
			{
				rows.Append("<RowDefinition Height=\"Auto\"></RowDefinition>");
			}

			StringBuilder Columns = new StringBuilder();
			Columns.Append("<ColumnDefinition Width=\"Auto\"></ColumnDefinition>");
			for (int i = 0; i < bracketsInfo.RoundRobin.Attendies.Count; i++)
			{
				Columns.Append("<ColumnDefinition Width=\"Auto\"></ColumnDefinition>");
			}

			Columns.Append("<ColumnDefinition Width=\"Auto\"></ColumnDefinition>");
			Columns.Append("<ColumnDefinition Width=\"Auto\"></ColumnDefinition>");
			// Columns and rows are emitted before the cells because every cell refers to them by
			// index.
			result.Append($"<Grid Margin=\"0\"><Grid.ColumnDefinitions>{Columns}</Grid.ColumnDefinitions><Grid.RowDefinitions>{rows}</Grid.RowDefinitions>");
			result.Append($"<Border Grid.Column=\"{bracketsInfo.RoundRobin.Attendies.Count + 1}\" Grid.Row=\"0\" BorderBrush=\"Black\" BorderThickness=\"0.5\" Width=\"70\"><TextBlock TextAlignment=\"Center\"  VerticalAlignment=\"Center\" >{wins}</TextBlock></Border>");
			result.Append($"<Border Grid.Column=\"{bracketsInfo.RoundRobin.Attendies.Count + 2}\" Grid.Row=\"0\" BorderBrush=\"Black\" BorderThickness=\"0.5\" Width=\"70\"><TextBlock TextAlignment=\"Center\"  VerticalAlignment=\"Center\" >{place}</TextBlock></Border>");
			// Attendee i takes row i + 1 and column i + 1, so each name appears once as a column
			// header and once as a row header.
			for (int i = 0; i < bracketsInfo.RoundRobin.Attendies.Count; i++)
			{
				var attendie = bracketsInfo.RoundRobin.Attendies[i];
				result.Append($"<StackPanel Orientation=\"Vertical\" Grid.Row=\"0\" Grid.Column=\"{i + 1}\"><Border BorderBrush=\"Black\" BorderThickness=\"0.5\" >{GetSportsmanInfo(bracketsInfo, attendie.TournamentPersonId)}</Border></StackPanel>");
				result.Append($"<StackPanel Orientation=\"Horizontal\" Margin=\"0\" Grid.Column=\"0\" Grid.Row=\"{i + 1}\" ><Border BorderBrush=\"Black\" BorderThickness=\"0.5\">{GetSportsmanInfo(bracketsInfo, attendie.TournamentPersonId)}</Border></StackPanel>");
				result.Append($"<Border Grid.Column=\"{bracketsInfo.RoundRobin.Attendies.Count + 1}\" Grid.Row=\"{i + 1}\" BorderBrush=\"Black\" BorderThickness=\"0.5\" Width=\"70\" ><TextBlock TextAlignment=\"Center\"  VerticalAlignment=\"Center\" >{attendie.Wins}</TextBlock></Border>");
				result.Append($"<Border Grid.Column=\"{bracketsInfo.RoundRobin.Attendies.Count + 2}\" Grid.Row=\"{i + 1}\" BorderBrush=\"Black\" BorderThickness=\"0.5\" Width=\"70\" ><TextBlock TextAlignment=\"Center\"  VerticalAlignment=\"Center\" >{attendie.Place}</TextBlock></Border>");
				// The diagonal cell, where an attendee would meet themselves, is greyed out.
				result.Append($"<Border Grid.Column =\"{i + 1}\" Grid.Row=\"{i + 1}\" BorderBrush=\"Black\" BorderThickness=\"0.5\"  Background=\"LightGray\"></Border> ");
			}

			// One cell template, used twice per round so each result shows on both sides of the
			// diagonal.
			var str = "<Border Grid.Column =\"#COLUMN#\" Grid.Row=\"#ROW#\" BorderBrush=\"Black\" BorderThickness=\"0.5\"><TextBlock TextAlignment=\"Center\" VerticalAlignment=\"Center\"  Foreground=\"DarkGray\">#FIO#</TextBlock></Border>";
			foreach (var round in bracketsInfo.RoundRobin.Rounds)
			{
				var fio = EscapeMarkup(GetFullName(bracketsInfo.SportsmenInfo, round.Pair.PersonId, 18));
				// Sortition numbers are used as grid indices. The cells line up only when each
				// attendee's sortition number equals its position in Attendies plus one: left 2
				// against right 3 fills row 2, column 3 and row 3, column 2.
				result.Append(str.Replace("#ROW#", round.Pair.Left.SortitionNumber.ToString()).Replace("#COLUMN#", round.Pair.Right.SortitionNumber.ToString()).Replace("#FIO#", fio));

				result.Append(str.Replace("#COLUMN#", round.Pair.Left.SortitionNumber.ToString()).Replace("#ROW#", round.Pair.Right.SortitionNumber.ToString()).Replace("#FIO#", fio));
			}

			result.Append("</Grid>");
			return result.ToString();
		}

		/// <summary>
		/// Returns the full name, or the short form when length is non-zero and the name is longer
		/// than that. A length of 0 means no limit.
		/// </summary>
		private static string GetFullName(IEnumerable<ShortSportsmanInfo> sportsmen, Guid id, int length = 0)
		{
			var sportsman = sportsmen.FirstOrDefault(s => s.Id == id);
			if (sportsman == null)
			{
				return string.Empty;
			}

			if (length != 0 && sportsman.Name.Length > length)
			{
				return GlobalHelper.GetShortNameFromString(sportsman.Name);
			}

			return sportsman.Name;
		}
		/// <summary>
		/// The public entry point for drawing any single tree as a grid of positioned pair boxes.
		/// </summary>
		public static string VisualizePair(BracketsInfo info, TournamentPair bracket, string areaLetter = null, bool useAllAreasContiniousOrder = false, bool showPairsOrder = true)
		{
			return BracketsVisualize(info, bracket, areaLetter, useAllAreasContiniousOrder, showPairsOrder);
		}

		/// <summary>
		/// Sizes the grid from the category's sportsman count, not from this tree's depth. So a
		/// small extra-round bracket is laid out in a grid as large as the main one.
		/// </summary>
		private static string BracketsVisualize(BracketsInfo info, TournamentPair brackets, string areaLetter, bool useAllAreasContiniousOrder, bool showPairsOrder = true)
		{
			StringBuilder sb = new StringBuilder();
			// Counts that are not powers of two take GetTopPowOfTwo's value. CalculateColumns
			// throws unless the result is a power of two.
			var root = BracketsHelper.IsPowerOfTwo(info.SportsmenInfo.Count) ? info.SportsmenInfo.Count : BracketsHelper.GetTopPowOfTwo(info.SportsmenInfo.Count);
			var depth = BracketsHelper.GetMaxDepth(brackets);
			var rowDefinitions = new StringBuilder();
			// The loop runs through CalculateRows inclusive. For root 8 that is 2·8 − 1 = 15, so
			// 16 Auto rows are defined.
			for (int i = 0; i <= CalculateRows(root); i++)
			{
				rowDefinitions.Append("<RowDefinition Height=\"Auto\"></RowDefinition>");
			}

			var columnDefinitions = new StringBuilder();
			for (int i = 0; i < CalculateColumns(root); i++)
			{
				columnDefinitions.Append("<ColumnDefinition Width=\"100\"></ColumnDefinition>");
			}

			sb.Append($"<Grid Margin=\"0\" VerticalAlignment=\"Stretch\"><Grid.ColumnDefinitions>{columnDefinitions}</Grid.ColumnDefinitions><Grid.RowDefinitions>{rowDefinitions}</Grid.RowDefinitions>");

			StringBuilder brackeInfo = new StringBuilder();
			// The root starts in the middle row and the last column. For root 8 that is row (15 +
			// 1) / 2 = 8 and column 4 − 1 = 3.
			VisualizeNode(info, brackets, (CalculateRows(root) + 1) / 2, CalculateColumns(root) - 1, root, false, brackeInfo, 0, areaLetter, useAllAreasContiniousOrder, showPairsOrder);
			sb.Append(brackeInfo.ToString());

			sb.Append("</Grid>");

			return sb.ToString();
		}

		/// <summary>
		/// Places a node's box at (row, col − 1), spanning two columns, then places its children
		/// one column to the left, count / 2 rows above and below. Connector borders are appended
		/// after both subtrees.
		/// </summary>
		private static void VisualizeNode(BracketsInfo info, TournamentPair node, int row, int col, int count, bool isRight, StringBuilder sbGgidContent, int depth, string area, bool useAllAreasContiniousOrder, bool showPairsOrder)
		{
			if (node is null)
			{
				return;
			}

			var sportsman = info.SportsmenInfo?.FirstOrDefault(i => i.Id == node.PersonId);
			var sortitionNumber = useAllAreasContiniousOrder ? sportsman?.ContinuousNumber.ToString() : sportsman?.SortitionNumber.ToString();
			StringBuilder currentNode = new StringBuilder();
			var margin = "5";
			// In the semifinalist consolation schema, a childless right node one level below the
			// root is pushed down by a 50 top margin.
			if (isRight && depth == 1 && node.Left == null && node.Right == null && info.ExecutionSchema == ExecutionSchema.СonsolationFromSemiFinalists)
			{
				margin = "5,50,5,0";
			}

			// Writes into the caller's tree: leaves lose their order, so no order column is drawn
			// for them.
			if (node.Left == null && node.Right == null)
			{
				node.Order = 0;
			}

			// Same label rule as the template fills, except a whitespace-only area is treated as
			// no area.
			var orderPadding = node.Order > 9 ? "   " : " ";
			var str = string.IsNullOrWhiteSpace(area) ? node.Order.ToString() : area.ToUpper() + orderPadding + node.Order.ToString();
			currentNode.Append($"<Border Grid.Row=\"{row}\" Grid.Column=\"{col - 1}\" Grid.ColumnSpan=\"2\"  Margin=\"{margin}\" BorderThickness=\"1,1,1,1\" BorderBrush=\"#FF778899\"  VerticalAlignment=\"Center\" HorizontalAlignment=\"Stretch\">");
			currentNode.Append("<Grid Margin=\"0\" VerticalAlignment=\"Stretch\">");
			currentNode.Append("<Grid.ColumnDefinitions><ColumnDefinition Width=\"Auto\" /><ColumnDefinition Width=\"Auto\" /><ColumnDefinition Width=\"*\" /></Grid.ColumnDefinitions>");
			currentNode.Append("<Grid.RowDefinitions><RowDefinition Height=\"*\" /><RowDefinition Height=\"*\" /></Grid.RowDefinitions>");
			// The order column is emitted only for pairs with a positive order when showPairsOrder
			// is on. Otherwise the sortition column takes the first place.
			if (showPairsOrder && node.Order > 0)
			{
				currentNode.Append("<Border BorderThickness=\"0,0,0.5,0\" BorderBrush=\"#FF808080\" Background=\"LightGray\" HorizontalAlignment=\"Stretch\" Grid.Column=\"0\" Grid.Row=\"0\" Grid.RowSpan=\"2\">");
				currentNode.Append("<TextBlock Text=\"" + str + "\" FontWeight=\"Bold\" TextAlignment=\"Center\" Width=\"30\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" TextWrapping=\"Wrap\" /></Border>");
			}

			currentNode.Append("<Border BorderThickness=\"0,0,0.5,0\" Padding=\"0,0,0,0\" BorderBrush=\"#FF808080\" Width=\"30\" HorizontalAlignment=\"Stretch\" Grid.Column=\"1\" Grid.Row=\"0\" Grid.RowSpan=\"2\">");
			currentNode.Append("<TextBlock Text=\"" + (sortitionNumber ?? string.Empty) + "\" FontWeight=\"Bold\" TextAlignment=\"Center\" Width=\"30\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" /></Border>");
			currentNode.Append("<Border BorderThickness=\"0,0,0,0\" BorderBrush=\"#FF778899\" Margin=\"0,0,0,0.5\" HorizontalAlignment=\"Stretch\" Grid.Column=\"2\" Grid.Row=\"0\">");
			currentNode.Append("<TextBlock Text=\"" + EscapeMarkup(sportsman?.Name ?? string.Empty) + "\" FontWeight=\"Normal\" Padding=\"1,0,0,0\" TextAlignment=\"Justify\" Margin=\"2,0,0,0\" HorizontalAlignment=\"Stretch\" VerticalAlignment=\"Center\" /></Border>");
			currentNode.Append("<Border BorderThickness=\"0,0,0,0\" BorderBrush=\"#FF808080\" HorizontalAlignment=\"Stretch\" Grid.Column=\"2\" Grid.Row=\"1\">");
			currentNode.Append("<TextBlock Text=\"" + EscapeMarkup(sportsman?.Team.ToUpper() ?? string.Empty) + "\" FontWeight=\"Normal\" FontSize=\"10\" Padding=\"1,0,0,0\" TextAlignment=\"Justify\" Margin=\"2,0,0,0\" HorizontalAlignment=\"Stretch\" VerticalAlignment=\"Center\" /></Border></Grid></Border>");
			sbGgidContent.Append(currentNode.ToString());
			// The offset halves at each level. For count 8 at row 8, children go to rows 4 and 12;
			// at the next level count 4 gives rows 2, 6, 10 and 14.
			int rowDelta = count / 2;
			VisualizeNode(info, node.Left, row - rowDelta, col - 1, count / 2, false, sbGgidContent, depth + 1, area, useAllAreasContiniousOrder, showPairsOrder);
			VisualizeNode(info, node.Right, row + rowDelta, col - 1, count / 2, true, sbGgidContent, depth + 1, area, useAllAreasContiniousOrder, showPairsOrder);
			// Connectors are added only toward children that exist, and in the same column as this
			// node.
			if (node.Left != null)
			{
				AddLeftConnectorLine(sbGgidContent, row, col, rowDelta);
			}

			if (node.Right != null)
			{
				AddRightConnectorLine(sbGgidContent, row, col, rowDelta);
			}
		}

		/// <summary>
		/// Draws a small 18×18 round badge with the pair order in column col − 1.
		/// </summary>
		private static void AddPairtOrderInfo(StringBuilder sbGgidContent, TournamentPair node, int row, int col)
		{
			sbGgidContent.Append(
					$"<Border Grid.Column=\"{col - 1}\" Grid.Row=\"{row}\" BorderBrush=\"Gray\" BorderThickness=\"1\" Margin=\"2\" Padding=\"2\" CornerRadius=\"15\" Height=\"18\" Width=\"18\">" +
					$"<TextBlock FontSize=\"9\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\">{node.Order}</TextBlock>" +
					"</Border>");
		}
		/// <summary>
		/// Spans from row − rowDelta for rowDelta rows, at least 1. From row 8 with delta 4 it
		/// covers rows 4–7. Its right and top edges link the upper child to this node.
		/// </summary>
		private static void AddLeftConnectorLine(StringBuilder sbGgidContent, int row, int col, int rowDelta)
		{
			sbGgidContent.Append($"<Border Grid.Column=\"{col}\" Grid.RowSpan=\"{(rowDelta - 1 <= 0 ? 1 : rowDelta)}\" Grid.Row=\"{row - rowDelta}\" BorderBrush=\"LightGray\" BorderThickness=\"0,1,1,0\" Margin=\"-10, 20, 70, -3\" Width=\"30\"  HorizontalAlignment=\"Center\" ></Border>");
		}

		/// <summary>
		/// Starts one row below this node and spans rowDelta rows, at least 1. From row 8 with
		/// delta 4 it covers rows 9–12, with right and bottom edges toward the lower child.
		/// </summary>
		private static void AddRightConnectorLine(StringBuilder sbGgidContent, int row, int col, int rowDelta)
		{
			sbGgidContent.Append($"<Border Grid.Column=\"{col}\" Grid.RowSpan=\"{(rowDelta - 1 <= 0 ? 1 : rowDelta)}\" Grid.Row=\"{row + 1}\" BorderBrush=\"LightGray\" BorderThickness=\"0,0,1,1\" Margin=\"-10, -3, 70, 20\" Width=\"30\" HorizontalAlignment=\"Center\" ></Border>");
		}

		/// <summary>
		/// p &amp; (p − 1) is zero only for powers of two (and for 0). The result is log2(p) + 1
		/// columns, one per round plus one: 16 gives 5.
		/// </summary>
		private static int CalculateColumns(int participants)
		{
			if (!((participants & (participants - 1)) == 0))
			{
				throw new ArgumentException("Количество участников должно быть степенью двойки (2, 4, 8, 16...)");
			}

			return (int)(Math.Log(participants, 2) + 1);
		}

		/// <summary>
		/// One row per sportsman with a spacer row between each pair of neighbours: 8 gives 15.
		/// </summary>
		private static int CalculateRows(int participants)
		{
			return (2 * participants) - 1;
		}

		/// <summary>
		/// SecurityElement.Escape turns &lt;, &gt;, ", ' and &amp; into entities, so names cannot
		/// break the attribute or element they are inserted into. Null passes through as null.
		/// </summary>
		private static string EscapeMarkup(string text)
		{
			return text == null ? null : SecurityElement.Escape(text);
		}


		#region X A M L   Елементы для генерации бракетов

		/// <summary>
		/// Template with a 16-wide sortition cell, then name over team in two 136-wide lines.
		/// ##SORTITIONNUMBER##, ##FIO## and ##Team## are filled by GetFullPersonInfo.
		/// </summary>
		private static string _fullSportsmanInfo = "<StackPanel Orientation=\"Horizontal\"><Border BorderThickness=\"0,0,1,0\" Padding=\"0,0,0,0\" BorderBrush=\"#FF808080\"><TextBlock FontSize=\"12\" Background=\"#00FFFFFF\" Padding=\"1,1,1,1\" Text=\"##SORTITIONNUMBER##\" Width=\"16\" Margin=\"1,1,1,1\" HorizontalAlignment=\"Left\" VerticalAlignment=\"Center\" /></Border><StackPanel Orientation=\"Vertical\"><TextBlock FontSize=\"12\" Background=\"#00FFFFFF\" Padding=\"0,0,0,0\" Text=\"##FIO##\" Width=\"136\" Margin=\"1,0,0,0\" HorizontalAlignment=\"Left\" /><TextBlock FontSize=\"12\" Background=\"#00FFFFFF\" Padding=\"0,0,0,0\" Text=\"##Team##\" Width=\"136\" Margin=\"1,0,0,0\" HorizontalAlignment=\"Left\" /></StackPanel></StackPanel>";
		/// <summary>
		/// Template with a sortition cell and a single name line, no team. Filled by
		/// GetShortPersonInfo.
		/// </summary>
		private static string _shortSportsmanInfo = "<StackPanel Orientation=\"Horizontal\"><Border BorderThickness=\"0,0,1,0\" Padding=\"0,0,0,0\" BorderBrush=\"#FF808080\"><TextBlock FontSize=\"12\" Background=\"#00FFFFFF\" Padding=\"0,0,0,0\" Text=\"##SORTITIONNUMBER##\" Width=\"16\" Margin=\"1,1,1,1\" HorizontalAlignment=\"Left\" VerticalAlignment=\"Center\" /></Border><TextBlock FontSize=\"12\" Background=\"#00FFFFFF\" Padding=\"1,1,1,1\" Text=\"##FIO##\" Width=\"136\" Margin=\"0,0,0,0\" HorizontalAlignment=\"Left\" /></StackPanel>";
		/// <summary>
		/// Template holding only the sortition number in a 25-wide centred block. Filled by
		/// GetSportsmanSortitionInfo.
		/// </summary>
		private static string _sportsmanSortitionInfo = "<TextBlock FontSize=\"12\" Background=\"#00FFFFFF\" Padding=\"1,1,1,1\" Text=\"##SORTITIONNUMBER##\" Width=\"25\" Margin=\"1,1,1,1\" HorizontalAlignment=\"Center\" />";
		/// <summary>
		/// Template with name over team, both centred at 150 wide. GetSportsmanInfo uses it for the
		/// round-robin table headers.
		/// </summary>
		private static string _sportsmanInfo = "<StackPanel Orientation=\"Vertical\"><TextBlock FontSize=\"12\" Background=\"#00FFFFFF\" Padding=\"0,0,0,0\" Text=\"##FIO##\" Width=\"150\" Margin=\"1,0,0,0\" HorizontalAlignment=\"Center\" /><TextBlock FontSize=\"12\" Background=\"#00FFFFFF\" Padding=\"0,0,0,0\" Text=\"##Team##\" Width=\"150\" Margin=\"1,0,0,0\" HorizontalAlignment=\"Center\" /></StackPanel>";

		#endregion
	}
}
