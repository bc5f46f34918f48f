/*
 * Plays a fixed script for a bot, keyed on the game round and the inherited phase counter. In
 * rounds 1 and 2 it drops the first hand card onto a fixed cell, one card per second, until the
 * hand is empty. In round 3 it moves a unit, fills its unit lists from the opponent's field, finds
 * targets, attacks and drops a card. Round 4 makes one move, and any other round jumps to
 * END_PHASE.
 */
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Session;
using MeldaVik.MessagingSystem;
using UnityEngine;
using System.Collections.Generic;

public class DumbBot : BotBase
{
	private void Update()
	{
		if (GameSession.Round == 1)
		{
			if (_player.CardsInHand.Count > 0)
			{
				CardUnit card = _player.CardsInHand[0];

				DropSpecific(new List<int> { 43 }, new List<CardUnit> { card });
			}
			else if (phase == 0)
				NextPhase(END_PHASE);
		}
		else if (GameSession.Round == 2)
		{
			if (_player.CardsInHand.Count > 0)
			{
				CardUnit card = _player.CardsInHand[0];

				DropSpecific(new List<int> { 34 }, new List<CardUnit> { card });
			}
			else if (phase == 0)
				NextPhase(END_PHASE);
		}
		else if (GameSession.Round == 3)
		{
			if (phase == 0)
			{
				if (MoveSpecific(34, 43))
				{
					// Every opponent field unit becomes both a known and an actionable unit before
					// target finding starts.
					allUnits.AddRange(PlayerManager.Instance.GetOppoPlayerSession().CardsInField);
					actionableUnits.AddRange(allUnits);

					NextPhase();
				}
				return;
			}
			if (phase == 1)
			{
				FindAllTargetsStatically();
				return;
			}
			if (phase == 2)
			{
				AttackEnemies();
			}
			if (phase == 3)
			{
				CardUnit card = _player.CardsInHand[0];
				if (DropSpecific(new List<int> { 53 }, new List<CardUnit> { card }))
				{
					NextPhase();
				}
			}
		}
		else if (GameSession.Round == 4)
		{
			if (phase == 0)
			{
				if (MoveSpecific(45, 55))
				{
					NextPhase(END_PHASE);
				}
			}
		}
		else if (phase == 0)
			NextPhase(END_PHASE);

		// The turn ends only once phase is 4 or more and a second has passed since the last
		// action, which lets the final move or drop show before the end-turn message is sent.
		if (Time.time < actionDelay + 1f)
			return;

		if (phase >= 4)
		{
			enabled = false;
			MessageManager.AddMessage(new EndTurnMessage());
		}
	}

	public bool MoveSpecific(int startCell, int targetCell)
	{
		// MoveSpecific and DropSpecific both return false until a second has passed since the last
		// action, and restart that timer on success; Update retries them every frame until they
		// succeed.
		if (Time.time < actionDelay + 1f)
			return false;

		UnitBase unit = BoardManager.cellMap[startCell].GetOccupyingUnit();
		byte distance = BoardManager.MoveCard(startCell, targetCell);
		GameSession.MoveUnit(unit, distance, _player);
		actionDelay = Time.time;
		return true;
	}

	public bool DropSpecific(List<int> cellIndexes, List<CardUnit> units)
	{
		if (Time.time < actionDelay + 1f)
			return false;

		if (cellIndexes.Count == 0)
			return false;

		int cellIndex = cellIndexes[0];
		// The first cell and the first unit are removed from their lists, so a list that is passed
		// in again moves on to its next entry.
		cellIndexes.RemoveAt(0);

		CardUnit unit = units[0];
		units.RemoveAt(0);

		Drop(BoardManager.cellMap[cellIndex], unit);
		actionDelay = Time.time;
		return true;
	}
}
