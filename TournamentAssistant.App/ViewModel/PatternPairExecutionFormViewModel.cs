/*
 * Drives the form where the result of one pattern pair is entered, changed or reverted, and writes
 * that result back into the category's bracket trees. Assigning Pair loads both corners from the
 * category's sportsman list and restores any stored winner, reason and appeal flag. It also
 * remembers the stored winner, so a later save can tell a first result, a changed winner and an
 * unchanged resave apart. Category and TerminationReasons must be assigned before Pair, because
 * the Pair setter reads them. Save and revert both mutate counters, places and tree nodes in a
 * fixed order on a BackgroundWorker, then persist the whole category through TournamentService.
 * The completion handler closes the form on a true result and shows an error message otherwise.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;
using System.ComponentModel;
using TournamentAssistant.Core.Enums;

namespace TournamentAssistant.App.ViewModel
{
	public class PatternPairExecutionFormViewModel: ViewModelBase
	{	
		private Tournament _tournament;
		
		private int _tabIndex;
		private bool _showErrorMessage;
		private bool _loading;
		private string _errorMessage;
		private PatternCategory _category;
		private ObservableCollection<TerminationReason> _terminationReasons;
		private TerminationReason _selectedReason;
		private bool _isAppealed;
		private bool _isLeftWon;
		private bool _isRightWon;
		private bool _useFightResults;
		private CornerInfo _leftFighter;
		private CornerInfo _rightFighter;
		private List<ShortSportsmanInfo> _sportsmen = new  List<ShortSportsmanInfo>();
		/// <summary>
		/// Winner picked in the form. CanExecute requires it to be non-empty, but the save itself
		/// reads the winner from the corners' IsWinner flags.
		/// </summary>
		private Guid _winnerId = Guid.Empty;
		private BracketsInfo info;
		/// <summary>
		/// Winner id that was stored in the pair's result when Pair was last assigned. Both
		/// SetWinsAndFights and ProceedRoundRobin compare the new winner against it, so saving the
		/// same winner again adds no second win or fight.
		/// </summary>
		private Guid _initialPersonId;
		private TournamentPair _pair;
		private bool _yearBasedAge;
		private int _tournamentYear;
		private string _leftColor;
		private string _rightColor;
		private BracketGenerationType _bracketGenerationType;
		
		public Tournament Tournament {
			get { return _tournament; }
			set {
				_tournament = value; 
				RaisePropertyChanged(() => Tournament);
			}
		}
		
		public int TabIndex {
			get { return _tabIndex; }
			set { 
				_tabIndex = value; 
				RaisePropertyChanged(() => TabIndex);
			}
		}
		
		public bool ShowErrorMessage {
			get { return _showErrorMessage; }
			set {  
				_showErrorMessage = value; 
				RaisePropertyChanged(() => ShowErrorMessage);
			}
		}
		
		public bool Loading {
			get { return _loading; }
			set { 
				_loading = value; 
				RaisePropertyChanged(() => Loading);
			}
		}
		public string ErrorMessage {
			get { return _errorMessage; }
			set {  
				_errorMessage = value; 
				RaisePropertyChanged(() => ErrorMessage);
			}
		}
		public PatternCategory Category {
			get { return _category; }
			set {
				_category = value;
				RaisePropertyChanged(() => Category);
			}
		}
		
		public ObservableCollection<TerminationReason> TerminationReasons {
			get { return _terminationReasons; }
			set
			{
				_terminationReasons = value;
				RaisePropertyChanged(() => TerminationReasons);
				// Replacing the list also resets the selection to its first entry, or to null for
				// an empty or null list. A reason restored by the Pair setter is therefore lost if
				// TerminationReasons is assigned after Pair.
				SelectedReason = TerminationReasons?.FirstOrDefault();
			}
		}
		
		public TerminationReason SelectedReason {
			get { return _selectedReason; }
			set
			{
				_selectedReason = value;
				RaisePropertyChanged(() => SelectedReason);				
			}
		}
		
		public bool IsAppealed {
			get { return _isAppealed; }
			set {
				_isAppealed = value;
				RaisePropertyChanged(() => IsAppealed);
			}
		}
		
		public bool IsLeftWon {
			get { return _isLeftWon; }
			set {
				_isLeftWon = value;
				RaisePropertyChanged(() => IsLeftWon);
			}
		}
		
		public bool IsRightWon {
			get { return _isRightWon; }
			set {
				_isRightWon = value;
				RaisePropertyChanged(() => IsRightWon);			
			}
		}
		
		public bool UseFightResults {
			get { return _useFightResults; }
			set
			{
				_useFightResults = value;
				RaisePropertyChanged(() => UseFightResults);
			}
		}
		
		public CornerInfo LeftFighter {
			get { return _leftFighter; }
			set
			{
				_leftFighter = value;
				RaisePropertyChanged(() => LeftFighter);
			}
		}
		
		public CornerInfo RightFighter {
			get { return _rightFighter; }
			set
			{
				_rightFighter = value;
				RaisePropertyChanged(() => RightFighter);
			}
		}
		
		public Guid WinnerId {
			get { return _winnerId; }
			set {
				_winnerId = value;
				RaisePropertyChanged(() => WinnerId);
			}
		}
		
		public BracketsInfo Info {
			get { return info; }
			set
			{
				info = value;
				RaisePropertyChanged(() => Info);
			}
		}
		
		
		public TournamentPair Pair {
			get { return _pair; }
			set
			{
				_pair = value;
				
				// The setter dereferences _pair.Left and _pair.Right here and below, so a pair
				// assigned to it must have both children.
				SetSporsmen();
											
				// Cleared first so that a pair without a completed result keeps CanExecute false
				// until a corner is picked through one of the winner commands.
				WinnerId = Guid.Empty;
				
				RaisePropertyChanged(() => Pair);
				
				
				// Corners are rebuilt from the category's sportsman list. A person not found there
				// yields an empty CornerInfo, which is why Category has to be set before Pair.
				LeftFighter = GetPersonInfo(_pair.Left);
				RightFighter = GetPersonInfo(_pair.Right);
				
				LeftFighter.IsWinner = false;
				RightFighter.IsWinner = false;

				// Snapshot of the stored winner, taken before any edit. The IsWinner flags of the
				// two corners are made to mirror it, and save reads those flags.
				_initialPersonId = _pair.PairExecutionResult.WinnerId;
				if (LeftFighter.Id == _pair.PairExecutionResult.WinnerId)
				{
					LeftFighter.IsWinner = true;
				}
				if (RightFighter.Id == _pair.PairExecutionResult.WinnerId)
				{
					RightFighter.IsWinner = true;
				}
				
				// Only a completed result restores WinnerId and the reason. The reason is matched
				// by name, and a name that matches no entry falls back to the reason with the
				// lowest Order.
				if ( _pair.PairExecutionResult.IsCompleted )
				{
					WinnerId = _pair.PairExecutionResult.WinnerId;
					if (  TerminationReasons != null ){
						SelectedReason = TerminationReasons.FirstOrDefault( r => r.Name == _pair.PairExecutionResult.Reason);
						if ( SelectedReason == null)
						{
							SelectedReason = TerminationReasons.OrderBy( r => r.Order).First();	
						}
						
					}
					IsAppealed = _pair.PairExecutionResult.IsAppealed;
				}
				
				IsAppealed = Pair.PairExecutionResult.IsAppealed;
			}
		}
		
		void SetSporsmen()
		{
			_sportsmen.Clear();
			
			_sportsmen.Add( Category?.BracketsInfo?.SportsmenInfo?.FirstOrDefault( s => s.Id == _pair.Left.PersonId));
			_sportsmen.Add( Category?.BracketsInfo?.SportsmenInfo?.FirstOrDefault( s => s.Id == _pair.Right.PersonId));
		}
		
		public bool YearBasedAge {
			get { return _yearBasedAge; }
			set {
				_yearBasedAge = value;
				RaisePropertyChanged(() => YearBasedAge);
			}
		}
		
		public int TournamentYear {
			get { return _tournamentYear; }
			set {
				_tournamentYear = value;
				RaisePropertyChanged(() => TournamentYear);
			}
		}
		
		public string LeftColor {
			get { return _leftColor; }
			set {
				_leftColor = value;
				RaisePropertyChanged(() => LeftColor);
			}
		}
		
		public string RightColor {
			get { return _rightColor; }
			set
			{
				_rightColor = value;
				RaisePropertyChanged(() => RightColor);
			}
		}
		
		public BracketGenerationType BracketGenerationType {
			get { return _bracketGenerationType; }
			set
			{
				_bracketGenerationType = value;
				RaisePropertyChanged(() => BracketGenerationType);
			}
		}
		
		public bool SaveButtonVisible {
			// True for the root pair, or while the pair above has no recorded winner. A result can
			// no longer be edited once the next pair up has been decided.
			get { return Pair != null && ( Pair.Parent==null || Pair.Parent.PersonId == Guid.Empty); }
		}
		
		public bool RevertButtonVisible {
			get { return CanRevert();}
		}
		
		public RelayCommand SaveCommand { get; private set; }
		public RelayCommand SetLeftWinnerCommand { get; private set; }
		public RelayCommand SetRightWinnerCommand { get; private set; }
		public RelayCommand RevertCommand { get; private set; }
		
		public PatternPairExecutionFormViewModel()
		{
			ShowErrorMessage = false;
			Loading = false;
			// Every command is always enabled. Save checks CanExecute itself and reports a message
			// instead of disabling the button.
			SaveCommand = new RelayCommand(SaveCommandExecute, () => true);
			SetLeftWinnerCommand = new RelayCommand(SetLeftWinnerCommandExecute, () => true);
			SetRightWinnerCommand = new RelayCommand(SetRightWinnerCommandExecute, () => true);
			RevertCommand = new RelayCommand(RevertCommandExecute, () => true);
		}				
		
		
		bool CanExecute()
		{
			// A save needs both a chosen winner and a selected termination reason.
			return WinnerId != Guid.Empty && SelectedReason != null;
		}
		
		
		bool CanRevert()
		{
			// Revert needs a pair with two children, a recorded winner and an undecided parent, so
			// undoing it never leaves a later result that was built on this one.
			var canRevert = Pair != null && Pair.Left != null && Pair.Right != null 
				&& Pair.PersonId != Guid.Empty 
				&& ( Pair.Parent== null ||  Pair.Parent.PersonId == Guid.Empty) ;

			if (TabIndex == 0 )
			{
				// чтобы не допустить ошибок когда один самбист уже поднялся в следующий раунд (в где финалисты дерутся за первое и второе места)
				var canRevertInMain = true;
				if (Category != null && Category.BracketsInfo?.ExtraRounds != null && Category.BracketsInfo.ExtraRounds.Count > 0)
				{
					// The loser is taken from the stored result: the right child when the left one
					// won, otherwise the left child.
					var looserTp = Pair.PairExecutionResult.WinnerId == Pair.Left.PersonId ? Pair.Right : Pair.Left;
					foreach (var extraRound in Category.BracketsInfo.ExtraRounds)
					{
						if (extraRound.Brackets != null)
						{
							TournamentPair pairInExtraRound = null;
							// pairInExtraRound is reset for every extra round and filled by ref.
							// Revert is blocked if the loser's node there has a decided parent, or
							// if the node itself heads a pair with two children. Any single round
							// that blocks keeps canRevertInMain false.
							BracketsHelper.FindNodeById(extraRound.Brackets, looserTp.PersonId, ref pairInExtraRound);
							if (pairInExtraRound != null)
							{
								if (pairInExtraRound.Parent != null && pairInExtraRound.Parent.PersonId != Guid.Empty)
								{
									canRevertInMain = false;
								}
								else if (pairInExtraRound.Left != null && pairInExtraRound.Right != null)
								{
									canRevertInMain = false;
								}
							}
						}
					}
				}
				// Combined with &= so the tab check can only narrow the base conditions, never
				// widen them.
				canRevert &= canRevertInMain;
			}
			
			// Checked last, so for round-robin categories it overrides every earlier outcome.
			if (Category != null && Category.BracketsInfo.ExecutionSchema == ExecutionSchema.RoundRobin )
				// нельзя отменить круговую систему
				canRevert = false;
			
			
			return canRevert;
		}
		
		void SaveCommandExecute()
		{
			// On this path the form stays open with an error message and nothing is written.
			if (!CanExecute())
			{
				ShowErrorMessage = true;
				ErrorMessage = "Не выбран победитель";
			}
			else
			{
				ShowErrorMessage = false;
				ErrorMessage = string.Empty;
				// Loading stays true until the completion handler runs, which clears it on both
				// success and failure.
				Loading = true;
				
				var worker = new BackgroundWorker();
				// DoWork runs off the UI thread and edits Category, Pair and the corner objects in
				// place. Any exception is stored as the result rather than rethrown.
				worker.DoWork += (o, ea) =>
				{																					
					try
					{
						var nodeDepth = BracketsHelper.GetNodeDepth(Pair);
						// The winner comes from the corners' IsWinner flags, which are set by the
						// winner commands or by the Pair setter, not from WinnerId.
						var winnerId = LeftFighter.IsWinner ? LeftFighter.Id : RightFighter.Id;
						// True only when an earlier winner exists and differs from the new one:
						// stored A with new B gives true, stored Guid.Empty gives false. It must
						// be computed here, before MoveWinnerAndLosserInBrackets overwrites the
						// stored winner.
						var winnerIsChanged = Pair.PairExecutionResult.WinnerId != Guid.Empty  &&  Pair.PairExecutionResult.WinnerId != winnerId;
												
						// If winnerId matches neither child, the left child is taken as the loser.
						var looserTp = winnerId == Pair.Left.PersonId ? Pair.Right : Pair.Left;
						var winner = Category.BracketsInfo.SportsmenInfo.FirstOrDefault( s => s.Id == winnerId);
						var loser = Category.BracketsInfo.SportsmenInfo.FirstOrDefault( s => s.Id == looserTp.PersonId);
						
						// выставим очки
						Pair.Left.Score = LeftFighter.Score;
						Pair.Right.Score = RightFighter.Score;
						
						// выставим победы и бои
						SetWinsAndFights(winnerIsChanged, winner, loser, Pair.Place, looserTp.Place, _initialPersonId);
                        
						// Only pairs at depth 1, one level below the root, of a single-elimination
						// tree with one third-place match feed that match. Their loser is seated
						// there as part of the save.
						if (nodeDepth == 1 && Category.BracketsInfo.ExecutionSchema == ExecutionSchema.SingleEliminationOneThirdPlace)
						{
							PopulateThirdPlace(winnerId, winnerIsChanged, looserTp, nodeDepth);
						}						
																
						// СДВИГ ПАРЫ
						MoveWinnerAndLosserInBrackets(winnerId, loser);
																		
						// распределяем круговую систему дополнительного этапа
						ProceedRoundRobin(winnerId, winnerIsChanged, looserTp, _initialPersonId);
						
						// сохраним категорию в форме
				        ea.Result = TournamentService.SaveTournamentPatternCategory(Category, true);
						
					}
					catch(Exception ex)
					{
						ea.Result = ex;
					}
				};
				
				worker.RunWorkerCompleted += (o, ea) =>
				{
					// ea.Result holds either the service result or a caught exception; only a
					// true result closes the form, anything else reaches the error branch.
					if (ea.Result is bool && (bool)ea.Result)
					{
						// Only the first open PatternExecutionForm is closed. Setting its
						// DialogResult to true hands a success result back to the ShowDialog call
						// that opened it.
						foreach (var win in Application.Current.Windows)
						{
							if (win is PatternExecutionForm)
							{
								(win as PatternExecutionForm).DialogResult = true;
								(win as PatternExecutionForm).Close();
								break;
							}
						}
					} 
					else
					{
						// The form stays open with the message so the user can try again.
						ErrorMessage = "Что-то пошло не так! Информация не сохранена!";
						ShowErrorMessage = true;
					}
					
					Loading = false;
					worker.Dispose();
				};
				
				worker.RunWorkerAsync();
			}
		}
		
		/// <summary>
		/// Undoes the stored result on a worker thread. It pulls the loser back out of the
		/// third-place match when needed and reverses the counters added by the first save. It then
		/// clears the pair's result and scores, restores both sportsmen's places to their own
		/// nodes, and saves the category.
		/// </summary>
		void RevertCommandExecute()
		{
			ShowErrorMessage = false;
			ErrorMessage = string.Empty;
			Loading = true;
			
			var worker = new BackgroundWorker();
			worker.DoWork += (o, ea) =>
			{																					
				try
				{
					var nodeDepth = BracketsHelper.GetNodeDepth(Pair);
					// As in save, the winner is read from the corners, which the Pair setter set
					// from the stored result.
					var winnerId = LeftFighter.IsWinner ? LeftFighter.Id : RightFighter.Id;
					var winnerIsChanged = Pair.PairExecutionResult.WinnerId != Guid.Empty  &&  Pair.PairExecutionResult.WinnerId != winnerId;
					
					
					var looserTp = winnerId == Pair.Left.PersonId ? Pair.Right : Pair.Left;
					var winner = Category.BracketsInfo.SportsmenInfo.FirstOrDefault( s => s.Id == winnerId);
					var loser = Category.BracketsInfo.SportsmenInfo.FirstOrDefault( s => s.Id == looserTp.PersonId);
					
					// Mirrors PopulateThirdPlace: on the first tab, a depth-1 loser seated in the
					// third-place match is replaced by an empty node with Place 4.
					if (TabIndex == 0 && nodeDepth == 1 && Category.BracketsInfo.ExecutionSchema == ExecutionSchema.SingleEliminationOneThirdPlace)
					{
						var extraRound = Category.BracketsInfo.ExtraRounds[0];
						if (extraRound.Brackets.Left.PersonId == loser.Id)
						{
							extraRound.Brackets.Left = new TournamentPair{
								PersonId = Guid.Empty,
								Parent = extraRound.Brackets,
								Place = 4
							};
							
						}
						if (extraRound.Brackets.Right.PersonId == loser.Id)
						{
							extraRound.Brackets.Right = new TournamentPair{
								PersonId = Guid.Empty,
								Parent = extraRound.Brackets,
								Place = 4
							};
						}
						
						// The loser's place goes back to the Place of whichever child node of this
						// pair he occupies.
						loser.PlaceInPatternCategory =  Pair.Left.PersonId == loser.Id ? Pair.Left.Place : Pair.Right.Place;
					}
						
					// удаляем результат бoя
					winner.PatternWins--;
					// These decrements reverse the first-save increments of SetWinsAndFights. For
					// example, after A beat B, A had 1 win and 1 fight and B had 1 fight; revert
					// returns both to 0.
					winner.PatternFights--;
					loser.PatternFights--;
					// Clearing PersonId takes the winner back out of this node, and the new
					// PairExecutionResult drops the stored winner, reason and flags.
					Pair.PersonId = Guid.Empty;
					Pair.Left.Score = string.Empty;
					Pair.Right.Score = string.Empty;
					Pair.PairExecutionResult = new PairExecutionResult();					
					// The winner's place goes back to that of his own child node, undoing the
					// Pair.Place assigned by the save.
					winner.PlaceInPatternCategory = Pair.Left.PersonId == winner.Id ? Pair.Left.Place : Pair.Right.Place;
					
						
					// сохраним категорию в форме
			        ea.Result = TournamentService.SaveTournamentPatternCategory(Category, true);
					
				}
				catch(Exception ex)
				{
					ea.Result = ex;
				}
			};
			
			worker.RunWorkerCompleted += (o, ea) =>
			{
				if (ea.Result is bool && (bool)ea.Result)
				{
					foreach (var win in Application.Current.Windows)
					{
						if (win is PatternExecutionForm)
						{
							(win as PatternExecutionForm).DialogResult = true;
							(win as PatternExecutionForm).Close();
							break;
						}
					}
				} 
				else
				{
					ErrorMessage = "Что-то пошло не так! Информация не сохранена!";
					ShowErrorMessage = true;
				}
				
				Loading = false;
				worker.Dispose();
			};
			
			worker.RunWorkerAsync();
		}       		
		
		void PopulateConsolidatedBracketsFromSemiFinalists(int nodeDepth)
		{
			if (TabIndex == 0 && nodeDepth == 1 && Category.BracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromSemiFinalists)
			{
				/*
				 * из 2-х групп построить два дерева в ExtraRounds[0] и [1] где берем 4 самбиста с места и распределяем их по соц
				 * (спорт квалива разряд)
				 */
				var maxOrder = GetPreviousMaxOrderForPair(Category.BracketsInfo.Main) + 1;
				var initialMaxOrder = maxOrder;
								
				if (Pair.Parent?.Left?.PersonId != Guid.Empty && Pair.Parent?.Right?.PersonId != Guid.Empty)
				{
					var lTp = Pair.Parent.Left;
					var rTp = Pair.Parent.Right;
					
					if ( Category.BracketsInfo.ExtraRounds.Count < 1)
					{
						// added extra round
						Category.BracketsInfo.ExtraRounds.Add(
							new ExtraRound{
								Brackets = null,
								Description = "Утешение от финалистов (A)",
								OrderBeforeFinal = true,
								HeaderText = "ОПРЕДЕЛЕНИЕ 3-ГО МЕСТА В ГРУППЕ (A)"
							}
						);
					}
					// build extra left brackets
					Category.BracketsInfo.ExtraRounds[0].Brackets  = GetBracketsForSemiFinalist( lTp, GetLooserId(rTp) );
					BracketsHelper.SetConsolidatedDepthAndPlace(Category.BracketsInfo.ExtraRounds[0].Brackets, depth: 0, nodeName: "EXT0");
					
					if( (Category.BracketsInfo.ExtraRounds[0].Brackets.Left != null || Category.BracketsInfo.ExtraRounds[0].Brackets.Right != null) )
					{
						BracketsHelper.SetNodesOrder( Category.BracketsInfo.ExtraRounds[0].Brackets, maxOrder );
						maxOrder = Category.BracketsInfo.ExtraRounds[0].Brackets.Order + 1;
					}
					
					if ( Category.BracketsInfo.ExtraRounds.Count < 2)
					{
						// added extra round
						Category.BracketsInfo.ExtraRounds.Add(
							new ExtraRound{
								Brackets = null,
								Description = "Утешение от финалистов (B)",
								OrderBeforeFinal = true,
								HeaderText = "ОПРЕДЕЛЕНИЕ 3-ГО МЕСТА В ГРУППЕ (B)"
							}
						);
						
					}
					// build extra right brackets
					Category.BracketsInfo.ExtraRounds[1].Brackets = GetBracketsForSemiFinalist( rTp, GetLooserId(lTp) );
					BracketsHelper.SetConsolidatedDepthAndPlace(Category.BracketsInfo.ExtraRounds[1].Brackets, depth: 0, nodeName: "EXT0");
					
					//order
					if( (Category.BracketsInfo.ExtraRounds[1].Brackets.Left == null && Category.BracketsInfo.ExtraRounds[1].Brackets.Right == null) )
					{
						maxOrder = Category.BracketsInfo.ExtraRounds[0].Brackets.Order; // добавление нулевого дерева
					}
					else
					{
						BracketsHelper.SetNodesOrder( Category.BracketsInfo.ExtraRounds[1].Brackets, maxOrder );
						maxOrder =  Category.BracketsInfo.ExtraRounds[1].Brackets.Order;
					}
					
					if(initialMaxOrder >= maxOrder)
					{
						maxOrder = initialMaxOrder; // без доп деревьев
					}else{
						maxOrder = maxOrder + 1;
					}
					Category.BracketsInfo.Main.Order = maxOrder;
				}
			}
		}
		void PopulateConsolidatedBracketsFromFinalists(int nodeDepth)
		{
			if (TabIndex == 0 && nodeDepth == 1 && Category.BracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromFinalists)
			{				
				var maxOrder = GetPreviousMaxOrderForPair(Category.BracketsInfo.Main) + 1;
				var initialMaxOrder = maxOrder;
				if (Pair.Parent?.Left?.PersonId != Guid.Empty && Pair.Parent?.Right?.PersonId != Guid.Empty)
				{
					var lTp = Pair.Parent.Left;
					var rTp = Pair.Parent.Right;

					// build extra left brackets
					var lIds= new Stack<Guid>();
					CollectConsolidatedLosersIds(lIds, Pair.Parent?.Left, lTp.PersonId);


					TournamentPair extraLeftTp = BracketsHelper.BuildConsolidationBrackets(lIds.ToArray(), ExecutionSchema.СonsolationFromFinalists, false);
					extraLeftTp.Place = 3;
					
					if (Category.BracketsInfo.ExtraRounds.Count < 1)
					{
						// added extra round
						Category.BracketsInfo.ExtraRounds.Add(
							new ExtraRound{
								Brackets = null,
								Description = "Утешение от финалистов (A)",
								OrderBeforeFinal = true,
								HeaderText = "ОПРЕДЕЛЕНИЕ 3-ГО МЕСТА В ГРУППЕ (A)"
							}
						);
					}
					// build extra left brackets
					Category.BracketsInfo.ExtraRounds[0].Brackets = extraLeftTp;
					
					//order
					if( (Category.BracketsInfo.ExtraRounds[0].Brackets.Left != null || Category.BracketsInfo.ExtraRounds[0].Brackets.Right != null) )
					{					
						BracketsHelper.SetNodesOrder( Category.BracketsInfo.ExtraRounds[0].Brackets, maxOrder );
						maxOrder = Category.BracketsInfo.ExtraRounds[0].Brackets.Order + 1;
					}
					
					if ( Category.BracketsInfo.ExtraRounds.Count < 2)
					{
						// added extra round
						Category.BracketsInfo.ExtraRounds.Add(
							new ExtraRound{
								Brackets = null,
								Description = "Утешение от финалистов (B)",
								OrderBeforeFinal = true,
								HeaderText = "ОПРЕДЕЛЕНИЕ 3-ГО МЕСТА В ГРУППЕ (B)"
							}
						);
					}
					// build extra right brackets
					var rIds = new Stack<Guid>();
					CollectConsolidatedLosersIds(rIds, Pair.Parent?.Right, rTp.PersonId);
					
					TournamentPair extraRightTp = BracketsHelper.BuildConsolidationBrackets(rIds.ToArray(), ExecutionSchema.СonsolationFromFinalists, false);
					extraRightTp.Place = 3;
					
					Category.BracketsInfo.ExtraRounds[1].Brackets = extraRightTp;
					
					
					//order
					if( (Category.BracketsInfo.ExtraRounds[1].Brackets.Left == null && Category.BracketsInfo.ExtraRounds[1].Brackets.Right == null) )
					{
						maxOrder = Category.BracketsInfo.ExtraRounds[0].Brackets.Order; // добавление нулевого дерева
					}
					else
					{
						BracketsHelper.SetNodesOrder( Category.BracketsInfo.ExtraRounds[1].Brackets, maxOrder );
						maxOrder = Category.BracketsInfo.ExtraRounds[1].Brackets.Order;
					}
					
					if(initialMaxOrder >= maxOrder)
					{
						maxOrder = initialMaxOrder; // без доп деревьев
					}else{
						maxOrder = maxOrder + 1;
					}
					Category.BracketsInfo.Main.Order = maxOrder;
				}
			}
		}        
		
		TournamentPair GetBracketsForSemiFinalist(TournamentPair finalist, Guid loozerId)
		{
			// get ids order
			var leftIds = new Queue<Guid>();
			CollectLosersIds(leftIds, finalist.Left, finalist.PersonId);

			var rightIds = new Queue<Guid>();
			// Both sides follow the finalist, so only those he beat are collected.
			CollectLosersIds(rightIds, finalist.Right, finalist.PersonId);

			var ids = leftIds.ToArray().Concat(rightIds.ToArray()).ToArray();
			
			// build standard seed tournament brackets with specific order
			TournamentPair newBrackets = BracketsHelper.BuildStandardSeedingBrackets(finalist.CategoryId, ids, ExecutionSchema.СonsolationFromSemiFinalists, false, null);
			newBrackets.Place = 4;
			
			// create new TournamentPair
			var loozerTp = new TournamentPair
			{
				PersonId = loozerId,
				Left = null,
				Right = null,
				Place = 4
			};
			
			var finalTp = new TournamentPair
			{
				PersonId = Guid.Empty,
				Left = newBrackets,
				Right = loozerTp,
				Place = 3
			};
			
			loozerTp.Parent = finalTp;
			newBrackets.Parent = finalTp;
			
			return finalTp;
		}
		
		Guid GetLooserId(TournamentPair pair)
		{
			if ( pair.Left?.PersonId == pair.PersonId)
			{
				if (pair.Right != null)
					return pair.Right.PersonId;
				else
					return Guid.Empty;
			}
			if ( pair.Right?.PersonId == pair.PersonId)
			{
				if (pair.Left != null)
					return pair.Left.PersonId;
				else 
					return Guid.Empty;
			}
			return Guid.Empty;
		}
		
		int GetPreviousMaxOrderForPair(TournamentPair pair)
		{
			int order = int.MinValue;
			if (pair.Left != null && pair.Left.Order >= order)
			{
				order = pair.Left.Order;
			}
			if ( pair.Right != null && pair.Right.Order >= order)
			{
				order = pair.Right.Order;
			}
			return order;
		}
		
		void CollectLosersIds(Queue<Guid> ids, TournamentPair pair, Guid winnerId)
		{
			if (pair == null) return;
			
			// check right
			if (pair.Right != null &&  pair.Right.PersonId == winnerId)
			{
				if (pair.Left != null && pair.Left.PersonId != Guid.Empty)
					ids.Enqueue(pair.Left.PersonId);
				
				CollectLosersIds(ids, pair.Right, winnerId); 
			}
			// check left
			if (pair.Left != null &&  pair.Left.PersonId == winnerId)
			{
				if (pair.Right != null && pair.Right.PersonId != Guid.Empty)
					ids.Enqueue(pair.Right.PersonId);
				
				CollectLosersIds(ids, pair.Left, winnerId); 
			}
		}
		
		void CollectConsolidatedLosersIds(Stack<Guid> ids, TournamentPair pair, Guid winnerId)
		{
			if (pair == null) return;
			
			// check right
			if ( pair.Right != null &&  pair.Right.PersonId == winnerId)
			{
				if (pair.Left != null && pair.Left.PersonId != Guid.Empty)
					ids.Push(pair.Left.PersonId);
				
				CollectConsolidatedLosersIds(ids, pair.Right, winnerId); 
			}
			// check left
			if ( pair.Left != null &&  pair.Left.PersonId == winnerId)
			{
				if (pair.Right != null && pair.Right.PersonId != Guid.Empty)
					ids.Push(pair.Right.PersonId);
				
				CollectConsolidatedLosersIds(ids, pair.Left, winnerId); 
			}
		}
		
		/// <summary>
		/// Keeps the round-robin table in step with the bracket result, then derives every
		/// attendee's place from the win counts.
		/// </summary>
		void ProceedRoundRobin(Guid winnerId, bool winnerIsChanged, TournamentPair looserTp, Guid initialPersonId)
		{
			if (Category.BracketsInfo.ExecutionSchema == ExecutionSchema.RoundRobin)
			{
				var winnerAttendie = Category.BracketsInfo.RoundRobin.Attendies.FirstOrDefault( a => a.TournamentPersonId == winnerId);
				var looserAttendie = Category.BracketsInfo.RoundRobin.Attendies.FirstOrDefault( a => a.TournamentPersonId == looserTp.PersonId);
				
				if (winnerAttendie != null)
				{
					// No increment when the stored winner is saved again, so saving the same
					// result twice counts one win.
					if (initialPersonId != winnerId)
						winnerAttendie.Wins++;
				}
				
				// если победитель изменен
				if (winnerIsChanged && looserAttendie != null)
				{
					// A changed winner means the loser was the previous winner, so the win counted
					// for him is taken back.
					looserAttendie.Wins--;
				}
				
				// определеяем места в круговой системе
				var maxWins = Category.BracketsInfo.RoundRobin.Attendies.Max( s => s.Wins);
				var place = 1;
				for (int i = maxWins; i >= 0; i--)
				{
					var attendies = Category.BracketsInfo.RoundRobin.Attendies.Where(s => s.Wins == i).ToArray();
					if (attendies.Any())
					{
						foreach(var attendie in attendies)
						{
							attendie.Place = place;
						}
						place++;
					}
				}
				
				// распределяем спортсменов по результату круговой системы
				foreach (var attendie in Category.BracketsInfo.RoundRobin.Attendies) {
					// PatternWins is overwritten with the table's count, which replaces what
					// SetWinsAndFights set earlier for round-robin categories.
					var sportsman = Category.BracketsInfo.SportsmenInfo.FirstOrDefault( s => s.Id == attendie.TournamentPersonId);
					sportsman.PlaceInPatternCategory = attendie.Place;
					sportsman.PatternWins = attendie.Wins;
				}
				
			}						
		}        
		
		void PopulateThirdPlace(Guid winnerId, bool winnerIsChanged, TournamentPair looserTp, int nodeDepth)
		{
			// Acts only when the category has exactly one extra round, whose root pair is the
			// third-place match. Both of that root's children must exist.
			if (Category.BracketsInfo.ExtraRounds != null && Category.BracketsInfo.ExtraRounds.Count == 1)
			{

				var extraRound = Category.BracketsInfo.ExtraRounds[0];
				// Example: A beat B and B was seated; when B is now saved as the winner, the slot
				// holding B is rebuilt for A, the new loser. Each seat is a fresh Place 4 node, so
				// any score on the old node is dropped.
				if (winnerIsChanged)
				{
					if (extraRound.Brackets.Left.PersonId == winnerId)
					{
						extraRound.Brackets.Left = new TournamentPair{
							PersonId = looserTp.PersonId,
							Parent = extraRound.Brackets,
							Place = 4
						};
						
					}
					if (extraRound.Brackets.Right.PersonId == winnerId)
					{
						extraRound.Brackets.Right = new TournamentPair{
							PersonId = looserTp.PersonId,
							Parent = extraRound.Brackets,
							Place = 4
						};
					}
				}
				else
				{
					// First result: the loser fills the empty left slot, otherwise the right slot,
					// so two semi-final losers occupy both sides in the order their pairs were
					// saved; a loser already seated there (same winner saved again) stays put.
					if (extraRound.Brackets.Left.PersonId == Guid.Empty && extraRound.Brackets.Right.PersonId != looserTp.PersonId)
					{
						extraRound.Brackets.Left = new TournamentPair{
							PersonId = looserTp.PersonId,
							Parent = extraRound.Brackets,
							Place = 4
						};
					}
					else if (extraRound.Brackets.Left.PersonId != looserTp.PersonId && extraRound.Brackets.Right.PersonId != looserTp.PersonId)
					{
						extraRound.Brackets.Right = new TournamentPair{
							PersonId = looserTp.PersonId,
							Parent = extraRound.Brackets,
							Place = 4
						};

					}
				}
			}
		}
		
		/// <summary>
		/// Records the result on the pair node and advances the winner into it by setting its
		/// PersonId. The children are marked CanBeUpdated false.
		/// </summary>
		void MoveWinnerAndLosserInBrackets(Guid winnerId, ShortSportsmanInfo loser)
		{
			Pair.PairExecutionResult.WinnerId = winnerId;
			Pair.PersonId = winnerId;
			Pair.PairExecutionResult.Reason = SelectedReason.Name;
			Pair.PairExecutionResult.ReasonCode = SelectedReason.Code;
			Pair.PairExecutionResult.IsCompleted = true;
			Pair.PairExecutionResult.IsAppealed = IsAppealed;
			Pair.Left.CanBeUpdated = false;
			Pair.Right.CanBeUpdated = false;
			
			// A pair with a LoserNodeName sends its loser to the named node. That node is searched
			// in the main tree first, then in the extra rounds in list order, and the search stops
			// at the first match.
			if (!string.IsNullOrEmpty(Pair.LoserNodeName))
			{
				TournamentPair tp = null;
				BracketsHelper.FindNodeByName(Category.BracketsInfo.Main, Pair.LoserNodeName, ref tp);
				if (tp == null)
				{
					foreach(var extraRound in Category.BracketsInfo.ExtraRounds)
					{
						BracketsHelper.FindNodeByName(extraRound.Brackets, Pair.LoserNodeName, ref tp);
						if (tp != null)
							break;
					}
				}
                
				if (tp != null)
				{
					tp.PersonId = loser.Id;
					// If the pair above that node was already decided, its winner is cleared,
					// because the person seated below has changed and that pair has to be decided
					// again.
					if (tp.Parent != null && tp.Parent.PersonId != Guid.Empty)
					{
						tp.Parent.PersonId = Guid.Empty;
					}
				}
			}
		}
		
		/// <summary>
		/// Three cases. A changed winner (A to B) moves one win from A to B without touching
		/// fights. A first result adds one win to the winner and one fight to both. The same winner
		/// saved again adds nothing. In every case the winner takes this pair node's Place and the
		/// loser keeps the Place of his own node.
		/// </summary>
		static void SetWinsAndFights(bool winnerIsChanged, ShortSportsmanInfo winner, ShortSportsmanInfo loser, int winnerPlace, int loserPlace, Guid initialWinnerId)
		{
			if (winnerIsChanged)
			{
				winner.PatternWins++;
				loser.PatternWins--;
			}
			else
			{
				if (initialWinnerId != winner.Id)
				{
					winner.PatternWins++;
					winner.PatternFights++;
					loser.PatternFights++;
				}
			}
			loser.PlaceInPatternCategory = loserPlace;
			winner.PlaceInPatternCategory = winnerPlace;
		}
		
		void SetLeftWinnerCommandExecute()
		{
			if (LeftFighter != null)
			{
				// Marks the left corner as winner and the right as not; these IsWinner flags are
				// what save and revert read.
				LeftFighter.IsWinner = true;
				RightFighter.IsWinner = false;
				
				WinnerId = LeftFighter.Id;
			}
			
		}
		
		void SetRightWinnerCommandExecute()
		{
			if (RightFighter != null)
			{
				// Same as the left command with the corners swapped.
				RightFighter.IsWinner = true;
				LeftFighter.IsWinner = false;
				
				WinnerId = RightFighter.Id;
			}
			
		}
		
		CornerInfo GetPersonInfo(TournamentPair node)
		{	
			// Id and Score come from the node, and the remaining fields from the matching
			// sportsman in SportsmenInfo.
			var sportsman = Category?.BracketsInfo?.SportsmenInfo?.FirstOrDefault( s => s.Id == node.PersonId);
			
			if (sportsman != null) {
				// Qualification falls back from Rang to SubRang to "-"; for example, an empty Rang
				// with SubRang "X" gives "X".
				return new CornerInfo {
					Id = node.PersonId,
					Name = sportsman.Name,
					Team = sportsman.Team,
					Age = sportsman.Age,
					Weight = sportsman.Weight,							
					Score = node.Score,
					Qualification = !string.IsNullOrEmpty(sportsman.Rang) ? sportsman.Rang : !string.IsNullOrEmpty(sportsman.SubRang) ? sportsman.SubRang : "-"
				};
			}
			
			// A person absent from the list, or a null category chain, gives a default CornerInfo
			// with no name.
			return new CornerInfo();
		}		
	}
}
