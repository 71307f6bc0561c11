/*
 * Declares the contracts the match logic works through. IGame is what a session and its controller
 * call into for time, GUI, view, board effects and turn results. IGameView plays the effect of an
 * extra being used. IGameSession exposes turn, timer, extra and round state together with the
 * moves that change them. The tutorial interfaces open a tutorial screen, set the action run on
 * closing, and report whether a tutorial may be shown.
 */
using System;
using System.Collections.Generic;

namespace FIR
{
	/// <summary>
	/// What a game session and its controller need from the running game (CGame).
	/// </summary>
	public interface IGame
	{
		float GetTime();
		bool IsDemoMode { get; }
		Analytics Analytics { get; }
		CGui GUI { get; }
		IGameView GameView { get; }
		bool IsTutorialOpen { get; }
		void TurnDone(int _player, int _lastInsert, Extra _extra);
		void SwapCubeMaterial(int _x, int _y, bool _skipAnimation);
		void CubeExplode(int _x, int _y, bool _skipAnimation);
		void SpawnExtra(int _column);
		void UpdateValuesGui();
		bool TriggerRow(int _rowIdx);
	}

	public interface IGameView
	{
		void TriggerExtraUse(ExtraType.Type _type, int _player);
	}

	/// <summary>
	/// One match as the game, its GUI and the network code see it (GameSession).
	/// </summary>
	public interface IGameSession
	{
		GameSession.PlayerControl ControlMode { get; }
		bool IsArcadeMode { get; }
		bool IsAiGame { get; }
		bool IsGameOver { get; }
		bool CanChooseTrigger { get; }
		bool CanChooseCube { get; }
		bool CurrentTurnExtraUsed { get; }
		float CurrentTurnDuration { get; }
		int TimeLeftForTurnInSec { get; }
		uint TurnCount { get; }
		uint InsertCount { get; }
		/// <summary>
		/// RoundConfigs is a struct, so this property hands out a copy, and changing that copy does
		/// not change the session's round state.
		/// </summary>
		RoundConfigs RoundSettings { get; }
		int GetCurrentPlayer();
		int GetWinner();
		float GetPlayerTime(int _idx);
		ExtraType.Type GetCurrentTurnExtra();
		int GetCurrentExtraCount(ExtraType.Type _type);
		/// <summary>
		/// The owner is passed by ref, so an implementation can set the caller's variable as well
		/// as return the list.
		/// </summary>
		List<int> GetCurrentExtras(int _localPlayer, ref int _currentExtrasOwner);
		void GetCurrentGuiContent(List<GameSession.PlayerSessionState> _state);
		List<PlayerCombo> GetPlayerComboChanges(int _player);
		int InsertInRow(int _rowIdx);
		void NextTurn(float _time);
		void TurnNoop();
		bool TriggerExtra(int _index);
		void ApplyExtra(int _x, int _y, float _time, bool _skipAnimation);
		void CollectedExtra(int _extra);
		void SetLastTurnEndTime(DateTime _time);
	}

	public interface ITutorialScreen
	{
		void Open(int _texId, string _title, string _text, float _delay);
		bool IsOpen();
		void SetCloseAction(Action _action);
	}

	public interface ITutorialAllowed
	{
		bool IsTutorialAllowed { get; }
	}
}
